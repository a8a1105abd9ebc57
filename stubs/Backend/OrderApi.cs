// Stand-in for the maker's restaurant API, order part: orders, payments, transaction history, loyalty at checkout.
using System;
using System.Collections.Generic;
using System.Linq;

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
	}
}
