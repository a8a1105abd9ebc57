/*
 * Contents of one accumulator: its number, store, optional process id, lines and total, with
 * Quantity derived from the lines.
 */
using System.Collections.Generic;
using System.Linq;
namespace RestaurantApp.Model
{
    public class AccumulatorDetails
    {
        public int Accumulator { get; set; }
        public long StoreID { get; set; }
        public long? SymeLioProcessID { get; set; }
        public List<AccumulatorDetailsLine> Lines { get; set; }
        public double Total { get; set; }

        /// <summary>
        /// Sums quantities of top-level lines only, those whose RequestLine.parentId is null, so
        /// child lines add nothing. Returns 0 when Lines is null. Example: top-level lines of 2 and
        /// 3 plus one child line of 1 give 5.
        /// </summary>
        public double Quantity
        {
            get
            {
                if (Lines == null)
                    return 0;
                return Lines.Where(query => query.RequestLine.parentId == null)
                .Sum(query => query.RequestLine.Quantity);
            }
        }
    }

    public class AccumulatorDetailsLine
    {
        public TableDetailsLine RequestLine { get; set; }
        public long? ProductID { get; set; }
        public string ProductName { get; set; }
    }
}
