// Stand-in for the maker's restaurant API, catalogue part: brands, stores (hours, payment methods), favourite stores.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;
using static PririFen.Backend.Api;

namespace PririFen.Backend
{
	public static class StoreApi
	{
		public static string FamilyName(State state, long familyId) => (string)state.Families.FirstOrDefault(f => (long)f["ProductFamilyID"] == familyId)?["Name"];

		/// <summary>RestaurantApp.Model.StoreBusinessHour of a store (the seed gives DayOfWeek, TimeOpen, WorkingTime).</summary>
		public static IEnumerable<JObject> Hours(JObject store)
		{
			return (store["Hours"] as JArray ?? new JArray()).Select((h, i) => new JObject
			{
				["Id"] = (long)store["StoreID"] * 10 + i,
				["StoreID"] = store["StoreID"],
				["DayOfWeek"] = h["DayOfWeek"],
				["TimeOpen"] = h["TimeOpen"],
				["WorkingTime"] = h["WorkingTime"]
			});
		}

		/// <summary>Whether the store takes orders at the time, by its business hours.</summary>
		public static bool IsOpen(JObject store, DateTime date)
		{
			return Hours(store).Any(h =>
			{
				var open = TimeSpan.Parse((string)h["TimeOpen"]);
				var close = open.Add(TimeSpan.FromMinutes((int)h["WorkingTime"]));
				var day = (int)h["DayOfWeek"];
				return (date.TimeOfDay >= open && date.TimeOfDay <= close && (int)date.DayOfWeek == day) || (date.TimeOfDay.Add(TimeSpan.FromDays(1)) <= close && (int)date.DayOfWeek == (day + 1) % 7);
			});
		}

		/// <summary>RestaurantApp.Model.CharacteristicOption rows of a store (e.g. 6/46: service at the table).</summary>
		public static IEnumerable<JObject> Characteristics(JObject store) => (store["Characteristics"] as JArray ?? new JArray()).Select(c => new JObject((JObject)c) { ["StoreId"] = store["StoreID"] });

		/// <summary>RestaurantApp.Model.StoreResult (StoreOB rows, their characteristics and business hours).</summary>
		public static object StoreResult(State state, IEnumerable<JObject> stores) => new
		{
			Stores = stores,
			Characteristic = stores.SelectMany(Characteristics),
			DeliveryCosts = new object[0],
			BusinessHour = stores.SelectMany(Hours),
			CharacteristicStoreFreeText = new object[0]
		};

		/// <summary>RestaurantApp.Model.StoreObject: the store with its entity, address, hours, contacts and payment methods.</summary>
		public static object Store(JObject s) => new
		{
			store = s,
			entity = new { EntityID = s["EntityID"], EntityTypeID = 1, Name = s["Name"], Image = s["Image"], Url = s["Url"] },
			translation = new { EntityId = s["EntityID"], LanguageId = 1, Description = s["Description"], BusinessHour = (string)null },
			address = new { AddressID = s["AddressID"], EntityID = s["EntityID"], Street = s["Street"], City = s["City"], ZipCode = s["ZipCode"], ZipCodeCity = s["ZipCodeCity"], Latitude = s["Latitude"], Longitude = s["Longitude"], CountryID = 1, CountryIso = "PT" },
			StoreBusinessHour = Hours(s),
			Phones = new[] { new { PhoneID = s["EntityID"], EntityID = s["EntityID"], PhoneNumber = s["Phone"], PhoneTypeID = 1 } },
			Emails = new[] { new { EmailID = s["EntityID"], EntityID = s["EntityID"], EmailAddress = s["Email"] } },
			PaymentMethods = (s["PaymentMethods"] as JArray ?? new JArray()).Select((m, i) => new { ID = (long)s["StoreID"] * 10 + i, StoreId = s["StoreID"], MethodTypeId = m["MethodTypeId"], MinimumValueForPurchases = m["MinimumValueForPurchases"], Sandbox = false }),
			ClientStoreImages = new object[0],
			SectionContentImages = new object[0],
			HappyHourConfig = new object[0],
			HappyHourProduct = new object[0],
			StoreCharacteristics = Characteristics(s),
			DeliveryCosts = new object[0]
		};

