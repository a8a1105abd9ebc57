namespace RestaurantApp.Model
{
    /// <summary>
    /// Template section.
    /// </summary>
    public class TemplateSection
    {
        /// <summary>
        /// Gets or sets the template I.
        /// </summary>
        /// <value>The template I.</value>
        public int TemplateID { get; set; }
        /// <summary>
        /// Gets or sets the section I.
        /// </summary>
        /// <value>The section I.</value>
        public int SectionID { get; set; }
        /// <summary>
        /// Gets or sets the position.
        /// </summary>
        /// <value>The position.</value>
        public int Position { get; set; }
    }
}
