// Stand-in for the maker's loyalty API (RestaurantApp.Loyalty), account and card part: security codes by SMS,
// registration, log in, card data, passwords, phone (card number) change, CMS pages, purchases registered by
// invoice code. Paths are under /loyalty/; the card is named by the AccessToken header.
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json.Linq;
using static PririFen.Backend.Api;

namespace PririFen.Backend
{
	public static class LoyaltyApi
	{
		public static readonly string[] ConsentNames =
		{
			"ACEITA_EMAIL_PRIVACIDADE", "ACEITA_POLITICA_PRIVACIDADE", "ACEITA_POSTAL_PRIVACIDADE", "ACEITA_SMS_PRIVACIDADE", "ACEITA_TELEFONE_PRIVACIDADE",
			"ACEITA_EMAIL_MARKETING", "ACEITA_POLITICA_MARKETING", "ACEITA_POSTAL_MARKETING", "ACEITA_SMS_MARKETING", "ACEITA_TELEFONE_MARKETING"
		};

		/// <summary>RestaurantApp.LoyaltyClientInfo</summary>
		public static JObject CardInfo(State state, Client client)
		{
			var info = JObject.FromObject(new
			{
				COD_CARTAO = client.Card,
				EMAIL = client.Email,
				NOME = client.Name,
				DATA_NASCIMENTO = client.BirthDate,
				NUMCONTR = client.TaxNumber,
				SEXO = client.Sex,
				TELEFONE = client.Phone,
				AccessToken = state.Token("L", client),
				COD_POSTAL = client.PostalCode,
				LOCALIDADE = client.City,
				RUA = client.Street,
				Facebook = client.Facebook,
				Instagram = client.Instagram,
				Twitter = client.Twitter,
				RECUPERADO_DATA = client.Recovered
			});
			foreach (var name in ConsentNames)
				info[name] = client.Consents.TryGetValue(name, out var value) && value;
			return info;
		}

		private static object Registered(State state, Client client) => new[] { new { Key = "LKA_CLIENTES", Value = CardInfo(state, client) } };

		public static bool ValidTaxNumber(string nif)
		{
			if (nif == null || !Regex.IsMatch(nif, "^[1235689][0-9]{8}$"))
				return false;
			var check = 11 - Enumerable.Range(0, 8).Sum(i => (nif[i] - '0') * (9 - i)) % 11;
			return (check >= 10 ? 0 : check) == nif[8] - '0';
		}

