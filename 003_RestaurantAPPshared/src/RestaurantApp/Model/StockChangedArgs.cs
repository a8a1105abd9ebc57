/*
 * EventArgs carrying one Available flag, set by the constructor and later writable.
 */
using System;

namespace RestaurantApp.Model
{
    public class StockChangedArgs : EventArgs
    {
        public StockChangedArgs(bool available) {
            Available = available;
        }
        public bool Available { get; set; }
    }
}
