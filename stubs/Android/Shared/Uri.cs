// Stand-in for Mono.Android's Android.Net.Uri: an address kept as its text (Parse), with its path segments and Android's
// percent-encoding (Encode).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.Net
{
    public abstract partial class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        private string text;

        public static Uri Parse(string uriString) => new StringUri { text = uriString };

        private sealed class StringUri : Uri { }

        /// <summary>Percent-encodes everything but letters, digits and _-!.~'()*, as Android does.</summary>
        public static string Encode(string s) => s == null ? null : System.Uri.EscapeDataString(s).Replace("%21", "!").Replace("%27", "'").Replace("%28", "(").Replace("%29", ")").Replace("%2A", "*");

        public string Path
        {
            get
            {
                int colon = text.IndexOf(':');
                // Here mailto:a, which has no slash, gives the path mailto:a, while Android gives
                // null for such opaque addresses.
                string rest = colon < 0 || text.IndexOf('/') < colon ? text : text.Substring(colon + 1);
                rest = rest.Split('?', '#')[0];
                if (rest.StartsWith("//"))
                {
                    int slash = rest.IndexOf('/', 2);
                    rest = slash < 0 ? "" : rest.Substring(slash);
                }
                return System.Uri.UnescapeDataString(rest);
            }
        }

        public IList<string> PathSegments => Path.Split('/', StringSplitOptions.RemoveEmptyEntries);

        public string LastPathSegment => PathSegments.LastOrDefault();

        public override string ToString() => text;
    }
}
