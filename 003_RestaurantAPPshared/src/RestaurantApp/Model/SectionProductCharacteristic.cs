/*
 * One characteristic of a product with its value, an optional option ID and an image path.
 */
using System;
namespace RestaurantApp.Model
{
	public class SectionProductCharacteristic
	{
		public int ID { get; set; }

		public int ProductID { get; set; }

		public int CharacteristicId { get; set; }

		public string Characteristic { get; set; }

		public Nullable<int> CharacteristicOptionId { get; set; }

		public string CharacteristicValue { get; set; }

		public string ImagePath { get; set; }
	}
}