		/// <summary>Copies a RestaurantApp.LoyaltyClient's editable fields to the card, checking them.</summary>
		private static void Update(Client client, JObject body)
		{
			string Value(string name) => ClientApi.Text(body, name);
			var email = Value("Email");
			if (!string.IsNullOrWhiteSpace(email) && !Regex.IsMatch(email.Trim(), @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
				throw new ApiException(400, 62, "E-mail inválido");
			var nif = Value("Contribuinte");
			if (!string.IsNullOrWhiteSpace(nif) && !ValidTaxNumber(nif.Trim()))
				throw new ApiException(400, 64, "Número de contribuinte inválido");
			var postalCode = Value("CP");
			if (!string.IsNullOrWhiteSpace(postalCode) && !Regex.IsMatch(postalCode.Trim(), "^[0-9]{4}-[0-9]{3}$"))
				throw new ApiException(400, 65, "Código postal inválido");
			client.Name = Value("Nome") ?? client.Name;
			client.Email = email?.Trim() ?? client.Email;
			client.TaxNumber = nif?.Trim() ?? client.TaxNumber;
			client.PostalCode = postalCode?.Trim() ?? client.PostalCode;
			client.City = Value("Localidade") ?? client.City;
			client.Street = Value("Rua") ?? client.Street;
			client.Sex = Value("Sexo") ?? client.Sex;
			client.Facebook = Value("Facebook") ?? client.Facebook;
			client.Instagram = Value("Instagram") ?? client.Instagram;
			client.Twitter = Value("Twitter") ?? client.Twitter;
			if (body["Dn"] is JValue { Type: JTokenType.Date } birth && birth.Value<DateTime>().Year > 1900)
				client.BirthDate = birth.Value<DateTime>().Date;
			foreach (var name in ConsentNames)
				if (body[name] is JValue { Type: JTokenType.Boolean } consent)
					client.Consents[name] = (bool)consent;
		}

		private static object Register(State state, JObject body)
		{
			var phone = State.Digits(ClientApi.Text(body, "Telemovel"));
			if (!Regex.IsMatch(phone, "^9[1236][0-9]{7}$"))
				throw new ApiException(400, 63, "Número de telemóvel inválido");
			if (state.ByPhone(phone) != null)
				throw new ApiException(409, 230, "O número já está registado");
			if (!state.UseSmsCode(phone))
				throw new ApiException(403, 66, "O número não foi confirmado por SMS");
			var client = ClientApi.NewClient(state, phone, null, null, ClientApi.Text(body, "Password"));
			Update(client, body);
			return Registered(state, client);
		}

		/// <summary>Registers a purchase by its invoice's code (or the invoice's QR code, whose field G is the code).</summary>
		private static object RegisterInvoice(State state, Client client, string id)
		{
			var code = Regex.Match(id ?? "", @"(?:^|\*)G:([^*]+)").Groups[1].Value;
			var invoice = state.Invoices.FirstOrDefault(i => string.Equals(i.Code, string.IsNullOrEmpty(code) ? id?.Trim() : code, StringComparison.OrdinalIgnoreCase));
			if (invoice == null)
				return new { StatusCode = 1, StatusMessage = "Fatura desconhecida" };
			if (invoice.ClaimedBy != null)
				return new { StatusCode = 2, StatusMessage = "Fatura já registada" };
			invoice.ClaimedBy = client.Id;
			OrderApi.AddTransaction(state, client, invoice.StoreCode, invoice.Date, invoice.Value, 0, 0, invoice.Lines, false);
			return new { StatusCode = 0, StatusMessage = "OK" };
		}

		public static void Map(RouteGroupBuilder api, State state)
		{
			api.MapGet("/AccountWithPhone/SecurityValidationCode", (HttpContext context) =>
			{
				var phone = Query(context, "telemovel");
				if (State.Digits(phone).Length != 9)
					throw new ApiException(400, 63, "Número de telemóvel inválido");
				if (state.ByPhone(phone) != null && Query(context, "authtype") != "2")
					return Json("0");
				return Json(state.SendSmsCode(phone, int.TryParse(Query(context, "pinSize"), out var size) ? size : 4, Query(context, "hash")));
			});
			api.Post("/AccountWithPhone/Register", async (HttpContext context) => Json(Register(state, await Body(context) as JObject ?? new JObject())));
			api.Post("/Account/Register", async (HttpContext context) => Json(Register(state, await Body(context) as JObject ?? new JObject())));
			api.MapGet("/Card/GetCardAndToken", (HttpContext context) =>
			{
				var client = state.ByCard(Query(context, "codCard")) ?? throw new ApiException(404, 404, "Cartão não encontrado");
				if (!state.UseSmsCode(client.Phone))
					throw new ApiException(403, 66, "O número não foi confirmado por SMS");
				return Json(new { CodCard = client.Card, AccessToken = state.Token("L", client) });
			});
			api.MapGet("/Card/Login", (HttpContext context) =>
			{
				var client = state.ByCard(Query(context, "card")) ?? throw new ApiException(404, 404, "Cartão não encontrado");
				if (client.Password == null || client.Password != Query(context, "password"))
					throw new ApiException(401, 401, "Palavra-passe errada");
				return Json(new { CodCard = client.Card, AccessToken = state.Token("L", client) });
			});
			api.MapGet("/Card/GetCardForPhone", (HttpContext context) => Json((state.ByPhone(Query(context, "Phone")) ?? throw new ApiException(404, 404, "Cartão não encontrado")).Card));
			api.MapGet("/Card/CardAvailable", (HttpContext context) =>
			{
				if (state.ByCard(Query(context, "card")) != null)
					throw new ApiException(409, 230, "O número já está registado");
				return Results.Ok();
			});
			api.MapPost("/Card/ChangeCardNumber", (HttpContext context) =>
			{
				var client = Card(state, context);
				var phone = State.Digits(Query(context, "newCardNumber"));
				if (!Regex.IsMatch(phone, "^9[1236][0-9]{7}$"))
					throw new ApiException(400, 63, "Número de telemóvel inválido");
				if (state.ByCard(phone) != null)
					throw new ApiException(409, 230, "O número já está registado");
				if (!state.UseSmsCode(phone))
					throw new ApiException(403, 66, "O número não foi confirmado por SMS");
				client.Phone = phone;
				client.Card = State.CardNumber(phone);
				return Json(client.Card);
			});
			api.MapGet("/Account/GetCardInfo", (HttpContext context) => Json(CardInfo(state, Card(state, context))));
			api.Put("/Account/UserInfo", async (HttpContext context) =>
			{
				var client = Card(state, context);
				Update(client, await Body(context) as JObject ?? new JObject());
				return Json(Registered(state, client));
			});
			api.MapPost("/Account/SetPassword", (HttpContext context) =>
			{
				var client = Card(state, context);
				if (string.IsNullOrWhiteSpace(Query(context, "password")))
					throw new ApiException(400, 81, "Palavra-passe em falta");
				client.Password = Query(context, "password");
				return Results.Ok();
			});
			api.Put("/Account/ChangePassword", async (HttpContext context) =>
			{
				var client = Card(state, context);
				var body = await Body(context) as JObject ?? new JObject();
				if (client.Password != (string)body["currentPassword"])
					throw new ApiException(400, 1, "A palavra-passe atual está errada");
				if (string.IsNullOrWhiteSpace((string)body["newPassword"]))
					throw new ApiException(400, 81, "Palavra-passe em falta");
				client.Password = (string)body["newPassword"];
				return Json("OK");
			});
			api.Post("/Account/SendLinkEmailAccountToken", async (HttpContext context) =>
			{
				var client = Card(state, context);
				var email = ((string)(await Body(context))["email"])?.Trim();
				var account = state.LegacyAccounts.FirstOrDefault(a => string.Equals((string)a["Email"], email, StringComparison.OrdinalIgnoreCase) && a["RecoveredBy"] == null) ?? throw new ApiException(404, 404, "Não há conta antiga com esse e-mail");
				var code = Guid.NewGuid().ToString("N");
				state.RecoveryLinks[code] = (client.Id, (string)account["Email"]);
				state.Email(email, "Recuperar a sua conta PririFen", $"Abra {state.Url}/recover?code={code} para juntar a conta antiga ao cartão {client.Card}.");
				return Results.Ok();
			});
			api.MapGet("/Card/GetCardPayInformation", (HttpContext context) =>
			{
				var client = Card(state, context);
				return Json(new { mbway = client.MBWay, qrcoderansom = client.QrCodeRansom });
			});
			api.Post("/Card/SetCardPayInformation", async (HttpContext context) =>
			{
				var client = Card(state, context);
				var body = await BodyObject(context);
				client.MBWay = (bool?)body["mbway"];
				client.QrCodeRansom = (bool?)body["qrcoderansom"];
				return Results.Ok();
			});
			api.MapGet("/Cms", () => Json(new { Items = state.Cms }));
			api.MapPost("/Transactions", (HttpContext context) => Json(RegisterInvoice(state, Card(state, context), Query(context, "id"))));
		}

		/// <summary>The recovery link of the e-mail: the former account's points join the card, which records the date.</summary>
		public static void MapRecovery(WebApplication app, State state)
		{
			app.MapGet("/recover", (HttpContext context) =>
			{
				if (!state.RecoveryLinks.Remove(Query(context, "code") ?? "", out var link))
					return Results.Content("<!DOCTYPE html><html lang=\"pt\"><body><h1>Ligação inválida</h1><p>Esta ligação já foi usada ou não existe.</p></body></html>", "text/html; charset=utf-8");
				var client = state.Clients.First(c => c.Id == link.ClientId);
				var account = state.LegacyAccounts.First(a => (string)a["Email"] == link.Email);
				account["RecoveredBy"] = client.Id;
				client.Recovered = DateTime.Now;
				var transaction = OrderApi.AddTransaction(state, client, "APP", DateTime.Now, 0, 0, 0, null, false);
				transaction.Points = (int)account["Points"];
				transaction.Description = "Pontos da conta antiga";
				ChallengeApi.Evaluate(state);
				return Results.Content($"<!DOCTYPE html><html lang=\"pt\"><body><h1>Conta recuperada</h1><p>Os {account["Points"]} pontos da conta antiga estão agora no cartão {client.Card}.</p></body></html>", "text/html; charset=utf-8");
			});
		}
	}
}
