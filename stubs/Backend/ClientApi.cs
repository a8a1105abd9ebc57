// Stand-in for the maker's restaurant API, client part: log in, register, token, profile, devices, languages and
// configuration values (api/client/..., api/device/..., api/query/GetInit...).
using System;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json.Linq;
using static PririFen.Backend.Api;

namespace PririFen.Backend
{
	public static class ClientApi
	{
		/// <summary>RestaurantApp.Model.UserLogin</summary>
		public static object UserLogin(State state, Client client) => new
		{
			user_id = client.Id,
			client_id = client.Id,
			username = client.Phone,
			name = client.Name,
			image = (string)null,
			external_card_id = client.Card,
			entityID = 1,
			exp = DateTimeOffset.UtcNow.AddDays(30).ToUnixTimeSeconds(),
			shoppingIds = new long[0],
			access_token = state.Token("M", client),
			preferedLanguageID = client.LanguageId,
			TermsAndConditionsVersion = client.TermsVersion
		};

		/// <summary>RestaurantApp.Model.UserProfile</summary>
		public static object Profile(Client client) => new
		{
			ClientID = client.Id,
			UserID = client.Id,
			Name = client.Name,
			Email = client.Email,
			PhoneNumber = client.Phone,
			Sex = client.Sex,
			BirthDate = client.BirthDate,
			TaxNumber = client.TaxNumber,
			Street = client.Street,
			City = client.City,
			ZipCode = client.PostalCode,
			Image = (string)null,
			ExternalCardID = client.Card,
			PreferedLanguageID = client.LanguageId,
			TermsAndConditionsVersion = client.TermsVersion
		};

		/// <summary>RestaurantApp.Model.InboxMessage</summary>
		public static object Message(Client client, Message m) => new
		{
			MessageID = m.Id,
			ClientID = client.Id,
			ApplicationID = 1,
			MessageSubject = m.Title,
			MessageText = m.Text,
			ClientHasRead = m.Read,
			LinkPath = (string)null,
			LinkPathId = m.LinkId,
			LinkPathIcon = m.Icon,
			CreationDate = m.Date,
			Archived = m.Archived
		};

		/// <summary>Applies a change to each message named in a body [{"MessageId": n}].</summary>
		private static async System.Threading.Tasks.Task<IResult> ChangeMessages(State state, HttpContext context, Action<Message> change)
		{
			var client = User(state, context);
			var ids = (await Body(context) as JArray ?? throw new ApiException(400, 400, "Pedido inválido")).Select(m => (long?)m["MessageId"]).ToList();
			foreach (var id in ids)
				change(client.Messages.FirstOrDefault(m => m.Id == id) ?? throw new ApiException(404, 404, "Mensagem desconhecida"));
			return Results.Ok();
		}

		public static string Text(JObject body, string name) => (string)body.GetValue(name, StringComparison.OrdinalIgnoreCase);

		public static Client NewClient(State state, string phone, string name, string email, string password)
		{
			var client = new Client
			{
				Id = state.NextId(),
				Created = DateTime.Now,
				Phone = State.Digits(phone),
				Card = State.CardNumber(phone),
				Name = name ?? "",
				Email = email,
				Password = password,
				TermsVersion = state.TermsVersion
			};
			client.Messages.Add(new Message { Id = state.NextId(), Date = DateTime.Now, Icon = "MENU", Title = "Bem-vindo ao PririFen", Text = "O seu cartão já acumula pontos em todas as lojas." });
			state.Clients.Add(client);
			return client;
		}

