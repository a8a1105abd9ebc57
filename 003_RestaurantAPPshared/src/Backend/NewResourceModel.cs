/*
 * Request data for booking a resource. It holds a matrix id and a period id, a start and end date,
 * optional extras given as a resource type with a quantity, and an optional discount.
 */
using System;
using System.Collections.Generic;
namespace RestaurantApp
{
    public class NewResourceModel
    {
        public long ResourceMatrixID { get; set; }
        public long ResourcePeriodID { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public List<DetailExtra> Extras { get; set; }
        public decimal? Discount { get; set; }
    }

    public class DetailExtra
    {
        public long ResourceTypeId { get; set; }
        public int Quantity { get; set; }
    }
}
