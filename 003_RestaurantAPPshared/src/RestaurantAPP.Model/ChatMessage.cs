/*
 * Holds one chat message as plain data: the room and user it belongs to, its text, its tags and an
 * optional external type id.
 */
namespace RestaurantApp.Model
{
    public class ChatMessage : GenericObject
    {
        public long ChatMessageID { get; set; }
        public long ChatRoomID { get; set; }
        public long UserID { get; set; }
        public string Message { get; set; }
        public string Tags { get; set; }
        public long? TypeExternalID { get; set; }
    }
}
