// Stand-in for Mono.Android (Android.Runtime, Android.Manifest, Android.Resource): binding attributes, the
// resource-designer marker of the app assembly, permission names and the framework ids the app uses.
using System;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Field | AttributeTargets.Property)]
    public sealed partial class GeneratedEnumAttribute : Attribute { }

    public enum JniHandleOwnership
    {
    }

    /// <summary>Marks the assembly whose nested class <see cref="FullName"/> holds the app's resource ids.</summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed partial class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName) { FullName = fullName; }
        public string FullName { get; }
        public bool IsApplication { get; set; }
    }
}

namespace Android
{
    public static partial class Manifest
    {
        public static partial class Permission
        {
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string ReadContacts = "android.permission.READ_CONTACTS";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }

    public sealed partial class Resource
    {
        /// <summary>Framework layouts (an adapter given one of these shows its items in plain text views).</summary>
        public sealed partial class Layout
        {
            public const int SimpleSpinnerItem = 17367048;
        }

        public sealed partial class Id
        {
            public const int Button1 = 16908313;
            public const int Button2 = 16908314;
            public const int Button3 = 16908315;
            public const int Content = 16908290;
            public const int Custom = 16908331;
            public const int Edit = 16908291;
            public const int Text1 = 16908308;
        }
    }
}
