/*
 * Describes one entry in a business directory: its company and entity, name, image, link and
 * description, along with its phones, emails and one address.
 */
using System.Collections.Generic;

namespace RestaurantApp.Model
{
    public class BusinessDirectory
    {
        public long BusinessDirectoryId { get; set; }
        public long CompanyId { get; set; }
        public long EntityId { get; set; }
        public string Name { get; set; }
        public string Image { get; set; }
        public string Url { get; set; }
        public string Description { get; set; }
        public IEnumerable<Phone> Phones { get; set; }
        public IEnumerable<Email> Emails { get; set; }
        public Address Address { get; set; }
    }
}
