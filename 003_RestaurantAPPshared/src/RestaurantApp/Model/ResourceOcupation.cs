/*
 * Holds one server occupation record per cell and day; StatusID is shifted by 10 into StatusEnum.
 */
namespace RestaurantApp.Model
{
    public class ResourceOcupation
    {
        public int Day { get; set; }
        public int Month { get; set; }
        public long ResourceMatrixID { get; set; }
        public long StatusID { get; set; }
        public string Label { get; set; }
    }
}
