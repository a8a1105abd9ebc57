// Stand-in for the phone (what a person sees and does): starts the app's [Activity(MainLauncher = true)] on the Android
// host stand-in, prints the screen as text and performs the device's commands. Every command returns the screen once
// the UI is idle. Tests use this class in-process; Program.cs is its console.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Text;
using System.Text.RegularExpressions;
using Android.App;
using Android.Host;
using Android.Text;
using Android.Text.Method;
using Android.Text.Style;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using Firebase.Messaging;

namespace PririFen.Device
{
    public class DeviceDriver
    {
        private const string TokenFile = "firebase-token";

        /// <param name="dataFolder">The device's data folder (SecureStorage, messaging token...); null keeps the default.</param>
        public DeviceDriver(string dataFolder = null)
        {
            if (dataFolder != null)
            {
                Directory.CreateDirectory(dataFolder);
                DeviceData.Folder = dataFolder;
            }
            AppHost.AppAssembly = FindApp();
            // a fresh phone: nothing left on screen or in the shade by an earlier driver in this process
            AppHost.Reset();
            ExtrasState.Reset();
        }

        // the app is the assembly beside this one marked [assembly: ResourceDesigner(..., IsApplication = true)]; each
        // device loads it anew with its own libraries (a fresh app process: their static state starts clean), while the
        // host and the framework are shared
        private static Assembly FindApp()
        {
            var process = new AppProcess();
            foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
            {
                if (!AppProcess.IsAppSide(Path.GetFileNameWithoutExtension(file)))
                {
                    continue;
                }
                try
                {
                    var assembly = process.LoadFromAssemblyPath(file);
                    if (assembly.GetCustomAttributes<Android.Runtime.ResourceDesignerAttribute>().Any(a => a.IsApplication))
                    {
                        return assembly;
                    }
                }
                catch (Exception)
                {
                    // not a loadable .NET assembly: not the app
                }
            }
            throw new InvalidOperationException("No app assembly (with [assembly: ResourceDesigner(..., IsApplication = true)]) beside the device.");
        }

        private sealed class AppProcess : AssemblyLoadContext
        {
            public static bool IsAppSide(string name) => !(name.StartsWith("System.") || name.StartsWith("Microsoft.")
                || name.StartsWith("xunit") || name == "Mono.Android" || name == "zxing" || name == "Newtonsoft.Json");

            protected override Assembly Load(AssemblyName name)
            {
                string path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
                return IsAppSide(name.Name) && File.Exists(path) ? LoadFromAssemblyPath(path) : null;
            }
        }

        /// <summary>Starts the app as the home screen does. On the first start of this device the app's messaging
        /// service gets a new token.</summary>
        public string Launch()
        {
            AppHost.Launch();
            string tokenPath = Path.Combine(DeviceData.Folder, TokenFile);
            if (!File.Exists(tokenPath))
            {
                string token = "fcm-" + Guid.NewGuid().ToString("N");
                Directory.CreateDirectory(DeviceData.Folder);
                File.WriteAllText(tokenPath, token);
                AppHost.Run(() => FirebaseMessagingService.AppService?.OnNewToken(token));
            }
            return Screen();
        }

        public string Screen()
        {
            AppHost.RunUntilIdle();
            return AppHost.Read(Render);
        }

        /// <summary>Taps the n-th visible view with that id (1 = the first), or else without an id showing that text, on the
        /// top dialog when one is open. A tap on a
        /// text with a link taps the link; a view that takes no clicks passes the tap to a clickable child laid over it, else to
        /// the clickable view around it.</summary>
        public string Tap(string id, int n = 1)
        {
            var view = Find(id, n);
            var link = AppHost.Read(() => Link(view));
            if (link != null)
            {
                AppHost.Run(() => link.OnClick(view));
                return Screen();
            }
            var target = AppHost.Read(() =>
            {
                var cover = Cover(view);
                if (cover != null)
                {
                    return cover;
                }
                for (var current = view; current != null; current = current.Parent as View)
                {
                    if (current.Clickable || current.HasOnClickListeners)
                    {
                        return current;
                    }
                }
                return view;
            });
            if (!AppHost.Tap(target))
            {
                throw new InvalidOperationException(id + " is disabled");
            }
            return Screen();
        }

