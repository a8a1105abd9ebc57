namespace RestaurantApp.Model
{
	/// <summary>
	/// Holds one long value as an object rather than a bare number.
	/// </summary>
	public class Long
	{
		public long Value { get; set; }
	}
}
