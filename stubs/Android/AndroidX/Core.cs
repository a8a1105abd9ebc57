// Stand-in for AndroidX.Core (ContextCompat, ActivityCompat, ResourcesCompat, ViewCompat): the compat helpers over
// the host's own context, activity, resources and view.
using Android.Content;
using Android.Content.PM;
using Android.Graphics;

namespace AndroidX.Core.Content
{
    public partial class ContextCompat : Java.Lang.Object
    {
        public static int GetColor(Context context, int id) => context.Resources.GetColor(id).ToArgb();
        public static Permission CheckSelfPermission(Context context, string permission) => context.CheckSelfPermission(permission);
    }
}

namespace AndroidX.Core.Content.Resources
{
    public sealed partial class ResourcesCompat : Java.Lang.Object
    {
        public static int GetColor(Android.Content.Res.Resources res, int id, Android.Content.Res.Resources.Theme theme) => res.GetColor(id, theme).ToArgb();

        /// <summary>A font of the app (a file in Resources/font/) as a plain typeface named after it.</summary>
        public static Typeface GetFont(Context context, int id)
        {
            var resources = Android.Host.AppHost.Resources;
            if (!resources.TryGetName(id, out var type, out var name) || type != "font" || !resources.HasFile("font", name))
                throw new Android.Content.Res.Resources.NotFoundException($"Font resource ID #0x{id:x8} could not be retrieved.");
            // The library loads the font file itself, while this makes a typeface from the
            // resource name, bold only if that name contains "bold".
            return Typeface.Create(name, name.Contains("bold") ? TypefaceStyle.Bold : TypefaceStyle.Normal);
        }
    }
}

namespace AndroidX.Core.App
{
    public partial class ActivityCompat : AndroidX.Core.Content.ContextCompat
    {
        public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode) => activity.RequestPermissions(permissions, requestCode);
    }
}

namespace AndroidX.Core.View
{
    public partial class ViewCompat : Java.Lang.Object
    {
        public static float GetTranslationZ(Android.Views.View view) => view.TranslationZ;
        public static void SetTranslationZ(Android.Views.View view, float z) => view.TranslationZ = z;
    }
}

namespace AndroidX.Core.Content
{
    /// <summary>Shares app files as content://authority/files/name addresses.</summary>
    public partial class FileProvider : Java.Lang.Object
    {
        /// <summary>
        /// The library resolves paths through configured roots and throws for unknown ones, while
        /// this always gives /files/ plus the bare file name.
        /// </summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file) =>
            Android.Net.Uri.Parse("content://" + authority + "/files/" + Android.Net.Uri.Encode(file.Name));
    }
}