        // the view, when it takes clicks, else the top clickable child laid over all of it (as Android's touch reaches it)
        private static View Cover(View view)
        {
            if (view.Clickable || view.HasOnClickListeners)
            {
                return view;
            }
            var children = view is ViewGroup group ? Enumerable.Range(0, group.ChildCount).Select(group.GetChildAt).Where(c => c.IsShown).Reverse().ToList() : new List<View>();
            return children.Where(c => c.LayoutParameters is { Width: ViewGroup.LayoutParams.MatchParent } size
                    && (size.Height == ViewGroup.LayoutParams.MatchParent || children.Count == 1))
                .Select(Cover).FirstOrDefault(c => c != null);
        }

        /// <summary>Types the text, key by key, in the EditText with that id or the first one inside it (what was there
        /// is cleared first).</summary>
        public string Type(string id, string text)
        {
            var edit = Field(id);
            AppHost.Run(() =>
            {
                edit.RequestFocus();
                edit.Text = "";
                foreach (char key in text)
                {
                    edit.EditableText.Append(key);
                }
            });
            return Screen();
        }

        /// <summary>The keyboard's action key (Done) in that text field.</summary>
        public string Done(string id)
        {
            var edit = Field(id);
            AppHost.Run(() => edit.OnEditorAction(Android.Views.InputMethods.ImeAction.Done));
            return Screen();
        }

        // the EditText with that id, or the one inside it
        private EditText Field(string id)
        {
            var view = Find(id, 1);
            var edit = AppHost.Read(() => view as EditText ?? Descendants(view).OfType<EditText>().FirstOrDefault(e => e.IsShown))
                ?? throw new InvalidOperationException(id + " has no text field");
            if (!AppHost.Read(() => edit.Enabled))
            {
                throw new InvalidOperationException(id + " is disabled");
            }
            return edit;
        }

        /// <summary>Taps a checkbox, radio button or switch (a radio button only ever checks).</summary>
        public string Check(string id)
        {
            var view = Find(id, 1) as CompoundButton ?? throw new InvalidOperationException(id + " is not a checkbox or radio button");
            if (!AppHost.Tap(view))
            {
                throw new InvalidOperationException(id + " is disabled");
            }
            return Screen();
        }

        public string Back()
        {
            AppHost.Back();
            return Screen();
        }

        /// <summary>Pulls the list with that id (or the pull-to-refresh around it) down.</summary>
        public string Refresh(string id)
        {
            var view = Find(id, 1);
            var layout = AppHost.Read(() =>
            {
                for (var current = view; current != null; current = current.Parent as View)
                {
                    if (current is SwipeRefreshLayout swipe)
                    {
                        return swipe;
                    }
                }
                return Descendants(view).OfType<SwipeRefreshLayout>().FirstOrDefault();
            }) ?? throw new InvalidOperationException(id + " cannot be pulled to refresh");
            AppHost.Run(() => layout.Pull());
            return Screen();
        }

        /// <summary>Swipes item n (1 = the first) of the list with that id.</summary>
        public string Swipe(string id, int n)
        {
            var list = Find(id, 1) as RecyclerView ?? throw new InvalidOperationException(id + " is not a list");
            bool swiped = false;
            AppHost.Run(() => swiped = list.Swipe(n - 1));
            if (!swiped)
            {
                throw new InvalidOperationException("item " + n + " of " + id + " cannot be swiped");
            }
            return Screen();
        }

        /// <summary>The visible web page goes to the address (a link followed or a redirect).</summary>
        public string Web(string url)
        {
            var web = AppHost.Read(() => Roots().SelectMany(Descendants).OfType<WebView>().LastOrDefault(w => w.IsShown))
                ?? throw new InvalidOperationException("no web page on screen");
            AppHost.Run(() => web.Navigate(url));
            return Screen();
        }

        /// <summary>The person waits: the app's clock moves on (delayed work and countdowns fall due).</summary>
        public string Wait(TimeSpan time)
        {
            AppHost.AdvanceTime(time);
            return Screen();
        }

