/*
 * Per-language title, lead and body text of a content item, keyed by ContentID and LanguageID.
 */
using System;

namespace RestaurantApp.Model
{
	public class SectionContentTranslation : GenericObject
	{

		public Nullable<long> ID { get; set; }
		public long ContentID { get; set; }
		public int LanguageID { get; set; }
		public string Title { get; set; }
		public string Lead { get; set; }
		public string Content { get; set; }
	}
}
