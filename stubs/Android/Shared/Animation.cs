// Stand-in for Mono.Android (Android.Views.Animations.Animation, Android.Animation.LayoutTransition): declared here only
// so Fragment.OnCreateAnimation and ViewGroup.LayoutTransition compile; the extras half (android-extras) gives their members.
namespace Android.Views.Animations
{
    public abstract partial class Animation : Java.Lang.Object { }
}

namespace Android.Animation
{
    public partial class LayoutTransition : Java.Lang.Object { }
}
