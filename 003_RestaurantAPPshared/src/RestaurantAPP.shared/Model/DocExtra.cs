/*
 * Holds one extra value on a document, identified by code and index.
 */
using System;

namespace RestaurantApp.Model
{
    public class DocExtra
    {
        public long Code { get; set; }
        public int Index { get; set; }
        public string Value { get; set; }
    }
}
