// Stand-in for the data kept by the maker's restaurant API and loyalty API servers: the in-memory state of
// stubs/Backend, seeded from seed.json at every start, with the hooks that tests use (approve the next payment,
// read the last SMS code).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PririFen.Backend
{
	public class Client
	{
		public long Id { get; set; }
		public DateTime Created { get; set; }
		public string Card { get; set; }
		public string Phone { get; set; }
		public string Password { get; set; }
		public string Name { get; set; }
		public string Email { get; set; }
		public DateTime? BirthDate { get; set; }
		public string Sex { get; set; }
		public string TaxNumber { get; set; }
		public string Street { get; set; }
		public string PostalCode { get; set; }
		public string City { get; set; }
		public string Facebook { get; set; }
		public string Instagram { get; set; }
		public string Twitter { get; set; }
		public Dictionary<string, bool> Consents { get; set; } = new Dictionary<string, bool>();
		public short TermsVersion { get; set; }
		public int LanguageId { get; set; } = 1;
		public bool? MBWay { get; set; }
		public bool? QrCodeRansom { get; set; }
		/// <summary>In the friendly-offer campaign (the invite challenge is served to the client).</summary>
		public bool FriendlyOffer { get; set; } = true;
		public DateTime? Recovered { get; set; }
		public List<CardTransaction> Transactions { get; set; } = new List<CardTransaction>();
		public List<Voucher> Vouchers { get; set; } = new List<Voucher>();
		public List<Message> Messages { get; set; } = new List<Message>();
		public List<Invite> Invites { get; set; } = new List<Invite>();
		public List<JObject> SurveyAnswers { get; set; } = new List<JObject>();
		public List<long> FavoriteStores { get; set; } = new List<long>();
		public List<Completion> Completions { get; set; } = new List<Completion>();

		[JsonIgnore]
		public int Points => Transactions.Sum(t => t.Points - t.PointsRedeemed);
	}

	public class CardTransaction
	{
		public long Id { get; set; }
		public string StoreCode { get; set; }
		public DateTime Date { get; set; }
		public decimal Value { get; set; }
		public decimal Paid { get; set; }
		public decimal Discount { get; set; }
		public int Points { get; set; }
		public int PointsRedeemed { get; set; }
		public int PrizesRedeemed { get; set; }
		public int VouchersRedeemed { get; set; }
		public int? Rating { get; set; }
		public bool Reviewed { get; set; }
		public bool Delivery { get; set; }
		public string Description { get; set; }
		public double? DaysAgo { get => null; set => Date = State.Ago(value); }
		public List<Line> Lines { get; set; } = new List<Line>();
	}

	public class Line
	{
		public int Number { get; set; }
		public int? Parent { get; set; }
		public long ProductId { get; set; }
		public long FamilyId { get; set; }
		public string Name { get; set; }
		public decimal Quantity { get; set; }
		public decimal Price { get; set; }
		public int Level { get; set; }
		public bool MenuDetail { get; set; }
		public int PointsRedeemed { get; set; }
	}

	public class Voucher
	{
		public long Id { get; set; }
		public string Code { get; set; }
		public string Name { get; set; }
		public string Text { get; set; }
		public string Description { get; set; }
		public double Value { get; set; }
		public int Type { get; set; }
		public DateTime Date { get; set; }
		public DateTime ValidUntil { get; set; }
		public int State { get; set; } = 1;
		public long? FamilyId { get; set; }
		public double? DaysAgo { get => null; set => Date = PririFen.Backend.State.Ago(value); }
		public double? ValidDays { get => null; set => ValidUntil = DateTime.Now.Date.AddDays(value ?? 0); }
	}

	public class VoucherCode
	{
		public string Code { get; set; }
		public string Name { get; set; }
		public string Text { get; set; }
		public string Description { get; set; }
		public double Value { get; set; }
		public int Type { get; set; }
		public int ValidDays { get; set; }
		public long? FamilyId { get; set; }
		public long? UsedBy { get; set; }
	}

	public class Message
	{
		public long Id { get; set; }
		public string Title { get; set; }
		public string Text { get; set; }
		public DateTime Date { get; set; }
		public string Icon { get; set; }
		public string LinkId { get; set; }
		public bool Read { get; set; }
		public bool Archived { get; set; }
		public double? DaysAgo { get => null; set => Date = State.Ago(value); }
	}

	public class Invite
	{
		public long ChallengeId { get; set; }
		public string Name { get; set; }
		public string Phone { get; set; }
	}

	public class Invoice
	{
		public string Code { get; set; }
		public string StoreCode { get; set; }
		public DateTime Date { get; set; }
		public decimal Value { get; set; }
		public long? ClaimedBy { get; set; }
		public double? DaysAgo { get => null; set => Date = State.Ago(value); }
		public List<Line> Lines { get; set; } = new List<Line>();
	}

	public class StockEntry
	{
		public long StoreID { get; set; }
		public long ProductID { get; set; }
		public decimal Stock { get; set; }
	}

	public class Rating
	{
		public long Id { get; set; }
		public long ClientId { get; set; }
		public int TypeId { get; set; }
		public long ResourceId { get; set; }
		public int Stars { get; set; }
		public string Title { get; set; }
		public string Text { get; set; }
		public DateTime Date { get; set; }
	}

	/// <summary>An order of the main API (a "transaction" there); when paid it becomes a purchase on the card.</summary>
	public class Order
	{
		public long Id { get; set; }
		public string ShortId { get; set; }
		public string LocalAppId { get; set; }
		public long ClientId { get; set; }
		public long StoreId { get; set; }
		public DateTime Date { get; set; }
		public int DeliveryType { get; set; }
		public List<Line> Lines { get; set; } = new List<Line>();
		public decimal Total { get; set; }
		public decimal Discount { get; set; }
		public List<long> Vouchers { get; set; } = new List<long>();
		public int PrizePoints { get; set; }
		public string TaxNumber { get; set; }
		public string Notes { get; set; }
		/// <summary>Transaction.StatusEnum: 1 to pay in the store, 2 paid, 3 cancelled, 4 waiting for payment.</summary>
		public int Status { get; set; }
		public int PaymentCode { get; set; }
		public List<Payment> Payments { get; set; } = new List<Payment>();
		public decimal ToPay => Math.Max(0, Total - Discount);
	}

	public class Payment
	{
		public long Id { get; set; }
		public int MethodTypeId { get; set; }
		public decimal Amount { get; set; }
		public string Phone { get; set; }
		public bool Paid { get; set; }
		public bool Cancelled { get; set; }
	}

	public class Device
	{
		public string Uid { get; set; }
		public string Token { get; set; }
		public long? ClientId { get; set; }
	}

	/// <summary>The seed file's contents, and the state that the requests change.</summary>
	public class State
	{
		public string About { get; set; }
		/// <summary>The server's own address (for the links it hands out).</summary>
		[JsonIgnore]
		public string Url { get; private set; }
		public string ApiKey { get; set; }
		public string ApiSecret { get; set; }
		public string LoyaltyAppToken { get; set; }
		public int LoyaltyUnit { get; set; }
		public string TokenKey { get; set; }
		public decimal PointsPerEuro { get; set; }
		public List<JObject> Languages { get; set; }
		public List<JObject> ConfigurationValues { get; set; }
		public List<JObject> Cms { get; set; }
		public List<JObject> Brands { get; set; }
		public List<JObject> Stores { get; set; }
		public List<JObject> Families { get; set; }
		public List<JObject> Surveys { get; set; }
		public List<VoucherCode> VoucherCodes { get; set; }
		public List<Challenge> Challenges { get; set; }
		public List<Invoice> Invoices { get; set; }
		public List<Client> Clients { get; set; }
		public List<JObject> Products { get; set; }
		public JObject Menus { get; set; }
		public List<JObject> Ingredients { get; set; }
		/// <summary>Products offered with another (RestaurantApp.Model.SectionProductSuggestion rows).</summary>
		public List<JObject> Suggestions { get; set; }
		public List<StockEntry> Stock { get; set; }
		public List<JObject> Prizes { get; set; }
		/// <summary>Accounts of the former loyalty system, joined to a card by a link sent to their e-mail.</summary>
		public List<JObject> LegacyAccounts { get; set; }
		[JsonIgnore]
		public Dictionary<string, (long ClientId, string Email)> RecoveryLinks { get; } = new Dictionary<string, (long, string)>();
		public List<Rating> Ratings { get; set; } = new List<Rating>();
		public List<Order> Orders { get; set; } = new List<Order>();
		public List<Device> Devices { get; set; } = new List<Device>();

		/// <summary>Security codes sent by SMS and not used yet, by phone number.</summary>
		[JsonIgnore]
		public Dictionary<string, string> SmsCodes { get; } = new Dictionary<string, string>();
		[JsonIgnore]
		public string LastSmsCode { get; private set; }
		[JsonIgnore]
		public string LastSms { get; private set; }
		[JsonIgnore]
		public string LastEmail { get; private set; }
		/// <summary>Every request runs alone; the test hooks take the same gate.</summary>
		[JsonIgnore]
		public SemaphoreSlim Gate { get; } = new SemaphoreSlim(1, 1);

		private long lastId = 1000;

		/// <summary>Fresh state from seed.json, whose addresses ({url}) are the server's own.</summary>
		public static State Load(string url)
		{
			using var stream = typeof(State).Assembly.GetManifestResourceStream("PririFen.Backend.seed.json");
			using var reader = new StreamReader(stream);
			var state = JsonConvert.DeserializeObject<State>(reader.ReadToEnd().Replace("{url}", url.TrimEnd('/')));
			state.Url = url.TrimEnd('/');
			state.lastId = state.Clients.SelectMany(c => c.Transactions.Select(t => t.Id).Concat(c.Vouchers.Select(v => v.Id)).Concat(c.Messages.Select(m => m.Id)).Append(c.Id)).DefaultIfEmpty(1000).Max();
			return state;
		}

		public long NextId() => ++lastId;

		/// <summary>Seed dates are given in days before now.</summary>
		public static DateTime Ago(double? days)
		{
			var date = DateTime.Now.AddDays(-(days ?? 0));
			return new DateTime(date.Ticks - date.Ticks % TimeSpan.TicksPerMinute);
		}

		public static string Digits(string phone)
		{
			var digits = new string((phone ?? "").Where(char.IsDigit).ToArray());
			return digits.Length > 9 ? digits.Substring(digits.Length - 9) : digits;
		}

		public Client ByPhone(string phone)
		{
			var digits = Digits(phone);
			return digits.Length == 0 ? null : Clients.FirstOrDefault(c => c.Phone == digits);
		}

		public Client ByCard(string card) => Clients.FirstOrDefault(c => c.Card == card) ?? ByPhone(card);

		/// <summary>Generates a security code for the phone and "sends" it: the SMS is written to the console.</summary>
		public string SendSmsCode(string phone, int size, string hash = null)
		{
			var code = string.Concat(Enumerable.Range(0, Math.Clamp(size, 4, 8)).Select(_ => RandomNumberGenerator.GetInt32(10)));
			SmsCodes[Digits(phone)] = code;
			LastSmsCode = code;
			Sms(phone, $"Código de segurança PririFen: {code}" + (string.IsNullOrEmpty(hash) ? "" : " " + hash));
			return code;
		}

		public void Sms(string phone, string text)
		{
			// Nothing reaches a phone: the text is only kept in LastSms and written to the
			// console.
			LastSms = text;
			Console.WriteLine($"[SMS para +351 {Digits(phone)}] {text}");
		}

		public void Email(string address, string subject, string text)
		{
			// No mail is sent: the text is only kept in LastEmail and written to the console.
			LastEmail = text;
			Console.WriteLine($"[E-mail para {address}] {subject}: {text}");
		}

		/// <summary>Takes the pending code of the phone: true when one was sent (and, if given, it is the same).</summary>
		public bool UseSmsCode(string phone, string code = null)
		{
			var digits = Digits(phone);
			if (!SmsCodes.TryGetValue(digits, out var sent) || (code != null && code != sent))
				return false;
			SmsCodes.Remove(digits);
			return true;
		}

		/// <summary>Tokens are signed, so that a token handed out before a restart still names its client.</summary>
		public string Token(string kind, Client client)
		{
			var payload = $"{kind}.{client.Id}.{client.Created.Ticks}.{DateTime.UtcNow.Ticks}";
			return Convert.ToBase64String(Encoding.UTF8.GetBytes(payload)).TrimEnd('=').Replace('+', '-').Replace('/', '_') + "." + Sign(payload);
		}

		public Client FromToken(string kind, string token)
		{
			try
			{
				var parts = token.Split('.');
				var base64 = parts[0].Replace('-', '+').Replace('_', '/');
				var payload = Encoding.UTF8.GetString(Convert.FromBase64String(base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '=')));
				var fields = payload.Split('.');
				if (parts.Length != 2 || parts[1] != Sign(payload) || fields[0] != kind)
					return null;
				return Clients.FirstOrDefault(c => c.Id.ToString() == fields[1] && c.Created.Ticks.ToString() == fields[2]);
			}
			catch (Exception)
			{
				return null;
			}
		}

		private string Sign(string payload)
		{
			using var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(TokenKey));
			return Convert.ToHexString(hmac.ComputeHash(Encoding.UTF8.GetBytes(payload)));
		}

		/// <summary>A card's number: a prefix and the phone number.</summary>
		public static string CardNumber(string phone) => "0351" + Digits(phone);

		public JObject Store(string externalId) => Stores.FirstOrDefault(s => (string)s["StoreExternalID"] == externalId);

		public JObject CmsPage(int id) => Cms.FirstOrDefault(c => (int)c["Id"] == id);

		public short TermsVersion => (short?)CmsPage(9)?["Versao"] ?? 1;

		/// <summary>When set, the next payment asked of the gateway is approved at once (a test stands in for the card holder).</summary>
		[JsonIgnore]
		public bool ApproveNextPayment { get; private set; }

		/// <summary>Test hook: the next card or MB WAY payment requested is approved by its holder.</summary>
		public void ApproveNext()
		{
			Gate.Wait();
			ApproveNextPayment = true;
			Gate.Release();
		}

		public bool TakeApproval()
		{
			var approved = ApproveNextPayment;
			ApproveNextPayment = false;
			return approved;
		}
	}
}