        /// <summary>A Firebase message arrives: "title" and "body" make its notification part, the rest its data. While no
        /// activity is shown, the system shows a message's notification part itself: its tap starts the launcher with the
        /// message's data as extras (the title and text as "title" and "message").</summary>
        public string Push(IDictionary<string, string> values)
        {
            var bundle = new Dictionary<string, string> { ["google.message_id"] = "0:" + Guid.NewGuid().ToString("N") };
            foreach (var pair in values)
            {
                bundle[pair.Key == "title" || pair.Key == "body" ? "gcm.notification." + pair.Key : pair.Key] = pair.Value;
            }
            var message = new RemoteMessage(bundle);
            var shown = message.GetNotification();
            if (AppHost.CurrentActivity == null && shown != null)
            {
                var intent = new Android.Content.Intent(AppHost.Application, AppHost.LauncherActivity);
                foreach (var pair in message.Data)
                {
                    intent.PutExtra(pair.Key, pair.Value);
                }
                intent.PutExtra("title", shown.Title).PutExtra("message", shown.Body);
                AppHost.Run(() => new NotificationManager().Notify(message.MessageId.GetHashCode(), new Notification.Builder(AppHost.Application, null)
                    .SetContentTitle(shown.Title).SetContentText(shown.Body)
                    .SetContentIntent(PendingIntent.GetActivity(AppHost.Application, 0, intent, PendingIntentFlags.OneShot)).Build()));
                return Screen();
            }
            var service = FirebaseMessagingService.AppService ?? throw new InvalidOperationException("the app has no messaging service");
            AppHost.Run(() => service.OnMessageReceived(message));
            return Screen();
        }

        /// <summary>An SMS arrives; the app gets it if it started the SMS retriever.</summary>
        public string Sms(string text)
        {
            bool retrieved = false;
            AppHost.Run(() => retrieved = Android.Gms.Auth.Api.Phone.SmsRetriever.Deliver(AppHost.Application, text));
            return (retrieved ? "" : "(the app is not waiting for an SMS)\n") + Screen();
        }

        /// <summary>Picks a contact in the contact picker the app opened (the latest ACTION_PICK it sent): the phone's contacts
        /// app answers it with that contact, whose name and number the app reads through the content resolver.</summary>
        public string Contact(string name, string phoneNumber)
        {
            var request = AppHost.Intents.LastOrDefault(i => i.Intent.Action == Android.Content.Intent.ActionPick && i.RequestCode >= 0)
                ?? throw new InvalidOperationException("the app has not opened the contact picker");
            var uri = ContactsApp.Add(name, phoneNumber);
            AppHost.AnswerActivityResult(request, Result.Ok, new Android.Content.Intent().SetData(uri));
            return Screen();
        }

        // the phone's contacts app: answers content://com.android.contacts/data/N with the contact picked as N
        private sealed class ContactsApp : Android.Content.ContentProvider
        {
            private static readonly List<string[]> picked = new List<string[]>();

            public static Android.Net.Uri Add(string name, string phoneNumber)
            {
                Android.Content.ContentResolver.RegisterProvider("com.android.contacts", new ContactsApp());
                picked.Add(new[] { name, phoneNumber });
                return Android.Net.Uri.Parse("content://com.android.contacts/data/" + picked.Count);
            }

            public override Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
            {
                var cursor = new Android.Database.MatrixCursor(projection);
                if (int.TryParse(uri.ToString().Substring(uri.ToString().LastIndexOf('/') + 1), out int n) && n >= 1 && n <= picked.Count)
                {
                    cursor.AddRow(projection.Select(column => column == Android.Provider.ContactsContract.Contacts.InterfaceConsts.DisplayNamePrimary ? picked[n - 1][0]
                        : column == Android.Provider.ContactsContract.CommonDataKinds.Phone.Number ? (object)picked[n - 1][1] : null).ToArray());
                }
                return cursor;
            }
        }

        /// <summary>Taps notification n (1 = the first) of the shade.</summary>
        public string Notification(int n)
        {
            var entries = NotificationShade.Entries;
            if (n < 1 || n > entries.Count)
            {
                throw new InvalidOperationException("no notification " + n);
            }
            var intent = entries[n - 1].Notification.ContentIntent;
            bool canceled = false;
            if (intent != null)
            {
                // the shade, not the app, meets a one-shot intent already used: nothing happens
                AppHost.Run(() =>
                {
                    try { intent.Send(); }
                    catch (Android.App.PendingIntent.CanceledException) { canceled = true; }
                });
            }
            return (canceled ? "(the notification does nothing any more)\n" : "") + Screen();
        }

        // ----- finding views

        // what the finger reaches: the top dialog when one is open, else the activity
        private static IEnumerable<View> Roots()
        {
            var dialog = AppHost.Dialogs.LastOrDefault();
            if (dialog != null)
            {
                return new[] { dialog.Window.DecorView };
            }
            var activity = AppHost.CurrentActivity;
            return activity == null ? new View[0] : new[] { activity.Window.DecorView };
        }

