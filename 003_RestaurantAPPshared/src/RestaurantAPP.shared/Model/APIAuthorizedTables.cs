/*
 * Names a table by id, with a flag saying whether it is active.
 */
namespace RestaurantApp.Model
{
    public class APIAuthorizedTables
    {
        public int Id { get; set; }
        public string TableName { get; set; }
        public bool Active { get; set; }
    }
}
