// Stand-in for the maker's restaurant API, order part: the card at checkout (vouchers and points), orders checked
// against the store's hours, stock, minimum value and prices, payments (pay in the store, card via the SIBS
// stand-in, MB WAY), payment confirmation, the client's order history. A paid order becomes a purchase on the card.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;
using static PririFen.Backend.Api;

namespace PririFen.Backend
{
	public static class OrderApi
	{
		/// <summary>Stores a purchase on the card: its points are earned from what was paid.</summary>
		public static CardTransaction AddTransaction(State state, Client client, string storeCode, DateTime date, decimal value, decimal discount, int pointsRedeemed, List<Line> lines, bool delivery)
		{
			var paid = Math.Max(0, value - discount);
			var transaction = new CardTransaction
			{
				Id = state.NextId(),
				StoreCode = storeCode,
				Date = date,
				Value = value,
				Paid = paid,
				Discount = discount,
				Points = (int)Math.Floor(paid * state.PointsPerEuro),
				PointsRedeemed = pointsRedeemed,
				Delivery = delivery,
				Lines = lines ?? new List<Line>()
			};
			client.Transactions.Add(transaction);
			if (transaction.Points > 0)
			{
				var store = (string)state.Store(storeCode)?["Name"] ?? storeCode;
				client.Messages.Add(new Message { Id = state.NextId(), Date = DateTime.Now, Icon = "MENU", Title = $"Ganhou {transaction.Points} pontos", Text = $"A sua compra em {store} deu-lhe {transaction.Points} pontos." });
				client.Messages.Add(new Message { Id = state.NextId(), Date = DateTime.Now, Icon = "AVAL", LinkId = transaction.Id.ToString(), Title = "Avalie a sua visita", Text = $"Como correu a sua visita a {store}?" });
			}
			return transaction;
		}

		/// <summary>The order's lines, each with the price the store asks for it (a menu's choices cost their supplement).</summary>
		private static List<Line> Lines(State state, long storeId, JObject cart, out decimal claimed, out bool complete)
		{
			var lines = new List<Line>();
			claimed = 0;
			complete = true;
			var rows = cart["Products"] as JArray ?? throw new ApiException(400, 244, "A encomenda não tem produtos");
			foreach (var row in rows.OfType<JObject>())
			{
				var product = StoreApi.Product(state, storeId, (long?)row["ProductId"] ?? 0) ?? throw new ApiException(400, 244, "Produto indisponível nesta loja");
				var line = new Line { Number = (int?)row["ID"] ?? lines.Count + 1, Parent = (int?)row["ParentID"], ProductId = (long)product["ProductID"], FamilyId = (long)product["ProductFamilyID"], Name = (string)product["Name"], Quantity = (decimal?)row["Quantity"] ?? 1, Price = (decimal)product["Price"] };
				if (line.Quantity <= 0)
					throw new ApiException(400, 244, "Quantidade inválida");
				if (line.Parent != null)
				{
					var parent = lines.FirstOrDefault(l => l.Number == line.Parent) ?? throw new ApiException(400, 244, "Linha de menu sem menu");
					var menu = state.Menus["SectionProductMenu"].FirstOrDefault(m => (long)m["ProductID"] == parent.ProductId);
					if (menu != null)
					{
						var choice = state.Menus["SectionProductMenuProduct"].FirstOrDefault(m => (long)m["ProductMenuID"] == (long)menu["ProductMenuID"] && (long)m["ProductID"] == line.ProductId) ?? throw new ApiException(400, 244, "Produto fora do menu");
						line.Level = 1;
						line.MenuDetail = true;
						if (menu["ExternalId"] != null)
							line.Price = (decimal)choice["ExtraCost"];
					}
				}
				lines.Add(line);
				foreach (var extra in (row["Ingredients"] as JArray ?? new JArray()).OfType<JObject>())
				{
					var ingredient = state.Ingredients.FirstOrDefault(i => (long)i["ProductID"] == line.ProductId && (long)i["ProductIngredientID"] == ((long?)extra["ProductId"] ?? 0)) ?? throw new ApiException(400, 244, "Ingrediente inválido");
					var item = StoreApi.Product(state, storeId, (long)ingredient["ProductIngredientID"]);
					lines.Add(new Line { Number = (int?)extra["ID"] ?? 0, Parent = line.Number, ProductId = (long)item["ProductID"], FamilyId = (long)item["ProductFamilyID"], Name = (string)item["Name"], Quantity = ((decimal?)extra["Quantity"] ?? 1) * line.Quantity, Price = (decimal)item["Price"], Level = line.Level + 1, MenuDetail = true });
				}
				if (row["Value"] == null)
					complete = false;
				claimed += (decimal?)row["Value"] ?? 0;
			}
			return lines;
		}

