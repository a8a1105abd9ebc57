/*
 * Describes an image a client posted for a store, with the store and client names and nullable
 * approved and rejected flags.
 */
namespace RestaurantApp.Model
{
    public class ClientStoreImage : GenericObject
    {

        public int Id { get; set; }
        public int ClientId { get; set; }
        public int StoreId { get; set; }
        public string Image { get; set; }
        public string StoreName { get; set; }
        public string ClientName { get; set; }
        public bool? Approved { get; set; }
        public bool? Rejected { get; set; }
    }
}
