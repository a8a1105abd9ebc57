// Stand-in for the card payment gateway (SIBS): the card form page that PaymentMethodSIBSFragment shows in its WebView
// and the confirmation address its WebViewClient watches (…/ConfirmSibs). It charges nothing: a payment stays unpaid
// unless a test approves it (State.ApproveNext), which is not reachable over HTTP.
using System.Globalization;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace PririFen.Backend
{
	public static class PaymentGateway
	{
		private static IResult Page(string title, string body) => Results.Content($"<!DOCTYPE html><html lang=\"pt\"><head><meta charset=\"utf-8\"><title>{title}</title></head><body><h1>{title}</h1>{body}</body></html>", "text/html; charset=utf-8");

		public static void Map(WebApplication app, State state)
		{
			app.MapGet("/sibs/{id}", (long id) =>
			{
				var payment = state.Orders.SelectMany(o => o.Payments).FirstOrDefault(p => p.Id == id && p.MethodTypeId == 7);
				if (payment == null || payment.Cancelled)
					return Page("Pagamento indisponível", "<p>Este pedido de pagamento já não é válido.</p>");
				var amount = payment.Amount.ToString("0.00", CultureInfo.GetCultureInfo("pt-PT"));
				return Page("Pagamento com cartão", $"<p>Valor a pagar: {amount} €</p><div class=\"wpwl-container-card\"><form class=\"wpwl-form\" method=\"post\" action=\"/sibs/{id}/ConfirmSibs\">" +
					"<label>Número do cartão <input name=\"card\" autocomplete=\"cc-number\"></label><label>Validade <input name=\"expiry\" placeholder=\"MM/AA\"></label><label>CVV <input name=\"cvv\"></label>" +
					$"<button type=\"submit\">Pagar {amount} €</button></form></div><script>var sibsFormLoaded = true;</script>");
			});
			app.MapMethods("/sibs/{id}/ConfirmSibs", new[] { "GET", "POST" }, (long id) =>
			{
				var payment = state.Orders.SelectMany(o => o.Payments).FirstOrDefault(p => p.Id == id);
				// The posted card fields are ignored; the page only reports the payment's flag.
				return Page("Pagamento submetido", payment?.Paid == true ? "<p>Pagamento confirmado.</p>" : "<p>O pagamento aguarda a confirmação do banco.</p>");
			});
		}
	}
}
