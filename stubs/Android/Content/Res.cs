// Stand-in for Mono.Android (Android.Content.Res): the app's resources read from its embedded Resources/ files,
// the theme's styled attributes for custom views, and colour state lists.
using System;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Host;

namespace Android.Content.Res
{
    public partial class Resources : Java.Lang.Object
    {
        internal static readonly Resources App = new Resources();

        internal readonly Theme AppTheme;

        Resources() { AppTheme = new Theme(this); }

        public partial class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message) { }
        }

        static AppResources Data => AppHost.Resources;

        public Android.Util.DisplayMetrics DisplayMetrics => Android.Util.DisplayMetrics.Device;

        public string GetString(int id) => Data.GetString(id);

        public Color GetColor(int id) => new Color(Data.GetColor(id));

        /// <summary>
        /// This stub ignores the theme; Android uses it to resolve theme-dependent colours.
        /// </summary>
        public Color GetColor(int id, Theme theme) => new Color(Data.GetColor(id));

        public float GetDimension(int id) => Data.GetDimension(id);

        public Drawable GetDrawable(int id) => GetDrawable(id, null);

        /// <summary>A colour resource gives a ColorDrawable; a drawable file gives a blank placeholder named after it.</summary>
        public Drawable GetDrawable(int id, Theme theme)
        {
            if (!Data.TryGetName(id, out var type, out var name))
                throw new NotFoundException($"Resource ID #0x{id:x8}");
            if (type == "color")
                return new ColorDrawable(GetColor(id));
            if (!Data.HasFile(type, name))
                throw new NotFoundException($"No file for @{type}/{name} in Resources/{type}*/");
            return new BitmapDrawable(type + "/" + name);
        }

        public sealed partial class Theme : Java.Lang.Object
        {
            readonly Resources resources;

            internal Theme(Resources resources) { this.resources = resources; }

            /// <summary>The values the layout gave to the attributes of a styleable (e.g. Resource.Styleable.ListButton).</summary>
            public TypedArray ObtainStyledAttributes(Android.Util.IAttributeSet set, int[] attrs, int defStyleAttr, int defStyleRes)
            {
                var names = Data.StyleableAttributeNames(attrs);
                var values = new string[names.Length];
                // This stub ignores defStyleAttr and defStyleRes, so only values written in the
                // layout are found; Android also fills attributes from the theme and default
                // styles.
                if (set is Android.Views.LayoutAttributes layoutAttributes)
                {
                    for (var i = 0; i < names.Length; i++)
                        values[i] = names[i] == null ? null : layoutAttributes.GetCustomAttribute(names[i]);
                }
                return new TypedArray(resources, values);
            }
        }
    }

    /// <summary>Attribute values of one view as written in its layout, resolved on demand.</summary>
    public partial class TypedArray : Java.Lang.Object
    {
        readonly Resources resources;
        readonly string[] values;

        internal TypedArray(Resources resources, string[] values)
        {
            this.resources = resources;
            this.values = values;
        }

        static AppResources Data => AppHost.Resources;

        public string GetString(int index) => Data.ResolveString(values[index]);

        public Color GetColor(int index, int defValue) => new Color(values[index] == null ? defValue : Data.ResolveColor(values[index]));

        public float GetDimension(int index, float defValue) => values[index] == null ? defValue : Data.ResolveDimension(values[index]);

        public Drawable GetDrawable(int index)
        {
            var value = values[index];
            if (value == null)
                return null;
            if (value.StartsWith("#"))
                return new ColorDrawable(new Color(Data.ResolveColor(value)));
            return resources.GetDrawable(Data.ResolveReference(value));
        }

        /// <summary>
        /// This stub does nothing here; Android returns the array to a pool for reuse, so it
        /// mustn't be read afterwards.
        /// </summary>
        public void Recycle() { }
    }

    public partial class ColorStateList : Java.Lang.Object
    {
        ColorStateList(Color color) { DefaultColor = color.ToArgb(); }

        public int DefaultColor { get; }

        public static ColorStateList ValueOf(Color color) => new ColorStateList(color);

        public override string ToString() => new Color(DefaultColor).ToString();
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    public partial class PackageInfo : Java.Lang.Object { }

    /// <summary>Only the app itself is installed on the device.</summary>
    public partial class PackageManager : Java.Lang.Object
    {
        internal static readonly PackageManager Instance = new PackageManager();

        public partial class NameNotFoundException : Exception
        {
            public NameNotFoundException(string name) : base(name) { }
        }

        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            if (packageName != Android.Host.AppHost.Application.PackageName)
                throw new NameNotFoundException(packageName);
            return new PackageInfo();
        }
    }
}
