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

        /// <summary>Taps the n-th visible view with that id (1 = the first), on the top dialog when one is open. A tap on a
        /// text with a link taps the link; a view that takes no clicks passes the tap to the clickable view around it.</summary>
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

        /// <summary>Types the text, key by key, in the EditText with that id or the first one inside it (what was there
        /// is cleared first).</summary>
        public string Type(string id, string text)
        {
            var view = Find(id, 1);
            var edit = AppHost.Read(() => view as EditText ?? Descendants(view).OfType<EditText>().FirstOrDefault(e => e.IsShown))
                ?? throw new InvalidOperationException(id + " has no text field");
            if (!AppHost.Read(() => edit.Enabled))
            {
                throw new InvalidOperationException(id + " is disabled");
            }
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

        /// <summary>A Firebase message arrives: "title" and "body" make its notification part, the rest its data.</summary>
        public string Push(IDictionary<string, string> values)
        {
            var bundle = new Dictionary<string, string> { ["google.message_id"] = "0:" + Guid.NewGuid().ToString("N") };
            foreach (var pair in values)
            {
                bundle[pair.Key == "title" || pair.Key == "body" ? "gcm.notification." + pair.Key : pair.Key] = pair.Value;
            }
            var service = FirebaseMessagingService.AppService ?? throw new InvalidOperationException("the app has no messaging service");
            AppHost.Run(() => service.OnMessageReceived(new RemoteMessage(bundle)));
            return Screen();
        }

        /// <summary>An SMS arrives; the app gets it if it started the SMS retriever.</summary>
        public string Sms(string text)
        {
            bool retrieved = false;
            AppHost.Run(() => retrieved = Android.Gms.Auth.Api.Phone.SmsRetriever.Deliver(AppHost.Application, text));
            return (retrieved ? "" : "(the app is not waiting for an SMS)\n") + Screen();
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
                var matches = Roots().SelectMany(Descendants).Where(v => v.IsShown && !OffScreen(v) && IdName(v) == id).ToList();
                if (matches.Count == 0)
                {
                    throw new InvalidOperationException("no visible view with id " + id);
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
            var toasts = AppHost.Toasts;
            if (toasts.Count > 0)
            {
                screen.AppendLine("[toasts]");
                foreach (var toast in toasts.Skip(Math.Max(0, toasts.Count - 3)))
                {
                    screen.AppendLine("  \"" + toast + "\"");
                }
            }
            var intents = AppHost.Intents;
            if (intents.Count > 0)
            {
                screen.AppendLine("[intents sent]");
                foreach (var recorded in intents.Skip(Math.Max(0, intents.Count - 3)))
                {
                    screen.AppendLine("  " + recorded.Intent);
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

        private static string Describe(View view)
        {
            string id = IdName(view);
            string text = null;
            var marks = new List<string>();
            switch (view)
            {
                case TextView textView:
                    text = textView.Text;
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
