/*
 * Describes a department of a directory entry, with its description and the floor it is on.
 */
namespace RestaurantApp.Model
{
    public class BusinessDirectoryDepartment
    {
        public long BusinessDirectoryDepartmentId { get; set; }
        public long BusinessDirectoryId { get; set; }
        public string Description { get; set; }
        public int DepartmentFloor { get; set; }
    }
}
