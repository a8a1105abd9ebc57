// Stand-in for the maker's loyalty API, card content part: points, purchase history, statistics, vouchers and
// purchase surveys (paths under /loyalty/, the card named by the AccessToken header).
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json.Linq;
using static PririFen.Backend.Api;

namespace PririFen.Backend
{
	public static class CardApi
	{
		/// <summary>RestaurantApp.LoyaltyTransaction</summary>
		public static object Transaction(State state, CardTransaction t, bool details)
		{
			var store = state.Store(t.StoreCode);
			return new
			{
				COD_TRANSACCAO = t.Id,
				COD_LOJA = t.StoreCode,
				LOJA = (string)store?["Name"] ?? t.Description ?? t.StoreCode,
				DATAHORA = t.Date,
				Valor_compra = t.Value,
				Valor_pago = t.Paid,
				Desconto = t.Discount,
				Pontos = t.Points,
				Pontos_resgatados = t.PointsRedeemed,
				Premios_resgatados = t.PrizesRedeemed,
				Vales_resgatados = t.VouchersRedeemed,
				Classificacao = t.Rating ?? 0,
				ValorAcumulado = t.Paid,
				LOJAMARCAID = (int?)store?["BrandID"],
				HardLock = t.StoreCode,
				IXROVEX_DELIVERY = t.Delivery ? 1 : 0,
				Items = t.Lines.Where(l => l.Level == 0).GroupBy(l => l.FamilyId).Select(g => new { COD_TRANSACCAO = t.Id, COD_CATEGORIA = g.Key, QUANTIDADE = (int)g.Sum(l => l.Quantity), VALOR = g.Sum(l => l.Quantity * l.Price) }),
				ItemsDetails = details ? t.Lines.Select((l, i) => new
				{
					COD_TRANSACCAO = t.Id,
					COD_LINHA = i + 1,
					COD_CATEGORIA = l.FamilyId,
					COD_FAMILIA = l.FamilyId,
					COD_PRODUTO = l.ProductId,
					PRODUTO_DESC = l.Name,
					QUANTIDADE = l.Quantity,
					PRECO = l.Price,
					TOTAL = l.Quantity * l.Price,
					DESCONTO = 0m,
					LINHA_NIVEL = l.Level,
					MENU_DETALHE = l.MenuDetail,
					PONTOS_RESGATADOS = l.PointsRedeemed,
					TOTAL_LIQUIDO = l.Quantity * l.Price,
					IVA = 13m
				}) : null
			};
		}

		/// <summary>RestaurantApp.PromotionVoucher; a voucher past its date is shown as expired (-1).</summary>
		public static object Voucher(State state, Voucher v) => new
		{
			COD_VALE = v.Id,
			VOUCHER = v.Code,
			DATA = v.Date,
			DATA_VALIDADE = v.ValidUntil,
			ESTADO = v.State != 0 && v.ValidUntil < DateTime.Now ? -1 : v.State,
			VALOR = v.Value,
			COD_TIPOVALE = v.Type,
			NOME = v.Name,
			TEXTO_VALE = v.Text,
			DESCRICAO = v.Description,
			COD_CATEGORIA_PRODUTO = v.FamilyId,
			CATEGORIA_PRODUTO_NOME = v.FamilyId == null ? null : StoreApi.FamilyName(state, v.FamilyId.Value)
		};

		public static object Statistic(Client client) => new
		{
			PointsEarned = client.Transactions.Sum(t => t.Points),
			PointsRedeemed = client.Transactions.Sum(t => t.PointsRedeemed),
			NRedeemed = client.Transactions.Sum(t => t.PrizesRedeemed + t.VouchersRedeemed),
			Discount = client.Transactions.Sum(t => t.Discount),
			CacheTime = DateTime.Now
		};

