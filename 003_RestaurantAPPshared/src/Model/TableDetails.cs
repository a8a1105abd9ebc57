using System.Collections.Generic;
using System.Linq;

namespace RestaurantApp.Model
{
    /// <summary>
    /// Table details.
    /// </summary>
    public class TableDetails
    {
        /// <summary>
        /// Gets the total.
        /// </summary>
        /// <value>The total.</value>
        public double Total
        {
            get
            {
                if (Lines == null)
                    return 0;
                // Null Lines gives 0. Only lines without a parent count, each by its TotalMenu, so
                // child lines are never added on their own.
                return Lines.Where(query => query.parentId == null).Sum(query => query.TotalMenu);
            }
        }

        /// <summary>
        /// The lines.
        /// </summary>
        public List<TableDetailsLine> Lines;
    }

    /// <summary>
    /// Table details line.
    /// </summary>
    public class TableDetailsLine
    {

        /// <summary>
        /// Gets the price of the unit.
        /// </summary>
        /// <value>The price of the unit.</value>
        public double UnitPrice
        {
            // Value is the line amount, so 9.0 over a quantity of 3 gives 3.0. A zero quantity
            // gives infinity or NaN rather than an exception.
            get => Value / Quantity;
        }

        /// <summary>
        /// The position.
        /// </summary>
        public int Position;

        /// <summary>
        /// The identifier.
        /// </summary>
        public int? Id;

        /// <summary>
        /// The parent identifier.
        /// </summary>
        public int? parentId;

        /// <summary>
        /// The product code.
        /// </summary>
        public long ProductCode;

        /// <summary>
        /// The productname.
        /// </summary>
        public string Productname;

        /// <summary>
        /// The value.
        /// </summary>
        public double Value;

        /// <summary>
        /// The quantity.
        /// </summary>
        public double Quantity;

        /// <summary>
        /// The total menu.
        /// </summary>
        public double TotalMenu;

        /// <summary>
        /// The order.
        /// </summary>
        public bool Order;

        /// <summary>
        /// The PV.
        /// </summary>
        public double? PVPValue;

        /// <summary>
        /// The childs.
        /// </summary>
        public List<TableDetailsLine> Childs;

        /// <summary>
        /// The observations.
        /// </summary>
        public string Observations;
    }
}
