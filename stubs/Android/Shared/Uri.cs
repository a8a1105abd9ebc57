// Stand-in for Mono.Android (Android.Net.Uri): declared here only so the core half compiles (Intent.Data, ContentResolver);
// the extras half (android-extras) gives its members.
namespace Android.Net
{
    public abstract partial class Uri : Java.Lang.Object, Android.OS.IParcelable { }
}
