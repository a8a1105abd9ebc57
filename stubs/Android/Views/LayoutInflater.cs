// Stand-in for Mono.Android (Android.Views.LayoutInflater, Android.Util.IAttributeSet): builds views from the app's
// layout XML (embedded Resources/layout/<name>.xml): tag -> view class (standard widgets, or a custom view by full
// class name with a (Context, IAttributeSet) constructor), the common android: attributes, <include> and <merge>.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Host;
using Android.Widget;

namespace Android.Util
{
    public partial interface IAttributeSet
    {
    }
}

namespace Android.Views
{
    /// <summary>The attributes of one element of a layout file.</summary>
    public sealed partial class LayoutAttributes : Java.Lang.Object, Android.Util.IAttributeSet
    {
        internal const string AndroidNamespace = "http://schemas.android.com/apk/res/android";

        readonly List<XAttribute> attributes;

        internal LayoutAttributes(XElement element)
        {
            Element = element;
            attributes = element.Attributes().Where(a => !a.IsNamespaceDeclaration).ToList();
        }

        /// <summary>The layout element (tag and attributes) the view was built from.</summary>
        public XElement Element { get; }

        public string GetAttributeValue(string namespaceURI, string name) => (string)Element.Attribute(XName.Get(name, namespaceURI ?? ""));

        internal string Android(string name) => GetAttributeValue(AndroidNamespace, name);

        /// <summary>A custom attribute (app:name / res-auto), else an android: one of that name.</summary>
        internal string GetCustomAttribute(string name) =>
            attributes.FirstOrDefault(a => a.Name.LocalName == name && a.Name.NamespaceName != AndroidNamespace)?.Value ?? Android(name);
    }

    public partial class InflateException : Exception
    {
        public InflateException(string message) : base(message) { }
        public InflateException(string message, Exception inner) : base(message, inner) { }
    }

    public partial class LayoutInflater : Java.Lang.Object
    {
        // tag → view class, per app assembly (each device loads the app anew)
        static readonly Dictionary<(Assembly, string), Type> viewTypes = new Dictionary<(Assembly, string), Type>();

        LayoutInflater(Context context) { Context = context; }

        public Context Context { get; }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public static LayoutInflater FromContext(Context context) => From(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var layout = AppHost.Resources.GetLayout(resource).Root;
            try
            {
                if (layout.Name.LocalName == "merge")
                {
                    if (root == null || !attachToRoot)
                        throw new InflateException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
                    InflateChildren(layout, root);
                    return root;
                }
                var view = CreateView(layout, root);
                if (root != null && attachToRoot)
                {
                    root.AddView(view);
                    return root;
                }
                return view;
            }
            catch (Exception exception) when (!(exception is InflateException))
            {
                throw new InflateException($"Binary XML file layout/{AppHost.Resources.GetName(resource)}.xml: error inflating: {exception.Message}", exception);
            }
        }

        /// <summary>A view for an element, with its layout parameters (from the parent) and its children.</summary>
        View CreateView(XElement element, ViewGroup parent)
        {
            if (element.Name.LocalName == "include")
                return CreateInclude(element, parent);
            var attributes = new LayoutAttributes(element);
            var view = Instantiate(element, attributes);
            if (parent != null)
                view.LayoutParameters = LayoutParamsFor(parent, attributes);
            Apply(view, attributes);
            if (view is ViewGroup group)
                InflateChildren(element, group);
            return view;
        }

        View CreateInclude(XElement element, ViewGroup parent)
        {
            var attributes = new LayoutAttributes(element);
            var layoutId = AppHost.Resources.ResolveReference((string)element.Attribute("layout"));
            var included = AppHost.Resources.GetLayout(layoutId).Root;
            if (included.Name.LocalName == "merge")
            {
                InflateChildren(included, parent);
                return null;
            }
            var view = CreateView(included, parent);
            if (parent != null && attributes.Android("layout_width") != null && attributes.Android("layout_height") != null)
                view.LayoutParameters = LayoutParamsFor(parent, attributes);
            var id = attributes.Android("id");
            if (id != null)
                view.Id = AppHost.Resources.ResolveReference(id);
            var visibility = attributes.Android("visibility");
            if (visibility != null)
                view.Visibility = Visibility(visibility);
            return view;
        }

        void InflateChildren(XElement element, ViewGroup parent)
        {
            foreach (var child in element.Elements())
            {
                // Android's inflater acts on <requestFocus> by focusing the parent and on <tag> by
                // setting a keyed tag. Here both elements are dropped.
                if (child.Name.LocalName == "requestFocus" || child.Name.LocalName == "tag")
                    continue;
                var view = CreateView(child, parent);
                if (view != null)
                    parent.AddView(view);
            }
        }