		/// <summary>The store's products as RestaurantApp.Model.SectionProductOb rows.</summary>
		public static List<JObject> Products(State state, long storeId)
		{
			return state.Products.Where(p => p["Stores"].Values<long>().Contains(storeId)).Select(p =>
			{
				var row = (JObject)p.DeepClone();
				var ratings = state.Ratings.Where(r => r.TypeId == 2 && r.ResourceId == (long)p["ProductID"]).ToList();
				row["StoreID"] = storeId;
				row["CompanyID"] = 1;
				row["PriceStore"] = p["Price"];
				row["ProductExternalID"] = p["ProductID"];
				row["ProductExternalName"] = p["Name"];
				row["LanguageID"] = 1;
				row["Available"] = true;
				row["TotalVotes"] = ratings.Count;
				row["AverageRating"] = ratings.Count == 0 ? null : (decimal?)ratings.Average(r => r.Stars);
				return row;
			}).ToList();
		}

		public static JObject Product(State state, long storeId, long productId) => Products(state, storeId).FirstOrDefault(p => (long)p["ProductID"] == productId);

		/// <summary>Stock of the store's products that have a limited stock (RestaurantApp.Model.SectionProductDailyStock).</summary>
		public static IEnumerable<StockEntry> Stock(State state, long storeId) => state.Stock.Where(s => s.StoreID == storeId);

		private static object ProductResult(State state, long storeId)
		{
			var products = Products(state, storeId);
			var ids = products.Select(p => (long)p["ProductID"]).ToList();
			var families = state.Families.Where(f => (bool)f["Published"] && products.Any(p => (long)p["ProductFamilyID"] == (long)f["ProductFamilyID"])).ToList();
			var menus = state.Menus["SectionProductMenu"].Where(m => ids.Contains((long)m["ProductID"])).ToList();
			var menuIds = menus.Select(m => (long)m["ProductMenuID"]).ToList();
			var empty = new object[0];
			return new
			{
				Products = products,
				Images = products.Where(p => (long)p["ProductFamilyID"] != 9).Select(p => new { ProductImageID = p["ProductID"], ProductID = p["ProductID"], ProductImagePath = $"{state.Url}/images/product-{p["ProductID"]}.png", Position = 1 }),
				ProductMenu = menus,
				ProductMenuProduct = state.Menus["SectionProductMenuProduct"].Where(m => menuIds.Contains((long)m["ProductMenuID"])),
				ProductMenuLevel = state.Menus["SectionProductMenuLevel"].Where(m => menuIds.Contains((long)m["ProductMenuID"])),
				ProductFamily = families,
				ProductALLFamily = families,
				ProductSuggestion = state.Suggestions.Where(s => ids.Contains((long)s["ProductID"]) && ids.Contains((long)s["ProductSuggestionID"])),
				ProductIngredient = state.Ingredients.Where(i => ids.Contains((long)i["ProductID"])),
				ProductNutritionalValues = empty,
				ProductDeliveryExclusion = empty,
				ProductDayExclusion = empty,
				ProductCharacteristic = empty,
				ProductUpgrade = empty,
				ProductAllergen = empty,
				ProductDailyForNextDays = empty,
				ProductSupplier = empty,
				ProductDailyTypeProducts = empty,
				SectionProductsTemplates = empty,
				SectionProductsTemplateProducts = empty,
				SectionProductsTemplateProductExclusions = empty,
				SectionProductGroups = empty,
				SectionProductGroupProducts = empty,
				SectionProductPackagings = empty,
				SectionProductProductFamily = empty,
				ProductDailyStoreAll = empty
			};
		}

		/// <summary>RestaurantApp.Model.Rating rows ({"Data": [...]}).</summary>
		private static object Ratings(State state, IEnumerable<Rating> ratings) => new
		{
			Data = ratings.Select(r => new
			{
				Id = r.Id,
				ClientId = r.ClientId,
				Stars = r.Stars,
				RatingResourceId = r.Id,
				ResourceId = r.ResourceId,
				Text = r.Text,
				Title = r.Title,
				Published = true,
				ClientName = state.Clients.FirstOrDefault(c => c.Id == r.ClientId)?.Name,
				CreationDate = r.Date.ToString("yyyy-MM-ddTHH:mm:ss")
			})
		};

		public static JObject StoreById(State state, long id) => state.Stores.FirstOrDefault(s => (long)s["StoreID"] == id) ?? throw new ApiException(404, 404, "Loja desconhecida");