		public static void Map(RouteGroupBuilder api, State state)
		{
			api.MapGet("/GetPoints", (HttpContext context) => Json(Card(state, context).Points));
			api.MapGet("/Transactions/CardTransactions", (HttpContext context) =>
			{
				var client = Card(state, context);
				var perPage = int.TryParse(Query(context, "perPage"), out var size) && size > 0 ? size : 10;
				var page = int.TryParse(Query(context, "page"), out var number) && number > 0 ? number : 1;
				IEnumerable<CardTransaction> items = client.Transactions.OrderByDescending(t => t.Date);
				if (decimal.TryParse(Query(context, "transactionID"), out var id))
					items = items.Where(t => t.Id == id);
				if (DateTime.TryParse(Query(context, "startDate"), out var start))
					items = items.Where(t => t.Date >= start);
				var all = items.ToList();
				return Json(new
				{
					Items = all.Skip((page - 1) * perPage).Take(perPage).Select(t => Transaction(state, t, Query(context, "ItemsDetails") == "true")),
					Page = page,
					PageSize = perPage,
					TotalPages = (all.Count + perPage - 1) / perPage,
					TotalItemCount = all.Count
				});
			});
			api.MapGet("/card/CardStatistic", (HttpContext context) => Json(Statistic(Card(state, context))));
			api.MapGet("/Vouchers/PromotionVoucherClientList", (HttpContext context) => Json(Card(state, context).Vouchers.OrderByDescending(v => v.Date).Select(v => Voucher(state, v))));
			api.MapPost("/Vouchers/CreateForExternalVoucher", (HttpContext context) =>
			{
				var client = Card(state, context);
				var code = state.VoucherCodes.FirstOrDefault(c => string.Equals(c.Code, Query(context, "externalVoucherCode")?.Trim(), StringComparison.OrdinalIgnoreCase));
				if (code == null)
					throw new ApiException(400, 1, "Código de vale inválido");
				if (code.UsedBy != null)
					throw new ApiException(400, 2, "Código de vale já utilizado");
				code.UsedBy = client.Id;
				client.Vouchers.Add(new Voucher
				{
					Id = state.NextId(),
					Code = code.Code,
					Name = code.Name,
					Text = code.Text,
					Description = code.Description,
					Value = code.Value,
					Type = code.Type,
					FamilyId = code.FamilyId,
					Date = DateTime.Now,
					ValidUntil = DateTime.Now.Date.AddDays(code.ValidDays),
					State = string.Equals(Query(context, "inactivo"), "false", StringComparison.OrdinalIgnoreCase) ? 2 : 1
				});
				return Results.Ok();
			});
			api.MapPost("/Vouchers/ActivePromotionVoucher", (HttpContext context) =>
			{
				var voucher = Card(state, context).Vouchers.FirstOrDefault(v => v.Id.ToString() == Query(context, "codVale")) ?? throw new ApiException(404, 1, "Vale desconhecido");
				if (voucher.State != 1 || voucher.ValidUntil < DateTime.Now)
					throw new ApiException(400, 3, "O vale não pode ser ativado");
				voucher.State = 2;
				return Results.Ok();
			});
			api.MapGet("/Prizes/ListAll", (HttpContext context) =>
			{
				Card(state, context);
				return Json(state.Prizes);
			});
			api.Post("/Prizes/RedeemPrizes", async (HttpContext context) =>
			{
				var client = Card(state, context);
				var body = await BodyObject(context);
				var lines = new List<Line>();
				foreach (var item in (body["Prizes"] as JArray ?? new JArray()).OfType<JObject>())
				{
					var prize = state.Prizes.FirstOrDefault(p => (int)p["Code"] == ((int?)item["CodPremio"] ?? 0)) ?? throw new ApiException(404, 404, "Prémio desconhecido");
					var quantity = (int?)item["Quantidade"] ?? 0;
					if (quantity <= 0 || (int)prize["Stock"] < quantity)
						throw new ApiException(400, 2, $"Prémio esgotado: {prize["Name"]}");
					lines.Add(new Line { Number = lines.Count + 1, ProductId = (int)prize["Code"], Name = (string)prize["Name"], Quantity = quantity, PointsRedeemed = quantity * (int)prize["Points"] });
				}
				if (lines.Count == 0 || string.IsNullOrWhiteSpace((string)body["Nome"]) || string.IsNullOrWhiteSpace((string)body["Morada"]))
					throw new ApiException(400, 400, "Pedido de prémios incompleto");
				var points = lines.Sum(l => l.PointsRedeemed);
				if (points > client.Points)
					throw new ApiException(400, 1, "Pontos insuficientes");
				foreach (var line in lines)
					state.Prizes.First(p => (int)p["Code"] == line.ProductId)["Stock"] = (int)state.Prizes.First(p => (int)p["Code"] == line.ProductId)["Stock"] - (int)line.Quantity;
				var transaction = OrderApi.AddTransaction(state, client, (string)body["CodLoja"] ?? "APP", DateTime.Now, 0, 0, points, lines, true);
				transaction.PrizesRedeemed = (int)lines.Sum(l => l.Quantity);
				transaction.Description = "Prémios com pontos";
				Console.WriteLine($"[envio] {string.Join(", ", lines.Select(l => $"{l.Quantity} x {l.Name}"))} para {body["Nome"]}, {body["Morada"]}, {body["CodPostal"]} {body["Localidade"]}");
				return Results.Ok();
			});
			api.MapGet("/Surveys", (HttpContext context) => Json(state.Surveys.FirstOrDefault(s => (string)s["Id"] == Query(context, "id")) ?? throw new ApiException(404, 404, "Questionário desconhecido")));
			api.Post("/Surveys/Bulk", async (HttpContext context) =>
			{
				var client = Card(state, context);
				var body = await Body(context) as JObject ?? new JObject();
				if ((string)body["CodCartao"] != client.Card || body["Respostas"] is not JArray { Count: > 0 } answers)
					throw new ApiException(400, 400, "Respostas inválidas");
				foreach (var group in answers.OfType<JObject>().GroupBy(a => (long?)a["COD_TRANSACAO"]))
				{
					var transaction = client.Transactions.FirstOrDefault(t => t.Id == group.Key) ?? throw new ApiException(404, 404, "Compra desconhecida");
					if (transaction.Reviewed)
						throw new ApiException(400, 400, "Compra já avaliada");
					var ratings = group.Select(a => (int?)a["Classificacao"]).Where(r => r > 0).ToList();
					transaction.Rating = ratings.Count > 0 ? (int)Math.Round(ratings.Average().Value) : 5;
					transaction.Reviewed = true;
					client.SurveyAnswers.AddRange(group);
				}
				return Results.Ok();
			});
		}
	}
}
