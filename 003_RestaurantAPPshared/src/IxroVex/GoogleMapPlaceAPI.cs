using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace RestaurantApp.GoogleMapPlaceAPI
{
	/// <summary>
	/// A point (Google Places geometry location).
	/// </summary>
	public class Location
	{
		public double lat { get; set; }
		public double lng { get; set; }
	}

	/// <summary>
	/// The box that shows a place.
	/// </summary>
	public class Viewport
	{
	}

	/// <summary>
	/// Answer of a Google Places text search.
	/// </summary>
	public class GoogleMapPlaceClass
	{
	}

	/// <summary>
	/// Google Places text search.
	/// </summary>
	public class GooglePlaces
	{
		static string ApiKey
		{
			get
			{
				return "YOUR_GOOGLE_PLACES_API_KEY";
			}
		}

		HttpClient HttpClient { get; set; }

		public GooglePlaces()
		{
			HttpClient = new HttpClient();
			HttpClient.BaseAddress = new Uri("https://maps.googleapis.com/");
		}

		public async Task<GoogleMapPlaceClass> SearchLocations(string location, string country)
		{
			var queryString = $"maps/api/place/textsearch/json?query={Uri.EscapeDataString(location)}&key={ApiKey}";

			if (!string.IsNullOrWhiteSpace(country))
				queryString += $"&region={Uri.EscapeDataString(country)}";

			var response = await HttpClient.GetAsync(queryString);

			string jsonResponse = await response.Content.ReadAsStringAsync();

			if (!response.IsSuccessStatusCode)
				throw new Exception($"API returned {(int)response.StatusCode} {response.StatusCode}, \"{jsonResponse}\"");

			return JsonConvert.DeserializeObject<GoogleMapPlaceClass>(jsonResponse);
		}
	}
}