		public static void Map(WebApplication app, State state)
		{
			app.MapGet("/api/query/GetBrands", () => Json(state.Brands));
			app.MapGet("/api/query/GetAllStores", () => Json(StoreResult(state, state.Stores)));
			foreach (var version in new[] { "", "V2" })
			{
				app.MapGet("/api/query/GetStore" + version, (HttpContext context) => Json(Store(StoreById(state, long.TryParse(Query(context, "storeID"), out var id) ? id : 0))));
				app.MapGet("/api/query/GetProducts" + version, (HttpContext context) => Json(ProductResult(state, (long)StoreById(state, long.TryParse(Query(context, "storeID"), out var id) ? id : 0)["StoreID"])));
			}
			app.MapGet("/api/query/GetMenus", () => Json(state.Menus));
			app.MapGet("/api/query/GetProductsDailyStock", (HttpContext context) => Json(Stock(state, long.TryParse(Query(context, "storeID"), out var id) ? id : 0).Select(s => new { s.ProductID, s.Stock })));
			app.MapGet("/api/query/productInProduction", (HttpContext context) => Json(Stock(state, long.TryParse(Query(context, "storeID"), out var id) ? id : 0).Select(s => new { code = s.ProductID, qnt = s.Stock, stockID = s.ProductID })));
			app.MapGet("/api/rating/getall", (HttpContext context) =>
			{
				var type = int.TryParse(Query(context, "typeId"), out var t) ? t : 0;
				var resource = long.TryParse(Query(context, "resourceId"), out var r) ? r : 0;
				var store = Query(context, "resourcesForStoreId");
				return Json(Ratings(state, state.Ratings.Where(x => x.TypeId == type && (x.ResourceId == resource || (store != null && Products(state, resource).Any(p => (long)p["ProductID"] == x.ResourceId))))));
			});
			app.MapGet("/api/rating/GetAllForClient", (HttpContext context) =>
			{
				var client = User(state, context);
				return Json(Ratings(state, state.Ratings.Where(r => r.ClientId == client.Id)));
			});
			app.MapGet("/api/rating/overall", (HttpContext context) =>
			{
				var type = int.TryParse(Query(context, "typeId"), out var t) ? t : 0;
				var resource = long.TryParse(Query(context, "resourceId"), out var r) ? r : 0;
				var ratings = state.Ratings.Where(x => x.TypeId == type && x.ResourceId == resource).ToList();
				return Json(new
				{
					ResourceId = resource,
					TypeId = type,
					Stars = ratings.Count == 0 ? 0 : ratings.Average(x => x.Stars),
					TotalVotes = ratings.Count,
					Categories = new object[0],
					StarsGroup = ratings.GroupBy(x => x.Stars).Select(g => new { Stars = g.Key, Count = g.Count() }),
					UpdateDate = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss")
				});
			});
			app.Post("/api/rating/rate", async (HttpContext context) =>
			{
				var client = User(state, context);
				var body = await Body(context) as JObject ?? new JObject();
				var type = (int?)body["TypeId"] ?? 0;
				var resource = (long?)body["ResourceId"] ?? 0;
				if (type == 2 && !state.Products.Any(p => (long)p["ProductID"] == resource))
					throw new ApiException(404, 404, "Produto desconhecido");
				state.Ratings.RemoveAll(r => r.ClientId == client.Id && r.TypeId == type && r.ResourceId == resource);
				state.Ratings.Add(new Rating { Id = state.NextId(), ClientId = client.Id, TypeId = type, ResourceId = resource, Stars = Math.Clamp((int?)body["Stars"] ?? 1, 1, 5), Title = (string)body["Title"], Text = (string)body["Text"], Date = DateTime.Now });
				return Json(true);
			});
			app.MapPost("/api/rating/unrate", (HttpContext context) =>
			{
				var client = User(state, context);
				var removed = state.Ratings.RemoveAll(r => r.ClientId == client.Id && r.TypeId.ToString() == Query(context, "ratingTypeID") && r.ResourceId.ToString() == Query(context, "resourceID"));
				return removed > 0 ? Json(true) : throw new ApiException(404, 404, "Avaliação desconhecida");
			});
			app.MapGet("/api/query/GetStoreByHL", (HttpContext context) => Json(Store(state.Store(Query(context, "hardlock")) ?? throw new ApiException(404, 404, "Loja desconhecida"))));
			app.MapGet("/api/client/GetFavoriteStores", (HttpContext context) =>
			{
				var client = User(state, context);
				return Json(StoreResult(state, state.Stores.Where(s => client.FavoriteStores.Contains((long)s["StoreID"])).ToList()));
			});
		}
	}
}
