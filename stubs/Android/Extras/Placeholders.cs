// Stand-in for namespaces the app only imports (FFImageLoading, Material's BottomSheet, AndroidX.Core.Widget,
// Android.Locations, Android.Hardware, Android.Text.Util): nothing of them is used, but a
// `using` needs the namespace to exist, so each holds one internal marker type.
namespace FFImageLoading { internal static class NamespaceMarker { } }
namespace FFImageLoading.Work { internal static class NamespaceMarker { } }
namespace FFImageLoading.Views { internal static class NamespaceMarker { } }
namespace Google.Android.Material.BottomSheet { internal static class NamespaceMarker { } }
namespace AndroidX.Core.Widget { internal static class NamespaceMarker { } }
namespace Android.Locations { internal static class NamespaceMarker { } }
namespace Android.Hardware { internal static class NamespaceMarker { } }
namespace Android.Text.Util { internal static class NamespaceMarker { } }
