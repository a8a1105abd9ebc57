// Part of the Android host stand-in: the app's compiled resources as the phone would read them. Ids come from the app's
// generated Resource class (reflection over its nested classes); values, layouts and files from the app assembly's
// embedded `Resources/<folder>/<file>` entries.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;

namespace Android.Host
{
    public sealed class AppResources
    {
        readonly Dictionary<int, (string Type, string Name)> names = new Dictionary<int, (string, string)>();
        readonly Dictionary<(string Type, string Name), int> ids = new Dictionary<(string, string), int>();
        readonly Dictionary<(string Type, string Name), XElement> values = new Dictionary<(string, string), XElement>();
        readonly Dictionary<(string Folder, string Name), string> files = new Dictionary<(string, string), string>();

        public Assembly Assembly { get; }
        internal Type StyleableClass { get; }

        public AppResources(Assembly assembly, Type resourceClass)
        {
            Assembly = assembly;
            if (resourceClass != null)
            {
                foreach (var nested in resourceClass.GetNestedTypes())
                {
                    if (nested.Name == "Styleable")
                    {
                        StyleableClass = nested;
                        continue;
                    }
                    var type = TypeName(nested.Name);
                    foreach (var field in nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                    {
                        var id = (int)field.GetValue(null);
                        names[id] = (type, field.Name);
                        ids[(type, field.Name)] = id;
                    }
                }
            }
            if (assembly == null)
                return;
            foreach (var resourceName in assembly.GetManifestResourceNames().Where(n => n.StartsWith("Resources/")))
            {
                var parts = resourceName.Split('/');
                if (parts.Length != 3)
                    continue;
                var folder = parts[1];
                var name = Path.GetFileNameWithoutExtension(parts[2]);
                files[(folder, name)] = resourceName;
                // Only the plain values folder is read: qualified folders such as values-fr or
                // values-night are never loaded, whereas Android picks the variant that matches
                // the device's locale and configuration.
                if (folder == "values" && parts[2].EndsWith(".xml"))
                    LoadValues(XDocument.Load(assembly.GetManifestResourceStream(resourceName)));
            }
        }

        static string TypeName(string className)
        {
            switch (className)
            {
                case "Dimension": return "dimen";
                case "Attribute": return "attr";
                case "Animation": return "anim";
                case "Boolean": return "bool";
                default: return className.ToLowerInvariant();
            }
        }

        void LoadValues(XDocument document)
        {
            foreach (var element in document.Root.Elements())
            {
                var name = (string)element.Attribute("name");
                if (name == null)
                    continue;
                var type = element.Name.LocalName == "item" ? (string)element.Attribute("type") ?? "item" : element.Name.LocalName;
                if (type == "string-array" || type == "integer-array")
                    type = "array";
                values[(type, name.Replace('.', '_'))] = element;
            }
        }

        /// <summary>The resource type ("layout", "string", "id"...) and name of an id; false when the app has no such id.</summary>
        public bool TryGetName(int id, out string type, out string name)
        {
            var found = names.TryGetValue(id, out var entry);
            type = entry.Type;
            name = entry.Name;
            if (!found && FrameworkIds.FirstOrDefault(f => (int)f.GetValue(null) == id) is FieldInfo framework)
            {
                (type, name, found) = ("id", FrameworkName(framework), true);
            }
            return found;
        }

        /// <summary>The id of a resource by type and name, 0 when the app has none ("android:button1" names a framework id).</summary>
        public int GetId(string type, string name)
        {
            if (ids.TryGetValue((type, name.Replace('.', '_')), out var id))
                return id;
            return type == "id" && FrameworkIds.FirstOrDefault(f => FrameworkName(f) == name) is FieldInfo framework ? (int)framework.GetValue(null) : 0;
        }

        // Android's own ids (android:id/content, the dialog buttons...), named "android:button1" etc.
        static readonly FieldInfo[] FrameworkIds = typeof(Android.Resource.Id).GetFields(BindingFlags.Public | BindingFlags.Static);

        static string FrameworkName(FieldInfo field) => "android:" + char.ToLowerInvariant(field.Name[0]) + field.Name.Substring(1);

        public string GetName(int id) => names.TryGetValue(id, out var entry) ? entry.Name : null;

        string Require(int id, string type)
        {
            if (!names.TryGetValue(id, out var entry) || entry.Type != type)
                throw new Android.Content.Res.Resources.NotFoundException($"Resource ID #0x{id:x8} is not a {type}");
            return entry.Name;
        }

        XElement Value(string type, string name)
        {
            if (!values.TryGetValue((type, name), out var element))
                throw new Android.Content.Res.Resources.NotFoundException($"No {type} resource named {name} in Resources/values");
            return element;
        }

        public string GetString(int id) => StringValue(Value("string", Require(id, "string")));

        public int GetColor(int id) => ResolveColor(Value("color", Require(id, "color")).Value.Trim());

        public float GetDimension(int id) => ResolveDimension(Value("dimen", Require(id, "dimen")).Value.Trim());

        /// <summary>The XML of a layout, e.g. Resources/layout/main.xml for Resource.Layout.main.</summary>
        public XDocument GetLayout(int id) => GetXml("layout", Require(id, "layout"));

        public XDocument GetXml(string folder, string name)
        {
            // Files are matched on the exact folder name, so a layout that exists only in
            // layout-land or another qualified folder is not found here, where Android would
            // choose it by configuration.
            if (!files.TryGetValue((folder, name), out var resourceName))
                throw new Android.Content.Res.Resources.NotFoundException($"No file Resources/{folder}/{name}.xml in the app");
            using var stream = Assembly.GetManifestResourceStream(resourceName);
            return XDocument.Load(stream, LoadOptions.SetLineInfo);
        }

        /// <summary>True when a file of that name is in a folder starting with the given type (drawable, drawable-hdpi, font...).</summary>
        public bool HasFile(string type, string name) => files.Keys.Any(key => key.Name == name && (key.Folder == type || key.Folder.StartsWith(type + "-")));

        /// <summary>A string resource's text as Android gives it: quotes and escapes processed, markup dropped.</summary>
        static string StringValue(XElement element)
        {
            var raw = element.Value;
            var text = new StringBuilder();
            var quoted = false;
            var lastWasSpace = false;
            var kept = 0;
            for (var i = 0; i < raw.Length; i++)
            {
                var c = raw[i];
                if (c == '\\' && i + 1 < raw.Length)
                {
                    var next = raw[++i];
                    if (next == 'n') text.Append('\n');
                    else if (next == 't') text.Append('\t');
                    else if (next == 'u' && i + 4 < raw.Length)
                    {
                        text.Append((char)int.Parse(raw.Substring(i + 1, 4), NumberStyles.HexNumber));
                        i += 4;
                    }
                    else text.Append(next);
                    lastWasSpace = false;
                    kept = text.Length;
                }
                else if (c == '"')
                {
                    quoted = !quoted;
                    kept = text.Length;
                }
                else if (char.IsWhiteSpace(c) && !quoted)
                {
                    if (!lastWasSpace && text.Length > 0)
                        text.Append(' ');
                    lastWasSpace = true;
                }
                else
                {
                    text.Append(c);
                    lastWasSpace = false;
                    kept = text.Length;
                }
            }
            // whitespace outside quotes is dropped at the ends
            return text.ToString(0, kept);
        }

        /// <summary>An attribute value in a layout: "@string/x" gives that string, anything else is the text itself.</summary>
        public string ResolveString(string value)
        {
            if (value == null)
                return null;
            // A framework reference such as @android:string/ok does not start with @string/ and is
            // returned as literal text here, while Android resolves it to the framework's string.
            if (value.StartsWith("@string/"))
                return StringValue(Value("string", value.Substring(8)));
            if (value.StartsWith("\\@") || value.StartsWith("\\?"))
                return value.Substring(1);
            return value;
        }

        /// <summary>"#RGB", "#ARGB", "#RRGGBB", "#AARRGGBB", "@color/x" or "@android:color/x" as an ARGB int.</summary>
        public int ResolveColor(string value)
        {
            if (value.StartsWith("@color/"))
                return ResolveColor(Value("color", value.Substring(7)).Value.Trim());
            // Framework colours are looked up by name through Color.ParseColor, so only names that
            // parser accepts resolve, whereas Android reads the framework's own colour resources.
            if (value.StartsWith("@android:color/"))
                return Android.Graphics.Color.ParseColor(value.Substring(15)).ToArgb();
            return Android.Graphics.Color.ParseColor(value).ToArgb();
        }

        /// <summary>"16dp", "14sp", "2px" or "@dimen/x" in pixels on this device.</summary>
        public float ResolveDimension(string value)
        {
            if (value.StartsWith("@dimen/"))
                return ResolveDimension(Value("dimen", value.Substring(7)).Value.Trim());
            var metrics = Android.Util.DisplayMetrics.Device;
            var units = new[] { ("dip", Android.Util.ComplexUnitType.Dip), ("dp", Android.Util.ComplexUnitType.Dip), ("sp", Android.Util.ComplexUnitType.Sp), ("px", Android.Util.ComplexUnitType.Px), ("pt", Android.Util.ComplexUnitType.Pt), ("in", Android.Util.ComplexUnitType.In), ("mm", Android.Util.ComplexUnitType.Mm) };
            foreach (var (suffix, unit) in units)
            {
                if (value.EndsWith(suffix))
                    return Android.Util.TypedValue.ApplyDimension(unit, float.Parse(value.Substring(0, value.Length - suffix.Length), CultureInfo.InvariantCulture), metrics);
            }
            return float.Parse(value, CultureInfo.InvariantCulture);
        }

        /// <summary>The id a "@type/name" or "@+id/name" reference names (0 when the app has none).</summary>
        public int ResolveReference(string value)
        {
            if (value == null || !value.StartsWith("@"))
                return 0;
            if (value.StartsWith("@android:id/"))
            {
                var field = typeof(Android.Resource.Id).GetField(char.ToUpperInvariant(value[12]) + value.Substring(13));
                return field == null ? 0 : (int)field.GetValue(null);
            }
            var slash = value.IndexOf('/');
            if (slash < 0)
                return 0;
            // Framework references other than ids reach this point with a type such as
            // android:drawable, which has no entry, so they give 0, whereas Android resolves them
            // to framework resource ids.
            var type = value.Substring(1, slash - 1).TrimStart('+');
            return GetId(type, value.Substring(slash + 1));
        }

        /// <summary>
        /// For Theme.ObtainStyledAttributes: the attribute names of a styleable array (e.g. Resource.Styleable.ListButton),
        /// in the order of its indices.
        /// </summary>
        internal string[] StyleableAttributeNames(int[] attrs)
        {
            var result = new string[attrs.Length];
            if (StyleableClass == null)
                return result;
            var fields = StyleableClass.GetFields(BindingFlags.Public | BindingFlags.Static);
            var array = fields.FirstOrDefault(f => f.FieldType == typeof(int[]) && ReferenceEquals(f.GetValue(null), attrs));
            for (var index = 0; index < attrs.Length; index++)
            {
                if (names.TryGetValue(attrs[index], out var entry) && entry.Type == "attr")
                {
                    result[index] = entry.Name;
                    continue;
                }
                if (array == null)
                    continue;
                var indexField = fields.FirstOrDefault(f => f.FieldType == typeof(int) && f.Name.StartsWith(array.Name + "_") && (int)f.GetValue(null) == index);
                result[index] = indexField?.Name.Substring(array.Name.Length + 1);
            }
            return result;
        }
    }
}