        private static IEnumerable<View> Descendants(View view)
        {
            if (view is ViewGroup group)
            {
                for (int i = 0; i < group.ChildCount; i++)
                {
                    var child = group.GetChildAt(i);
                    yield return child;
                    foreach (var below in Descendants(child))
                    {
                        yield return below;
                    }
                }
            }
        }

        private View Find(string id, int n)
        {
            AppHost.RunUntilIdle();
            return AppHost.Read(() =>
            {
                var shown = Roots().SelectMany(Descendants).Where(v => v.IsShown && !OffScreen(v)).ToList();
                var matches = shown.Where(v => IdName(v) == id).ToList();
                if (matches.Count == 0)
                {
                    // a view without an id (built in code) is found by the text it shows
                    matches = shown.Where(v => IdName(v) == null && v is TextView text && text.Text == id).ToList();
                }
                if (matches.Count == 0)
                {
                    throw new InvalidOperationException("no visible view with id or text " + id);
                }
                if (n < 1 || n > matches.Count)
                {
                    throw new InvalidOperationException("only " + matches.Count + " visible views with id " + id);
                }
                return matches[n - 1];
            });
        }

        // a view moved out of the screen (a side panel slid away) is not seen, as on the phone
        private static bool OffScreen(View view)
        {
            for (var current = view; current != null; current = current.Parent as View)
            {
                if (Math.Abs(current.TranslationX) >= Android.Util.DisplayMetrics.Device.WidthPixels || Math.Abs(current.TranslationY) >= Android.Util.DisplayMetrics.Device.HeightPixels)
                {
                    return true;
                }
            }
            return false;
        }

        private static string IdName(View view)
            => view.Id > 0 && AppHost.Resources.TryGetName(view.Id, out string type, out string name) && type == "id" ? name : null;

        // the first clickable span of a text view whose links answer taps
        private static ClickableSpan Link(View view)
            => view is TextView text && text.MovementMethod is LinkMovementMethod && text.TextFormatted is ISpanned spanned
                ? spanned.GetSpans(0, spanned.ToString().Length, typeof(ClickableSpan)).OfType<ClickableSpan>().FirstOrDefault()
                : null;

        // ----- the screen as text

        private static string Render()
        {
            var screen = new StringBuilder();
            // open dialogs first, the top one first: they cover the activity
            foreach (var dialog in AppHost.Dialogs.Reverse())
            {
                screen.AppendLine("[dialog]");
                RenderTree(screen, dialog.Window.DecorView, 1);
            }
            var activity = AppHost.CurrentActivity;
            if (activity == null)
            {
                screen.AppendLine("[home screen: the app is closed]");
            }
            else
            {
                screen.AppendLine("[" + activity.GetType().Name + "]");
                RenderTree(screen, activity.Window.DecorView, 1);
            }
            var notifications = NotificationShade.Entries;
            if (notifications.Count > 0)
            {
                screen.AppendLine("[notifications]");
                for (int i = 0; i < notifications.Count; i++)
                {
                    var notification = notifications[i].Notification;
                    screen.AppendLine("  " + (i + 1) + ". " + notification.Title + " | " + notification.Text);
                }
            }
            var intents = AppHost.Intents;
            if (intents.Count > 0)
            {
                screen.AppendLine("[intents sent]");
                foreach (var recorded in intents.Skip(Math.Max(0, intents.Count - 3)))
                {
                    // a chooser is the share sheet: its title, the intent it offers to the apps and what is shared
                    var target = recorded.Intent.Action == Android.Content.Intent.ActionChooser ? recorded.Intent.GetParcelableExtra(Android.Content.Intent.ExtraIntent) as Android.Content.Intent : null;
                    screen.AppendLine("  " + (target == null ? recorded.Intent.ToString()
                        : "chooser \"" + recorded.Intent.GetStringExtra(Android.Content.Intent.ExtraTitle) + "\": " + target
                        + (target.GetStringExtra(Android.Content.Intent.ExtraText) is string text ? " text=\"" + text.Replace("\n", "\\n") + "\"" : "")
                        + (target.GetParcelableExtra(Android.Content.Intent.ExtraStream) is Java.Lang.Object stream ? " stream=" + stream : "")));
                }
            }
            return screen.ToString().TrimEnd();
        }

