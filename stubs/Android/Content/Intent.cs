// Stand-in for Mono.Android (Android.Content.Intent, ActivityFlags, ComponentName): an action or an app class to start,
// with data and extras.
using System;

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000,
        ClearTask = 0x00008000,
    }

    public sealed partial class ComponentName : Java.Lang.Object
    {
        public ComponentName(Context context, Type type)
        {
            // This stub ignores the context; Android takes the component's package name from it.
            Type = type;
        }

        /// <summary>The app class the component names.</summary>
        public Type Type { get; }
        public string ClassName => Type.FullName;
    }

    public partial class Intent : Java.Lang.Object, Android.OS.IParcelable
    {
        public const string ActionPick = "android.intent.action.PICK";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionSendto = "android.intent.action.SENDTO";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        Android.OS.Bundle extras;

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        public Intent(Context packageContext, Type type) { Component = new ComponentName(packageContext, type); }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string Type { get; set; }
        public ActivityFlags Flags { get; set; }
        public ComponentName Component { get; set; }
        public Android.OS.Bundle Extras => extras;

        Android.OS.Bundle Bundle => extras ??= new Android.OS.Bundle();

        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent(ActionChooser);
            chooser.Bundle.PutParcelable(ExtraIntent, target);
            chooser.Bundle.PutString(ExtraTitle, title);
            return chooser;
        }

        public Intent PutExtra(string name, string value) { Bundle.PutString(name, value); return this; }
        public Intent PutExtra(string name, string[] value) { Bundle.PutStringArray(name, value); return this; }
        public Intent PutExtra(string name, Android.OS.IParcelable value) { Bundle.PutParcelable(name, value); return this; }

        public string GetStringExtra(string name) => extras?.GetString(name);
        public Java.Lang.Object GetParcelableExtra(string name) => extras?.GetParcelable(name);

        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public Intent SetType(string type) { Type = type; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent SetClass(Context packageContext, Type type) { Component = new ComponentName(packageContext, type); return this; }

        // as Android's Intent.toString: only the parts that are set
        public override string ToString() => "Intent { " + (Action != null ? $"act={Action} " : "") + (Data != null ? $"dat={Data} " : "")
            + (Type != null ? $"typ={Type} " : "") + (Component != null ? $"cmp={Component.ClassName} " : "") + (extras != null ? "(has extras) " : "") + "}";
    }
}