		private static decimal Total(List<Line> lines) => lines.Sum(l => l.Price * l.Quantity);

		/// <summary>A percentage of the whole order (RestaurantApp.Voucher type 2, Value in %); the others go to the card as
		/// money (type 1, Value in euros for this order), a product of a family included.</summary>
		private static bool Percent(Voucher voucher) => voucher.Type == 2 && voucher.FamilyId == null;

		/// <summary>What a voucher takes off these lines: its value, a percentage of the order, or of one product of its family.</summary>
		private static decimal VoucherDiscount(Voucher voucher, List<Line> lines)
		{
			var total = Total(lines);
			if (voucher.Type == 1)
				return Math.Min((decimal)voucher.Value, total);
			if (voucher.FamilyId != null)
			{
				var item = lines.Where(l => l.Parent == null && l.FamilyId == voucher.FamilyId).OrderByDescending(l => l.Price).FirstOrDefault();
				return item == null ? 0 : Math.Round(item.Price * (decimal)voucher.Value / 100, 2, MidpointRounding.AwayFromZero);
			}
			return Math.Round(total * (decimal)voucher.Value / 100, 2, MidpointRounding.AwayFromZero);
		}

		/// <summary>The menus of the order that the card's points can pay (RestaurantApp.Prize: Id, Name, DiscountValue).</summary>
		private static List<(long Id, string Name, decimal Value, int Points)> Prizes(State state, Client client, List<Line> lines)
		{
			var prizes = new List<(long, string, decimal, int)>();
			var points = client.Points;
			foreach (var line in lines.Where(l => l.Parent == null))
			{
				var cost = (int?)state.Products.First(p => (long)p["ProductID"] == line.ProductId)["PointsPrice"];
				for (var unit = 1; cost != null && unit <= line.Quantity && points >= cost; unit++)
				{
					prizes.Add((line.ProductId * 1000 + unit, $"{line.Name} oferta ({cost} pontos)", line.Price, cost.Value));
					points -= cost.Value;
				}
			}
			return prizes;
		}

		private static IEnumerable<Voucher> UsableVouchers(Client client) => client.Vouchers.Where(v => v.State == 2 && v.ValidUntil >= DateTime.Now);