        View Instantiate(XElement element, LayoutAttributes attributes)
        {
            var tag = element.Name.LocalName == "view" ? (string)element.Attribute("class") : element.Name.LocalName;
            var type = ViewType(tag);
            if (type == null)
            {
                Android.Util.Log.Warn("LayoutInflater", $"No view class for <{tag}>; using a plain {(element.HasElements ? "FrameLayout" : "View")}");
                type = element.HasElements ? typeof(FrameLayout) : typeof(View);
            }
            var withAttributes = type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(Context), typeof(Android.Util.IAttributeSet) }, null);
            try
            {
                if (withAttributes != null)
                    return (View)withAttributes.Invoke(new object[] { Context, attributes });
                var plain = type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(Context) }, null)
                    ?? throw new InflateException($"<{tag}>: {type.FullName} has no (Context, IAttributeSet) or (Context) constructor");
                return (View)plain.Invoke(new object[] { Context });
            }
            catch (TargetInvocationException exception)
            {
                throw new InflateException($"Error inflating class {tag}: {exception.InnerException?.Message}", exception.InnerException);
            }
        }

        /// <summary>Standard tags are Android.Widget/Android.Views/Android.Webkit classes; dotted tags name a class in full
        /// (matched without regard to case, so Java package names work too).</summary>
        static Type ViewType(string tag)
        {
            lock (viewTypes)
            {
                if (viewTypes.TryGetValue((AppHost.AppAssembly, tag), out var known))
                    return known;
                Type found = null;
                var host = typeof(View).Assembly;
                if (!tag.Contains('.'))
                {
                    found = new[] { "Android.Widget.", "Android.Views.", "Android.Webkit." }.Select(ns => host.GetType(ns + tag)).FirstOrDefault(t => t != null);
                }
                else
                {
                    var assemblies = new[] { AppHost.AppAssembly, host }.Concat(AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)).Distinct();
                    found = assemblies.Select(a => a.GetType(tag, false, true)).FirstOrDefault(t => t != null && typeof(View).IsAssignableFrom(t));
                    if (found == null)
                    {
                        var simple = tag.Substring(tag.LastIndexOf('.') + 1);
                        // An AppCompat class not found by name falls back to the plain widget of
                        // the same name: AppCompatTextView gives Android.Widget.TextView. Android
                        // would load the AndroidX class itself.
                        if (simple.StartsWith("AppCompat"))
                            found = host.GetType("Android.Widget." + simple.Substring("AppCompat".Length));
                    }
                }
                if (found != null && !typeof(View).IsAssignableFrom(found))
                    found = null;
                viewTypes[(AppHost.AppAssembly, tag)] = found;
                return found;
            }
        }

        static ViewStates Visibility(string value) => value switch
        {
            "gone" => ViewStates.Gone,
            "invisible" => ViewStates.Invisible,
            _ => ViewStates.Visible,
        };

        static int Size(string value)
        {
            // A missing size counts as wrap_content here. Android stops inflation when
            // layout_width or layout_height is missing.
            if (value == null || value == "wrap_content")
                return ViewGroup.LayoutParams.WrapContent;
            if (value == "match_parent" || value == "fill_parent")
                return ViewGroup.LayoutParams.MatchParent;
            return (int)Math.Round(AppHost.Resources.ResolveDimension(value));
        }

        static ViewGroup.LayoutParams LayoutParamsFor(ViewGroup parent, LayoutAttributes attributes)
        {
            var layoutParams = parent.CreateLayoutParams(Size(attributes.Android("layout_width")), Size(attributes.Android("layout_height")), attributes);
            if (layoutParams is ViewGroup.MarginLayoutParams margins)
            {
                var all = attributes.Android("layout_margin");
                int Margin(params string[] names)
                {
                    // Each side takes its first named attribute and falls back to layout_margin,
                    // so a single side wins over layout_margin. Android does the reverse:
                    // layout_margin overrides them all. Start and end are taken as left and right
                    // whatever the layout direction.
                    var value = names.Select(attributes.Android).FirstOrDefault(v => v != null) ?? all;
                    return value == null ? 0 : Size(value);
                }
                margins.SetMargins(Margin("layout_marginLeft", "layout_marginStart", "layout_marginHorizontal"), Margin("layout_marginTop", "layout_marginVertical"),
                    Margin("layout_marginRight", "layout_marginEnd", "layout_marginHorizontal"), Margin("layout_marginBottom", "layout_marginVertical"));
            }
            return layoutParams;
        }

        void Apply(View view, LayoutAttributes attributes)
        {
            var resources = AppHost.Resources;
            foreach (var attribute in attributes.Element.Attributes().Where(a => a.Name.NamespaceName == LayoutAttributes.AndroidNamespace))
            {
                var value = attribute.Value;
                // Theme references (?attr), framework drawables and @null are skipped, so the view
                // keeps its default. Android would resolve these, and @null would, for example,
                // clear the background.
                if (value.StartsWith("?") || value.StartsWith("@android:drawable") || value.StartsWith("@null"))
                    continue;
                // Only the attributes named below are applied. Any other android: attribute, such
                // as paddingLeft or gravity, is ignored without a warning.
                switch (attribute.Name.LocalName)
                {
                    case "id":
                        view.Id = resources.ResolveReference(value);
                        break;
                    case "tag":
                        view.Tag = resources.ResolveString(value);
                        break;
                    case "visibility":
                        view.Visibility = Visibility(value);
                        break;
                    case "enabled":
                        view.Enabled = value != "false";
                        break;
                    case "clickable":
                        view.Clickable = value == "true";
                        break;
                    case "focusable":
                        view.Focusable = value == "true";
                        break;
                    case "focusableInTouchMode":
                        view.FocusableInTouchMode = value == "true";
                        break;
                    case "alpha":
                        view.Alpha = float.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
                        break;
                    case "elevation":
                        view.Elevation = resources.ResolveDimension(value);
                        break;
                    case "transitionName":
                        view.TransitionName = value;
                        break;
                    case "minHeight":
                        view.SetMinimumHeight((int)resources.ResolveDimension(value));
                        break;
                    case "background":
                        view.Background = Drawable(value);
                        break;
                    case "padding":
                        var padding = (int)resources.ResolveDimension(value);
                        view.SetPadding(padding, padding, padding, padding);
                        break;
                    case "orientation" when view is LinearLayout linear:
                        linear.Orientation = value == "vertical" ? Orientation.Vertical : Orientation.Horizontal;
                        break;
                    case "text" when view is TextView text:
                        text.Text = resources.ResolveString(value);
                        break;
                    case "textColor" when view is TextView text:
                        text.SetTextColor(new Android.Graphics.Color(resources.ResolveColor(value)));
                        break;
                    case "textSize" when view is TextView text:
                        text.SetTextSize(Android.Util.ComplexUnitType.Px, resources.ResolveDimension(value));
                        break;
                    case "fontFamily" when view is TextView text && value.StartsWith("@font/"):
                        text.Typeface = AndroidX.Core.Content.Resources.ResourcesCompat.GetFont(Context, resources.ResolveReference(value));
                        break;
                    case "textAllCaps" when view is TextView text:
                        text.SetAllCaps(value == "true");
                        break;
                    case "inputType" when view is TextView text:
                        text.InputType = InputTypes(value);
                        break;
                    case "maxLength" when view is TextView text:
                        text.SetFilters(new Android.Text.IInputFilter[] { new Android.Text.InputFilterLengthFilter(int.Parse(value)) });
                        break;
                    case "singleLine" when view is TextView text:
                        text.SetSingleLine(value == "true");
                        break;
                    case "checked" when view is CompoundButton compound:
                        compound.Checked = value == "true";
                        break;
                    case "src" when view is ImageView image:
                        image.SetImageDrawable(Drawable(value));
                        break;
                    case "max" when view is ProgressBar progress:
                        progress.Max = int.Parse(value);
                        break;
                    case "progress" when view is ProgressBar progress:
                        progress.Progress = int.Parse(value);
                        break;
                }
            }
            var srcCompat = attributes.GetCustomAttribute("srcCompat");
            if (srcCompat != null && view is ImageView imageView && srcCompat.StartsWith("@"))
                imageView.SetImageDrawable(Drawable(srcCompat));
        }

        Android.Graphics.Drawables.Drawable Drawable(string value)
        {
            if (value.StartsWith("#") || value.StartsWith("@android:color/"))
                return new Android.Graphics.Drawables.ColorDrawable(new Android.Graphics.Color(AppHost.Resources.ResolveColor(value)));
            return Context.Resources.GetDrawable(AppHost.Resources.ResolveReference(value));
        }

        static Android.Text.InputTypes InputTypes(string value)
        {
            var types = Android.Text.InputTypes.Null;
            foreach (var part in value.Split('|'))
            {
                // Only the flags listed here are known. Any other flag, such as textUri, adds
                // nothing, whereas Android maps each inputType flag.
                types |= part.Trim() switch
                {
                    "text" => Android.Text.InputTypes.ClassText,
                    "textPassword" => Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextVariationPassword,
                    "textEmailAddress" => Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextVariationEmailAddress,
                    "textCapWords" => Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextFlagCapWords,
                    "textMultiLine" => Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextFlagMultiLine,
                    "number" => Android.Text.InputTypes.ClassNumber,
                    "numberPassword" => Android.Text.InputTypes.ClassNumber | Android.Text.InputTypes.NumberVariationPassword,
                    "numberDecimal" => Android.Text.InputTypes.ClassNumber | Android.Text.InputTypes.NumberFlagDecimal,
                    "phone" => Android.Text.InputTypes.ClassPhone,
                    "date" => Android.Text.InputTypes.ClassDatetime | Android.Text.InputTypes.DatetimeVariationDate,
                    _ => Android.Text.InputTypes.Null,
                };
            }
            return types;
        }
    }

    public partial class ViewGroup
    {
        /// <summary>The layout parameters a child of this group gets from its layout attributes (each layout its own kind).</summary>
        internal virtual LayoutParams CreateLayoutParams(int width, int height, LayoutAttributes attributes) => new MarginLayoutParams(width, height);
    }
}