		public static void Map(WebApplication app, State state)
		{
			app.MapGet("/api/client/loginFromLoyalty", (HttpContext context) =>
			{
				var client = state.FromToken("L", Query(context, "token") ?? "") ?? throw new ApiException(401, 401, "Cartão não autenticado");
				return Json(UserLogin(state, client));
			});
			app.MapGet("/api/client/token", (HttpContext context) => Json(UserLogin(state, User(state, context))));
			app.Post("/api/client/RegisterClient", async (HttpContext context) =>
			{
				JObject body;
				if (context.Request.HasFormContentType)
					body = new JObject((await context.Request.ReadFormAsync()).Select(f => new JProperty(f.Key, f.Value.ToString())));
				else
					body = await Body(context) as JObject ?? new JObject();
				var client = state.FromToken("L", Text(body, "LoyaltyCardToken") ?? "");
				if (client == null)
				{
					var phone = Text(body, "PhoneNumber") ?? Text(body, "LoyaltyCard") ?? Text(body, "username");
					if (string.IsNullOrWhiteSpace(Text(body, "password")) || State.Digits(phone).Length != 9)
						throw new ApiException(400, 81, "Faltam credenciais");
					if (state.ByPhone(phone) != null)
						throw new ApiException(409, 230, "O utilizador já existe");
					client = NewClient(state, phone, Text(body, "name"), Text(body, "email"), Text(body, "password"));
				}
				if (body.GetValue("TermsAndConditionsVersion", StringComparison.OrdinalIgnoreCase) is JValue { Type: JTokenType.Integer } terms)
					client.TermsVersion = (short)terms;
				return Json(UserLogin(state, client));
			});
			app.MapGet("/api/client", (HttpContext context) => Json(Profile(User(state, context))));
			app.Put("/api/client/update", async (HttpContext context) =>
			{
				var client = User(state, context);
				var body = await Body(context) as JObject ?? new JObject();
				client.Name = Text(body, "Name") ?? client.Name;
				client.Email = Text(body, "Email") ?? client.Email;
				client.Street = Text(body, "Street") ?? client.Street;
				client.City = Text(body, "City") ?? client.City;
				client.PostalCode = Text(body, "ZipCode") ?? client.PostalCode;
				if (body.GetValue("TermsAndConditionsVersion", StringComparison.OrdinalIgnoreCase) is JValue { Type: JTokenType.Integer } terms)
					client.TermsVersion = (short)terms;
				if (body.GetValue("PreferedLanguageID", StringComparison.OrdinalIgnoreCase) is JValue { Type: JTokenType.Integer } language)
					client.LanguageId = (int)language;
				return Json(Profile(client));
			});
			app.Post("/api/device/register", async (HttpContext context) =>
			{
				var form = await context.Request.ReadFormAsync();
				var uid = form["deviceUID"].ToString();
				if (string.IsNullOrWhiteSpace(uid) || string.IsNullOrWhiteSpace(form["FCMToken"]))
					throw new ApiException(400, 400, "Dispositivo inválido");
				var device = state.Devices.FirstOrDefault(d => d.Uid == uid);
				if (device == null)
					state.Devices.Add(device = new Device { Uid = uid });
				device.Token = form["FCMToken"];
				var authorization = context.Request.Headers.Authorization.ToString();
				device.ClientId = authorization.StartsWith("Bearer ") ? state.FromToken("M", authorization.Substring(7))?.Id : null;
				Console.WriteLine($"[push] dispositivo {uid} registado (cliente {device.ClientId?.ToString() ?? "nenhum"})");
				return Results.Ok();
			});
			app.MapGet("/api/client/messages/inbox", (HttpContext context) =>
			{
				var client = User(state, context);
				return Json(new { Data = client.Messages.Where(m => !m.Archived).OrderByDescending(m => m.Date).Select(m => Message(client, m)) });
			});
			app.Put("/api/client/messages/MarkAsRead", context => ChangeMessages(state, context, m => m.Read = true));
			app.Put("/api/client/messages/archive", context => ChangeMessages(state, context, m => m.Archived = m.Read = true));
			app.MapGet("/api/query/GetLanguages", () => Json(state.Languages));
			app.MapGet("/api/query/GetInit", () => Json(new
			{
				NewStores = new { Stores = new object[0], Characteristic = new object[0] },
				Shoppings = new object[0],
				StoresWithShadow = new { Stores = new object[0], Characteristic = new object[0] },
				SuggestedProducts = new { Products = new object[0], Stores = new object[0], Images = new object[0] },
				Languages = state.Languages
			}));
			app.MapGet("/api/query/GetConfigurationValues", () => Json(state.ConfigurationValues));
		}
	}
}
