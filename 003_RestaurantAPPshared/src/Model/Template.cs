namespace RestaurantApp.Model
{
    /// <summary>
    /// Template.
    /// </summary>
    public class Template
    {
        /// <summary>
        /// Gets or sets the tmeplate I.
        /// </summary>
        /// <value>The tmeplate I.</value>
        public int TemplateID { get; set; }
        /// <summary>
        /// Gets or sets the business I.
        /// </summary>
        /// <value>The business I.</value>
        public int BusinessID { get; set; }
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }
    }
}
