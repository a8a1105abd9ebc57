// Stand-in for Mono.Android's Android.Database (ICursor, MatrixCursor): a cursor over rows kept in memory, what a content
// provider's query answers here (e.g. the contact picker's contact).
using System;
using System.Collections.Generic;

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
        /// <summary>
        /// Before MoveToFirst, or past the last row, this throws ArgumentOutOfRangeException;
        /// Android throws CursorIndexOutOfBoundsException.
        /// </summary>
        public string GetString(int columnIndex) => rows[position][columnIndex]?.ToString();
        public void Close() => rows.Clear();

        private bool MoveTo(int target)
        {
            position = Math.Min(target, rows.Count);
            return position < rows.Count;
        }
    }
}
