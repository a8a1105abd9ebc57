/*
 * Wraps a StoreObject in RestaurantObject, which turns its nested store, entity, address,
 * characteristic and rating data into flat read-only values, with defaults where the data is
 * missing, and groups business hours into display schedules. IxroVexManager extends Manager with
 * search, registration and shopping-center calls, passing itself to StoreOB, SectionProductOb and
 * ShoppingObject, and GooglePlaces for location lookup. GetSuggestedProducts and the
 * location-based GetShoppings read the inherited baseData, call GetInit first when it is null, and
 * query the API directly if it is still null. Most RestaurantObject properties recompute on each
 * access instead of caching.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Linq;
using RestaurantApp;
using RestaurantApp.Model;
using RestaurantApp.GoogleMapPlaceAPI;
using Newtonsoft.Json.Converters;
using System.Net.Http;
using System.Net.Http.Headers;
using static RestaurantApp.Model.UserLogin;

namespace IxroVex
{

	/// <summary>
	/// Read-only view over one StoreObject; the constructor rejects null, so every getter may
	/// dereference Store, but the nested store, entity and address objects are used unchecked.
	/// </summary>
	[System.Diagnostics.DebuggerDisplay("Name = {Name}, ID = {RestaurantID}")]
	public class RestaurantObject
	{
		public StoreObject Store { get; private set; }

		public long RestaurantID
		{
			get { return Store.store.StoreID; }

		}
		public string Name
		{
			get { return Store.entity.Name; }
		}
		public string Description
		{
			get { return Store.translation == null ? "" : Store.translation.Description; }

		}
		public double Distance
		{
			get { return Store.Distance; }
		}
		public List<string> CuisineTypes
		{
			get
			{

				List<CharacteristicOption> storeCharacteristics = Store.StoreCharacteristics;
				// Cuisine entries are the characteristics whose CharacteristicId is 2; if
				// StoreCharacteristics is null the result is null, not an empty list.
				return storeCharacteristics?.Where(x => x.CharacteristicId == 2).Select(x => x.Characteristic).ToList();
			}
		}
		public string CuisineTypesAggregated
		{
			get
			{
				List<string> storeCharacteristics = CuisineTypes;
				if (storeCharacteristics == null || storeCharacteristics.Count == 0)
					return "";

				// CuisineTypes is evaluated again here, so the characteristic list is filtered
				// twice; blank names are dropped before joining, e.g. "Italian", "", "Pizza" gives
				// "Italian, Pizza".
				return string.Join(", ", CuisineTypes.Where(query => !string.IsNullOrWhiteSpace(query)));
			}

		}
		public string BestDish
		{
			get
			{
				// SetBestProduct runs on every read so bestProduct is filled before it is used;
				// BestDishRating does the same.
				Store.SetBestProduct();
				return Store.bestProduct.productTranslation == null ? "" : Store.bestProduct.productTranslation.Name;
			}
		}
		public decimal BestDishRating
		{
			get
			{
				Store.SetBestProduct();
				// A missing product or a null AverageRating both give 0.
				return Store.bestProduct.product == null ? 0 : Store.bestProduct.product.AverageRating == null ? 0 : (decimal)Store.bestProduct.product.AverageRating;
			}
		}

		public decimal BestDishRatingPercentage
		{
			get
			{
				// The rating is divided by 10, e.g. 8.5 gives 0.85.
				return BestDishRating / 10;
			}
		}
		public string PhoneNumber
		{
			get
			{
				// Uses the first listed phone only; no phones, or a null Phones list, gives an
				// empty string.
				return Store.Phones?.FirstOrDefault()?.PhoneNumber.ToString() ?? "";
			}
		}
		public string WebsiteUrl
		{
			get
			{ return Store.entity.Url; }
		}

		public string Address

		{
			get
			{ return Store.address.Street; }
		}



		public decimal Latitude
		{
			get { return Store.address.Latitude.GetValueOrDefault(); }
		}
		public decimal Longitude
		{
			get { return Store.address.Longitude.GetValueOrDefault(); }
		}
		public bool HasMenu
		{
			get { return Store.store.HasMenu; }
		}

		public bool HasDailyMenus
		{
			get { return Store.store.HasDailyMenus; }
		}
		public bool HasTakeAway
		{
			get { return Store.store.TakeAway; }
		}
		public bool HasDeliveries
		{
			get { return Store.store.Delivery; }
		}
		public bool HasDeliveryHere
		{
			get { return Store.store.RequestWithQRCode; }
		}
		[Obsolete("Needs implementation. Will return the type default value.")]
		public bool HasDiscounts
		{
			get { return false; }
		}
		public bool HasWiFi
		{
			get
			{
				bool hasWiFi = false;
				try
				{
					var wifiCharacteristic = Store.StoreCharacteristics.Where(c => c.CharacteristicId == 1).FirstOrDefault();
					// WiFi is true only when the first characteristic with CharacteristicId 1 has
					// Id 20 or 17; when none exists, FirstOrDefault returns null, the Id read
					// throws, and the empty catch leaves the result false.
					hasWiFi = wifiCharacteristic.Id == 20 || wifiCharacteristic.Id == 17;
				}
				catch
				{ }

				return hasWiFi;
			}
		}


		public bool AllowsReservations
		{
			get { return Store.store.Reservations; }
		}

		public bool AllowsShadowsReservations
		{
			get { return Store.store.Shadows; }
		}

		public bool IsOpen
		{
			get { return Store.isOpen; }
		}

		public string CurrentSchedule
		{
			get
			{
				// The schedule string is built only while the store is open; otherwise it is
				// empty.
				return IsOpen ? Store.getCurrentBusinessHour().GetString() : "";
			}
		}

		public int EvaluationsCount
		{
			get { return Store.store.TotalVotes; }

		}
		public List<Rating> Evaluations
		{
			get
			{
				return Store.GetStoreRatings();
			}
		}

		public double Rating
		{
			get { return Store.store.AverageRating.HasValue ? (double)Store.store.AverageRating.Value : 0; }
		}

		public double RatingPercentage
		{
			get { return Rating / 10; }
		}

		public double RatingService
		{
			get
			{
				// Reads the star value of rating category 1 from the overall ratings; a null
				// overall result or no matching category gives 0. Categories 2 and 3 below work
				// the same way.
				return Store.GetRatingsOverall()?.Categories.Where(x => x.RatingCategoryId == 1).FirstOrDefault()?.Stars ?? 0;
			}
		}

		public double RatingEnvironment
		{
			get
			{
				return Store.GetRatingsOverall()?.Categories.Where(x => x.RatingCategoryId == 2).FirstOrDefault()?.Stars ?? 0;
			}
		}

		public double RatingPrice
		{
			get
			{
				return Store.GetRatingsOverall()?.Categories.Where(x => x.RatingCategoryId == 3).FirstOrDefault()?.Stars ?? 0;
			}
		}

		[Obsolete("Needs implementation. Will return the type default value.")]
		public List<object> DiscountPartnerships
		{
			get
			{
				return new List<object>();
			}
		}

		[Obsolete("Needs implementation. Will return the type default value.")]
		public double DiscountPercentage
		{
			get { return 0; }
		}

		public string Photo
		{
			get { return Store.entity.Image; }
		}

		public List<SectionContentImage> Gallery
		{
			get { return Store.galery; }
		}

		public List<ClientStoreImage> ClientsGallery
		{
			get { return Store.GetClientImages(); }
		}


		public bool AcceptsOnlineOrders
		{
			get { return Store.store.Orders; }
		}

		public bool AcceptsOnlinePayments
		{
			// Needs both the store's Payments flag and at least one entry in PaymentMethods.
			get { return Store.store.Payments && PaymentMethods != null && PaymentMethods.Count > 0; }
		}

		/// <summary>
		/// The store's available payment methods
		/// </summary>
		public IReadOnlyList<PaymentMethodStore> PaymentMethods
		{
			get { return Store.PaymentMethods; }
		}

		/// <summary>
		/// The store's available online payment methods
		/// </summary>
		public IReadOnlyList<PaymentMethodStore> OnlinePaymentMethods
		{
			// Keeps only the listed remote payment types; a method type in neither this list nor
			// StorePaymentMethods is left out of both.
			get { return Store.PaymentMethods.Where(query => query.MethodType == PaymentMethodStore.PayMethodType.MBWAY
															|| query.MethodType == PaymentMethodStore.PayMethodType.SEQR
															|| query.MethodType == PaymentMethodStore.PayMethodType.CREDIT_CARD
															|| query.MethodType == PaymentMethodStore.PayMethodType.CREDIT_CARD_SIBS
															|| query.MethodType == PaymentMethodStore.PayMethodType.CITY_360
															|| query.MethodType == PaymentMethodStore.PayMethodType.MBWAY_DPG
															).ToList(); }
		}

		/// <summary>
		/// The store's available in-store payment methods
		/// </summary>
		public IReadOnlyList<PaymentMethodStore> StorePaymentMethods
		{
			get
			{
				return Store.PaymentMethods.Where(query => query.MethodType == PaymentMethodStore.PayMethodType.STORE_CASH
															|| query.MethodType == PaymentMethodStore.PayMethodType.STORE_CARD
															).ToList();
			}
		}

		/// <summary>
		/// Aggregation of all Payment Methods
		/// </summary>
		public string PaymentMethodsAggregated
		{
			get
			{
				// Built from characteristics with CharacteristicId 3, not from PaymentMethods, so
				// the two can differ.
				List<string> paymentMethods = Store.StoreCharacteristics.Where(c => c.CharacteristicId == 3).Select(t => t.Characteristic).ToList();
				return string.Join(", ", paymentMethods.Where(query => !string.IsNullOrWhiteSpace(query)));
			}
		}


		[Obsolete("Needs implementation. Will return the type default value.")]
		public int[] RatingsByLevel()
		{
			return new int[5];
		}

		public string MessageToShareRestaurante
		{
			get
			{
				return "Restaurante : " + Store.entity.Name + "\nhttps://dining-portal.example/" + Store.store.StoreID;
			}
		}

		public IEnumerable<Schedule> GetSchedules()
		{
			// Returns the zipped form, where same-day entries are joined and days with identical
			// hours are merged.
			return Schedule.GetSchedules(this, true);
		}

		public class Schedule
		{
			/// <summary>
			/// Days a block of hours applies to; a Schedule built from one business hour holds
			/// exactly one day until merged.
			/// </summary>
			public HashSet<DayOfWeek> Days { get; set; }
			public List<ScheduleHours> Hours { get; set; }

			public Schedule()
			{
				Days = new HashSet<DayOfWeek>();
				Hours = new List<ScheduleHours>();
			}

			/// <summary>
			/// One Schedule per business-hour row: the row's numeric day is cast to DayOfWeek, so 0
			/// means Sunday.
			/// </summary>
			public Schedule(StoreBusinessHour businessHour) : this()
			{
				Days.Add((DayOfWeek)businessHour.DayOfWeek);
				Hours.Add(new ScheduleHours(businessHour));
			}

			public static IEnumerable<Schedule> GetSchedules(RestaurantObject restaurantObject, bool zipSchedules)
			{
				if (restaurantObject == null)
					return null;

				return GetSchedules(restaurantObject.Store, zipSchedules);
			}

			public static IEnumerable<Schedule> GetSchedules(StoreObject storeObject, bool zipSchedules)
			{
				if (storeObject == null)
					return null;

				var schedules = new List<Schedule>();
				// Rows with zero or negative WorkingTime are dropped, and the rest are sorted by
				// day; OrderBy is stable, so rows for the same day keep their source order and
				// their hours are not sorted by time.
				var dataSet = storeObject.StoreBusinessHour.Where(query => query.WorkingTime > 0).OrderBy(query => (DayOfWeek)query.DayOfWeek);
				if (dataSet.Any())
				{
					schedules.AddRange(dataSet.Select(query => new Schedule(query)));

					if (zipSchedules)
					{
						// Unificar repetidos Days
						for (int i = schedules.Count - 1; i > 0; i--)
						{
							var curr = schedules[i];
							var prev = schedules[i - 1];
							// Both loops walk backwards so that removing curr does not shift the
							// index of entries not yet visited. Here every Schedule still has one
							// day, so this compares days: rows Mon 12:00/180 min and Mon 19:00/240
							// min become one Monday schedule with two hour ranges.
							if (prev.Days.FirstOrDefault() == curr.Days.FirstOrDefault())
							{
								prev.Hours.AddRange(curr.Hours);
								schedules.Remove(curr);
							}
						}

						// Unificar Days para as horas iguais
						for (int i = schedules.Count - 1; i > 0; i--)
						{
							var curr = schedules[i];
							var prev = schedules[i - 1];
							// Two neighbours merge only when they have the same number of ranges
							// and each range matches by position as text, so the same hours listed
							// in another order do not merge. Only adjacent entries in day order
							// are compared, e.g. Mon and Tue with identical ranges become one
							// "Mon, Tue" entry, while Mon and Wed with Tue different between them
							// stay apart.
							if (prev.Hours.Count == curr.Hours.Count && !prev.Hours.Select((query, pos) => query.ToString() == curr.Hours.ElementAtOrDefault(pos)?.ToString()).Any(query => !query))
							{
								foreach (var d in curr.Days)
									prev.Days.Add(d);

								schedules.Remove(curr);
							}
						}
					}
				}

				return schedules;
			}

			public override string ToString()
			{
				// Day names are the invariant abbreviations, so the output looks like "Mon, Tue:
				// 12:00:00 - 15:00:00, 19:00:00 - 23:00:00" regardless of the current culture.
				return $"{string.Join(", ", Days.Select(System.Globalization.DateTimeFormatInfo.InvariantInfo.GetAbbreviatedDayName))}: {string.Join(", ", Hours)}";
			}
		}

		public class ScheduleHours
		{
			public TimeSpan Opening { get; set; }
			public TimeSpan Closing { get; set; }

			public override string ToString()
			{
				return $"{Opening} - {Closing}";
			}

			public ScheduleHours(StoreBusinessHour businessHour)
			{
				// TimeOpen must be in a format TimeSpan.Parse accepts, or the FormatException
				// escapes to GetSchedules.
				this.Opening = TimeSpan.Parse(businessHour.TimeOpen);
				// Closing is opening plus WorkingTime minutes, e.g. "22:00" with 180 minutes gives
				// 1.01:00:00, because TimeSpan keeps counting past midnight instead of wrapping.
				this.Closing = Opening.Add(TimeSpan.FromMinutes(businessHour.WorkingTime));
			}
		}

		public RestaurantObject(StoreObject store)
		{
			if (store == null)
				throw new ArgumentNullException(nameof(store));

			this.Store = store;
		}
	}

	/// <summary>
	/// Adds restaurant-app operations to Manager; search calls pass this instance to the data
	/// helpers so they use its connection and state.
	/// </summary>
	public class IxroVexManager : Manager
	{

		public string AppColor
		{
			get { return appColor; }
			set { appColor = value; }
		}

		//** CACHE ** //
		//Cache to save the Viewports for a location
		Dictionary<string, Viewport> cacheLocations { get; set; } = new Dictionary<string, Viewport>();
		//Cache to save the stores for a location
		Dictionary<string, List<StoreObject>> cacheStoreLocations { get; set; } = new Dictionary<string, List<StoreObject>>();

		/// <summary>
		/// Hex colour string exposed through AppColor; it defaults to a fixed red value.
		/// </summary>
		private string appColor { get; set; } = "#DB3D32";


		public IxroVexManager(string apiKey, string apiSecret, string baseAddress = null, int? loyaltyUnity = null, int? codEmpresa = null, string loyaltyAppToken = null, bool loadInit = true, bool isKiosk = false, string urlSocket = null, bool saveDataOffline = false, bool logHttpErrors = false, string logPath = null, string offlineDataPath = null, int apiVersion = 1) : base(apiKey, apiSecret, baseAddress, loyaltyUnity, codEmpresa, loyaltyAppToken, loadInit, isKiosk, urlSocket, saveDataOffline, logHttpErrors, logPath, offlineDataPath, apiVersion)
		{
		}

		public UserRegisterResult UserRegister(string name, string username, string phone, string address, string password, string email, string loyaltyCard = null)
		{
			UserRegisterResult response = UserRegisterResult.ERROR;
			try
			{
				// The base method takes username and password first, so the arguments are
				// reordered here; the sex is always Undefined.
				response = base.UserRegister(username, password, name, UserProfile.SexEnum.Undefined, loyaltyCard, email);

				if (response != UserRegisterResult.OK)
					return response;

				// The profile is fetched and saved only after a successful registration, and only
				// when a phone or address was given. If this step throws, ERROR is returned even
				// though the account was already created.
				var userProfile = GetUserProfile();
				{
					if (phone != null)
						userProfile.PhoneNumber = phone;

					if (address != null)
						userProfile.Street = address;

					if (phone != null || address != null)
						UpdateUserProfile(userProfile);
				}

			}
			catch (Exception)
			{
				response = UserRegisterResult.ERROR;
			}

			return response;
		}



		public void SetFilter() { }
		public void CleanFilter() { }
		public async Task<GoogleMapPlaceClass> SearchLocations(string location, string country = null)
		{
			var api = new GooglePlaces();

			return await api.SearchLocations(location, country);
		}

		public async Task<List<SectionProductObject>> SearchProducts(string content, Location currentLocation, string filterLocation, double? radius = 2000, bool ignoreLocation = false, List<StoreObject> stores = null, int top = 100)
		{
			radius = 50;
			return await SectionProductOb.SearchProducts(this, content, currentLocation, filterLocation, (int)radius, top);
		}

		public async Task<List<StoreObject>> SearchStores(string content, Location currentLocation, string filterLocation, double? radius = 50, bool ignoreLocation = false, int top = 100, bool isTakeAway = false)
		{
			radius = 50;

			return await StoreOB.Get(this, content, currentLocation, filterLocation, (int)radius, top, isTakeAway);
		}

		/// <summary>
		/// Get stores and products
		/// </summary>
		async public Task<StoresAndProducts> SearchStoresAndProducts(string content, Location currentLocation, string filterLocation, double? radius = 2000, int top = 200)
		{
			radius = 5050;
			return await StoreOB.SearchStoresAndProducts(this, content, currentLocation, filterLocation, (int)radius);
		}

		/// <summary>
		/// Get daily menu
		/// </summary>
		async public Task<List<SectionProductObject>> SearchProductDaily(string content, Location currentLocation, string filterLocation, double? radius = 2)
		{
			// The radius is cast to int here, so passing null throws InvalidOperationException; at
			// most 200 items are requested.
			var result = await SectionProductOb.SearchProductDaily(this, content, currentLocation, filterLocation, (int)radius, 200);
			foreach (var curr in result)
			{
				// Every returned product has its family ID overwritten with this fixed value
				// before the list goes back to the caller.
				curr.product.ProductFamilyID = 99999999;
			}

			return result;
		}

		async public Task<List<SectionProductObject>> GetSuggestedProducts(Location currentLocation)
		{

			if (baseData == null)
			{
				// GetInit is expected to fill baseData; if it stays null, the suggestions are
				// fetched directly instead of from the cached base data.
				await GetInit(currentLocation);
			}

			if (baseData == null)
			{
				return await SectionProductOb.GetSuggestedProducts(this, currentLocation);
			}

			return baseData.SuggestedProducts;
		}

		async public Task<List<StoreObject>> GetRestaurantsHistory()
		{
			// Reuses store search with empty text, no current location and an empty location
			// filter.
			return await SearchStores("", null, "");
		}

		async public Task<List<ShoppingObject>> GetShoopingsCardAsync()
		{
			if (user == null)
				UpdateUser(false);

			return await ShoppingObject.GetAllByClient(this);
		}

		async public Task<List<ShoppingObject>> GetShoppings(Location currentLocation)
		{
			if (baseData == null)
			{
				await GetInit(currentLocation);
			}

			if (baseData == null)
			{
				return await ShoppingObject.GetAllAsync(this, currentLocation);
			}

			return baseData.Shoppings;
		}

		async public Task<List<CityShoppingObject>> GetShoppings(string content, Location currentLocation, string filterLocation, double? radius = 2)
		{
			var cityResuslts = new List<CityShoppingObject>();
			// Stores the location on the manager as well as using it for this query.
			this.CurrentLocation = currentLocation;
			var results = await ShoppingObject.GetAllAsync(this, currentLocation);
			// Name filtering is a case-sensitive substring match; null or empty content keeps
			// every shopping center.
			if (content != null && content != "")
				results = results.Where(x => x.Name.Contains(content)).ToList();

			// Cities are ordered by their nearest shopping center, since Distinct keeps first
			// occurrences of the distance-sorted list. For example, A in city X at 1 km, B in Y at
			// 2 km and C in X at 3 km gives X with A and C, then Y with B. Within a city, centers
			// keep the order GetAllAsync returned.
			foreach (var city in results.OrderBy(x => x.Distance).Select(x => x.City).Distinct())
			{
				var shopggingCity = new CityShoppingObject
				{
					City = city,
					Shoppings = results.Where(x => x.City == city).ToList()
				};

				cityResuslts.Add(shopggingCity);
			}

			return cityResuslts;
		}
		/// <summary>
		/// Get Stores on a ShoppingCenter
		/// </summary>
		/// <param name="shoppingId">ShopCentre ID</param>
		async public Task<List<StoreObject>> GetRestaurants(long shoppingId)
		{
			// The synchronous GetStoresShopping result is returned directly; nothing is awaited.
			return GetStoresShopping(shoppingId);
		}
	}
}
