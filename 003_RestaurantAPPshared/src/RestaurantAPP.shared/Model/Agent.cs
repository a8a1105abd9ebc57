/*
 * Describes an agent: the entity it belongs to, its name and image, and its published and
 * marked-for-deletion flags.
 */
namespace RestaurantApp.Model
{
    public class Agent
    {
        public long AgentID { get; set; }
        public long EntityID { get; set; }
        public bool Published { get; set; }
        public bool MarkedForDeletion { get; set; }
        public string Name { get; set; }
        public string Image { get; set; }

    }
}