        // one line per visible view that has an id or shows text; lists mark their items
        private static void RenderTree(StringBuilder screen, View view, int depth)
        {
            if (view.Visibility != ViewStates.Visible || OffScreen(view))
            {
                return;
            }
            string line = Describe(view);
            if (line != null)
            {
                screen.Append(' ', depth * 2).AppendLine(line);
                depth++;
            }
            if (!(view is ViewGroup group))
            {
                return;
            }
            for (int i = 0; i < group.ChildCount; i++)
            {
                if (view is RecyclerView)
                {
                    screen.Append(' ', depth * 2).AppendLine("#" + (i + 1));
                    RenderTree(screen, group.GetChildAt(i), depth + 1);
                }
                else
                {
                    RenderTree(screen, group.GetChildAt(i), depth);
                }
            }
        }

        // what a QR code reader reads on the bitmap (transparent pixels show the white screen behind), null when none
        private static string Scan(Android.Graphics.Bitmap bitmap)
        {
            var pixels = new int[bitmap.Width * bitmap.Height];
            bitmap.GetPixels(pixels, 0, bitmap.Width, 0, 0, bitmap.Width, bitmap.Height);
            var luminances = pixels.Select(p =>
            {
                int alpha = (p >> 24) & 0xFF;
                int gray = (((p >> 16) & 0xFF) * 299 + ((p >> 8) & 0xFF) * 587 + (p & 0xFF) * 114) / 1000;
                return (byte)((gray * alpha + 255 * (255 - alpha)) / 255);
            }).ToArray();
            var source = new ZXing.RGBLuminanceSource(luminances, bitmap.Width, bitmap.Height, ZXing.RGBLuminanceSource.BitmapFormat.Gray8);
            try
            {
                return new ZXing.QrCode.QRCodeReader().decode(new ZXing.BinaryBitmap(new ZXing.Common.HybridBinarizer(source)),
                    new Dictionary<ZXing.DecodeHintType, object> { [ZXing.DecodeHintType.PURE_BARCODE] = true })?.Text;
            }
            catch (ZXing.ReaderException)
            {
                return null;
            }
        }

        private static string Describe(View view)
        {
            string id = IdName(view);
            string text = null;
            var marks = new List<string>();
            switch (view)
            {
                case TextView textView:
                    text = textView.Text;
                    // an image span shows its drawable in place of the characters it covers
                    if (textView.TextFormatted is ISpanned spanned)
                    {
                        foreach (var image in spanned.GetSpans(0, text.Length, typeof(ImageSpan)).OrderByDescending(spanned.GetSpanStart))
                        {
                            text = text.Substring(0, spanned.GetSpanStart(image)) + "[img]" + text.Substring(spanned.GetSpanEnd(image));
                        }
                    }
                    // a password field shows dots, as Android's TextView does (class text + password, or number + password)
                    if (textView is EditText && text != null && ((int)textView.InputType & 0xfff) is 0x81 or 0xe1 or 0x12)
                    {
                        text = new string('•', text.Length);
                    }
                    if (textView is CompoundButton button)
                    {
                        marks.Add(button.Checked ? "[x]" : "[ ]");
                    }
                    break;
                case WebView web:
                    text = web.Data != null ? Regex.Replace(Regex.Replace(Uri.UnescapeDataString(web.Data), "<[^>]*>", " "), @"\s+", " ").Trim() : web.Url;
                    if (text != null && text.Length > 120)
                    {
                        text = text.Substring(0, 120) + "...";
                    }
                    break;
                case ImageView image when image.Drawable is Android.Graphics.Drawables.BitmapDrawable { Bitmap: not null } drawable:
                    // a code a reader can scan shows what it carries
                    var code = Scan(drawable.Bitmap);
                    if (code != null)
                    {
                        marks.Add("[QR \"" + code + "\"]");
                    }
                    break;
                case SwipeRefreshLayout swipe when swipe.Refreshing:
                    marks.Add("(refreshing)");
                    break;
                case RecyclerView list:
                    marks.Add("(" + list.ChildCount + " items)");
                    break;
            }
            if (id == null && string.IsNullOrEmpty(text))
            {
                return null;
            }
            if (!view.Enabled)
            {
                marks.Add("(disabled)");
            }
            var line = new StringBuilder();
            line.Append(id ?? "-").Append(' ').Append(view.GetType().Name);
            if (!string.IsNullOrEmpty(text))
            {
                line.Append(" \"").Append(text.Replace("\n", "\\n")).Append('"');
            }
            foreach (var mark in marks)
            {
                line.Append(' ').Append(mark);
            }
            return line.ToString();
        }
    }
}
