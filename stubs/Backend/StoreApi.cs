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

		/// <summary>RestaurantApp.Model.StoreResult (StoreOB rows and their business hours).</summary>
		public static object StoreResult(State state, IEnumerable<JObject> stores) => new
		{
			Stores = stores,
			Characteristic = new object[0],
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
			StoreCharacteristics = new object[0],
			DeliveryCosts = new object[0]
		};

		public static JObject StoreById(State state, long id) => state.Stores.FirstOrDefault(s => (long)s["StoreID"] == id) ?? throw new ApiException(404, 404, "Loja desconhecida");

		public static void Map(WebApplication app, State state)
		{
			app.MapGet("/api/query/GetBrands", () => Json(state.Brands));
			app.MapGet("/api/query/GetAllStores", () => Json(StoreResult(state, state.Stores)));
			app.MapGet("/api/query/GetStore", (HttpContext context) => Json(Store(StoreById(state, long.TryParse(Query(context, "storeID"), out var id) ? id : 0))));
			app.MapGet("/api/query/GetStoreByHL", (HttpContext context) => Json(Store(state.Store(Query(context, "hardlock")) ?? throw new ApiException(404, 404, "Loja desconhecida"))));
			app.MapGet("/api/client/GetFavoriteStores", (HttpContext context) =>
			{
				var client = User(state, context);
				return Json(StoreResult(state, state.Stores.Where(s => client.FavoriteStores.Contains((long)s["StoreID"])).ToList()));
			});
			app.MapPost("/api/client/favoritestores/add", (HttpContext context) =>
			{
				var client = User(state, context);
				var store = StoreById(state, long.TryParse(Query(context, "storeId"), out var id) ? id : 0);
				if (!client.FavoriteStores.Contains(id))
					client.FavoriteStores.Add(id);
				return Json(true);
			});
			app.MapDelete("/api/client/favoritestores/delete", (HttpContext context) =>
			{
				User(state, context).FavoriteStores.Remove(long.TryParse(Query(context, "storeId"), out var id) ? id : 0);
				return Json(true);
			});
		}
	}
}
