// Stand-in for Android.Net.Uri, Android.Database (ICursor) and the ContactsContract names the contact picker uses
// (Mono.Android). Uri wraps System.Uri; MatrixCursor is a cursor over rows held in memory.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.Net
{
    public partial class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        private readonly string text;

        private Uri(string text)
        {
            this.text = text;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        /// <summary>Percent-encodes everything but letters, digits and _-!.~'()*, as Android does.</summary>
        public static string Encode(string s) => s == null ? null : System.Uri.EscapeDataString(s).Replace("%21", "!").Replace("%27", "'").Replace("%28", "(").Replace("%29", ")").Replace("%2A", "*");

        public string Path
        {
            get
            {
                int colon = text.IndexOf(':');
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

namespace Android.Database
{
    public partial interface ICursor
    {
        int Count { get; }
        bool MoveToFirst();
        int GetColumnIndex(string columnName);
        string GetString(int columnIndex);
        void Close();
    }

    /// <summary>A cursor over rows kept in memory (what a content provider's query answers here).</summary>
    public partial class MatrixCursor : Java.Lang.Object, ICursor
    {
        private readonly string[] columns;
        private readonly List<object[]> rows = new List<object[]>();
        private int position = -1;

        public MatrixCursor(string[] columnNames)
        {
            columns = columnNames;
        }

        public void AddRow(object[] columnValues) => rows.Add(columnValues);

        public int Count => rows.Count;
        public bool MoveToFirst() => MoveTo(0);
        public int GetColumnIndex(string columnName) => Array.IndexOf(columns, columnName);
        public string GetString(int columnIndex) => rows[position][columnIndex]?.ToString();
        public void Close() => rows.Clear();

        private bool MoveTo(int target)
        {
            position = Math.Min(target, rows.Count);
            return position < rows.Count;
        }
    }
}

namespace Android.Provider
{
    public sealed partial class ContactsContract : Java.Lang.Object
    {
        public partial class Contacts : Java.Lang.Object
        {
            public static Android.Net.Uri ContentUri { get; } = Android.Net.Uri.Parse("content://com.android.contacts/contacts");

            public static partial class InterfaceConsts
            {
                public const string DisplayNamePrimary = "display_name";
            }
        }

        public sealed partial class CommonDataKinds : Java.Lang.Object
        {
            public sealed partial class Phone : Java.Lang.Object
            {
                public const string Number = "data1";
            }
        }
    }
}