		private static List<string> Ids(JObject cart, string name) => ((string)cart[name] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();

		/// <summary>Takes the vouchers and points chosen at checkout off the order; refuses what the card does not have.</summary>
		private static void ApplyLoyalty(State state, Client client, Order order, JObject cart)
		{
			foreach (var id in Ids(cart, "LoyaltyVouchersToRebate"))
			{
				var voucher = UsableVouchers(client).FirstOrDefault(v => v.Id.ToString() == id) ?? throw new ApiException(400, 901, "Vale inválido ou já usado");
				var discount = VoucherDiscount(voucher, order.Lines);
				if (discount <= 0)
					throw new ApiException(400, 902, "O vale não se aplica a esta encomenda");
				order.Discount += discount;
				order.Vouchers.Add(voucher.Id);
			}
			var prizes = Prizes(state, client, order.Lines);
			foreach (var id in Ids(cart, "LoyaltyPrizesToRebate"))
			{
				var prize = prizes.FirstOrDefault(p => p.Id.ToString() == id);
				if (prize.Id == 0)
					throw new ApiException(400, 900, "Pontos insuficientes para o menu oferta");
				order.Discount += prize.Value;
				order.PrizePoints += prize.Points;
			}
			order.Discount = Math.Min(order.Discount, order.Total);
			if ((decimal?)cart["DiscountLoyalty"] > order.Discount + 0.01m)
				throw new ApiException(400, 251, "Desconto inválido");
		}

		/// <summary>The order is paid (2) or to be paid in the store (1): it becomes a purchase on the card.</summary>
		public static void Complete(State state, Order order, int status)
		{
			var client = state.Clients.First(c => c.Id == order.ClientId);
			var store = StoreApi.StoreById(state, order.StoreId);
			order.Status = status;
			var transaction = AddTransaction(state, client, (string)store["StoreExternalID"], DateTime.Now, order.Total, order.Discount, order.PrizePoints, order.Lines, order.DeliveryType == 3);
			transaction.VouchersRedeemed = order.Vouchers.Count;
			transaction.PrizesRedeemed = order.PrizePoints > 0 ? order.Lines.Count(l => l.Parent == null && state.Products.Any(p => (long)p["ProductID"] == l.ProductId && p["PointsPrice"] != null)) : 0;
			foreach (var voucher in client.Vouchers.Where(v => order.Vouchers.Contains(v.Id)))
				voucher.State = 0;
			client.Messages.Add(new Message { Id = state.NextId(), Date = DateTime.Now, Icon = "ORDER", LinkId = order.Id.ToString(), Title = $"Encomenda {order.ShortId}", Text = status == 2 ? $"A sua encomenda em {store["Name"]} está paga e em preparação." : $"A sua encomenda em {store["Name"]} será paga na loja." });
		}

		/// <summary>Asks the payment of what is left to pay: card (the SIBS stand-in's form), MB WAY, or in the store.</summary>
		private static object Pay(State state, HttpContext context, Order order, JObject cart)
		{
			var code = (int?)cart["PaymentCode"] ?? 0;
			var store = StoreApi.StoreById(state, order.StoreId);
			var method = (store["PaymentMethods"] as JArray ?? new JArray()).FirstOrDefault(m => (int)m["MethodTypeId"] == code);
			string callback = null;
			Payment payment = null;
			foreach (var pending in order.Payments.Where(p => !p.Paid))
				pending.Cancelled = true;
			order.PaymentCode = code;
			if (order.ToPay == 0 && code != 0 && code != 4)
			{
				Complete(state, order, 2);
				throw new ApiException(400, 210, "Nada a pagar: a encomenda está paga", new { ShortTransactionId = order.ShortId });
			}
			if (order.ToPay == 0 || code == 0 || code == 4)
				Complete(state, order, order.ToPay == 0 ? 2 : 1);
			else
			{
				if (method == null)
					throw new ApiException(400, 142, "Meio de pagamento indisponível nesta loja");
				if ((decimal?)method["MinimumValueForPurchases"] > order.Total)
					throw new ApiException(400, 248, "Valor abaixo do mínimo da loja");
				payment = new Payment { Id = state.NextId(), MethodTypeId = code, Amount = order.ToPay };
				order.Payments.Add(payment);
				order.Status = 4;
				if (code == 1 || code == 20)
				{
					payment.Phone = State.Digits(((string)cart["Token"] ?? "").Split('#')[0]);
					if (payment.Phone.Length != 9)
						throw new ApiException(400, 1421113, "Número MB WAY desconhecido");
					// No MB WAY request reaches the holder; this text only goes to the console,
					// and the payment stays unpaid unless a test approved it.
					state.Sms(payment.Phone, $"MB WAY: pedido de pagamento de {payment.Amount.ToString("0.00", CultureInfo.GetCultureInfo("pt-PT"))} € a {store["Name"]} (encomenda {order.ShortId}).");
				}
				else
					callback = $"{state.Url}/sibs/{payment.Id}";
				if (state.TakeApproval())
				{
					payment.Paid = true;
					Complete(state, order, 2);
				}
			}
			return new { TransactionId = order.Id, TransactionPaymentId = payment?.Id ?? 0, ExternalAccumulator = "", LoyaltyToken = "", ShortTransactionId = order.ShortId, Token = (string)null, Callback = callback };
		}

		private static Order OrderAndPay(State state, Client client, JObject cart)
		{
			var store = StoreApi.StoreById(state, (long?)cart["StoreId"] ?? 0);
			var date = DateTimeOffset.TryParse((string)cart["Date"], CultureInfo.InvariantCulture, DateTimeStyles.None, out var when) ? when.LocalDateTime : DateTime.Now;
			if (!(bool)store["Orders"] || !StoreApi.IsOpen(store, date))
				throw new ApiException(400, 245, "A loja está fechada a essa hora");
			var order = new Order { Id = state.NextId(), ClientId = client.Id, StoreId = (long)store["StoreID"], Date = date, LocalAppId = (string)cart["LocalAppId"], DeliveryType = (int?)cart["DeliveryType"] ?? 0, TaxNumber = (string)cart["InvoiceTaxNumber"], Notes = (string)cart["InvoiceExtraInfo"] };
			order.ShortId = "P" + (order.Id % 1000).ToString("000");
			order.Lines = Lines(state, order.StoreId, cart, out var claimed, out var complete);
			order.Total = Total(order.Lines);
			if (complete && Math.Abs(claimed - order.Total) > 0.01m)
				throw new ApiException(400, 246, "Os preços mudaram: atualize a encomenda");
			if (!string.IsNullOrWhiteSpace(order.TaxNumber) && order.TaxNumber != "999999990" && !LoyaltyApi.ValidTaxNumber(order.TaxNumber))
				throw new ApiException(400, 64, "NIF inválido");
			var stock = StoreApi.Stock(state, order.StoreId).ToList();
			foreach (var need in order.Lines.GroupBy(l => l.ProductId))
				if (stock.FirstOrDefault(s => s.ProductID == need.Key) is StockEntry entry && entry.Stock < need.Sum(l => l.Quantity))
					throw new ApiException(400, 244, $"Sem stock: {need.First().Name}");
			ApplyLoyalty(state, client, order, cart);
			foreach (var need in order.Lines.GroupBy(l => l.ProductId))
				if (stock.FirstOrDefault(s => s.ProductID == need.Key) is StockEntry entry)
					entry.Stock -= need.Sum(l => l.Quantity);
			state.Orders.Add(order);
			return order;
		}

		/// <summary>RestaurantApp.Model.Transaction</summary>
		private static object Transaction(State state, Order o)
		{
			var store = StoreApi.StoreById(state, o.StoreId);
			return new
			{
				ID = o.Id,
				StoreID = o.StoreId,
				ClientID = o.ClientId,
				Date = o.Date.ToString("yyyy-MM-ddTHH:mm:ss"),
				StoreName = store["Name"],
				Total = o.ToPay,
				Status = o.Status,
				StagingStatusId = 1,
				ExternalCode = o.LocalAppId,
				PaymentMethodTypeId = o.PaymentCode,
				InvoiceTaxNumber = o.TaxNumber,
				InvoiceExtraInfo = o.Notes,
				ShortTransactionId = o.ShortId,
				DeliveryType = o.DeliveryType,
				StoreEntityImageUrl = store["Image"],
				Products = o.Lines.Select(l => new { ProductId = l.ProductId, Quantity = l.Quantity, Total = l.Price * l.Quantity, ProductName = l.Name, OriginalName = l.Name, Line = l.Number, ParentLine = l.Parent }),
				StagingStatusHistory = new object[0]
			};
		}

		private static Order ClientOrder(State state, Client client, string id) => state.Orders.FirstOrDefault(o => o.ClientId == client.Id && o.Id.ToString() == id) ?? throw new ApiException(404, 404, "Encomenda desconhecida");

		public static void Map(WebApplication app, State state)
		{
			app.Post("/api/loyalty/GetLoyaltyCard", async (HttpContext context) =>
			{
				var client = User(state, context);
				if (state.ByCard(Query(context, "cardNumber")) != client)
					throw new ApiException(403, 403, "Cartão de outro cliente");
				var lines = Lines(state, StoreApi.StoreById(state, long.TryParse(Query(context, "storeID"), out var id) ? id : 0)["StoreID"].Value<long>(), await BodyObject(context), out _, out _);
				return Json(new
				{
					CardNumber = client.Card,
					CardNumberOriginal = Query(context, "cardNumber"),
					MoneyBalance = 0,
					PointsBalance = client.Points,
					Vouchers = UsableVouchers(client).Where(v => VoucherDiscount(v, lines) > 0).Select(v => Percent(v)
						? new { ID = v.Id.ToString(), Value = (decimal)v.Value, Description = v.Name, ValidFrom = v.Date.ToString("yyyy-MM-dd"), ValidTo = v.ValidUntil.ToString("yyyy-MM-dd"), Type = 2 }
						: new { ID = v.Id.ToString(), Value = VoucherDiscount(v, lines), Description = v.Name, ValidFrom = v.Date.ToString("yyyy-MM-dd"), ValidTo = v.ValidUntil.ToString("yyyy-MM-dd"), Type = 1 }),
					Token = Guid.NewGuid().ToString("N"),
					TaxNumber = client.TaxNumber,
					AuthorizationType = 0,
					TransactionPoints = (int)Math.Floor(Total(lines) * state.PointsPerEuro),
					Prizes = Prizes(state, client, lines).Select(p => new { Id = p.Id, Name = p.Name, DiscountValue = p.Value }),
					FiscalName = client.Name,
					FiscalAddress = client.Street,
					FiscalAddressPostalcode = client.PostalCode,
					FiscalAddressCity = client.City
				});
			});
			app.Post("/api/transaction/applyloyalty", async (HttpContext context) =>
			{
				var client = User(state, context);
				var cart = await BodyObject(context);
				var order = new Order { StoreId = (long?)cart["StoreId"] ?? 0 };
				order.Lines = Lines(state, order.StoreId, cart, out _, out _);
				order.Total = Total(order.Lines);
				ApplyLoyalty(state, client, order, cart);
				return Json(Guid.NewGuid().ToString("N"));
			});
			// Nothing is aborted here: both routes always answer true and change no state.
			app.MapPost("/api/loyalty/AbortTransaction", (HttpContext context) => Json(true));
			app.MapPost("/api/loyalty/AbortSavedLoyaltyTransaction", (HttpContext context) => Json(true));
			app.Post("/api/transaction/orderandpay", async (HttpContext context) =>
			{
				var client = User(state, context);
				var cart = await BodyObject(context);
				return Json(Pay(state, context, OrderAndPay(state, client, cart), cart));
			});
			app.Post("/api/transaction/pay", async (HttpContext context) =>
			{
				var client = User(state, context);
				var cart = await BodyObject(context);
				var order = ClientOrder(state, client, (string)cart["TransactionId"]);
				if (order.Status == 1 || order.Status == 2)
					throw new ApiException(400, 210, "A encomenda já está paga", new { ShortTransactionId = order.ShortId });
				if (order.Status == 3)
					throw new ApiException(400, 142, "A encomenda foi cancelada");
				return Json(Pay(state, context, order, cart));
			});
			app.MapGet("/api/transaction/payment/get", (HttpContext context) =>
			{
				var order = ClientOrder(state, User(state, context), Query(context, "transactionId"));
				var payment = order.Payments.LastOrDefault();
				var paid = order.Status == 1 || order.Status == 2;
				return Json(new { Paid = paid, LatestResultCode = paid ? "PAID" : payment?.Cancelled == true || order.Status == 3 ? "CANCELED" : "PENDING", ShortTransactionId = order.ShortId, Token = (string)null });
			});
			app.MapGet("/api/transaction/history", (HttpContext context) =>
			{
				var client = User(state, context);
				IEnumerable<Order> orders = state.Orders.Where(o => o.ClientId == client.Id).OrderByDescending(o => o.Date);
				if (Query(context, "transactionId") is string id)
					orders = orders.Where(o => o.Id.ToString() == id);
				if (Query(context, "localAppId") is string local)
					orders = orders.Where(o => string.Equals(o.LocalAppId, local, StringComparison.OrdinalIgnoreCase));
				if (Query(context, "storeID") is string store)
					orders = orders.Where(o => o.StoreId.ToString() == store);
				if (Query(context, "statusID") is string status)
					orders = orders.Where(o => o.Status.ToString() == status);
				if (int.TryParse(Query(context, "count"), out var count))
					orders = orders.Take(count);
				return Json(orders.Select(o => Transaction(state, o)));
			});
			app.MapGet("/api/reservation", (HttpContext context) =>
			{
				User(state, context);
				return Json(new object[0]);
			});
		}
	}
}
