// Stand-in for the maker's loyalty API, challenges part: each challenge's progress, position and completion are
// computed from the card's state (purchases, reviews, profile fields, invited friends); a completion earns the
// challenge's points (a card transaction), a trophy and an inbox message.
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
	public class Challenge
	{
		public long Id { get; set; }
		public int Type { get; set; }
		public string Title { get; set; }
		public string ShortDescription { get; set; }
		public string Description { get; set; }
		public string CompletedInfo { get; set; }
		public string Image { get; set; }
		public bool Trophie { get; set; }
		public string TrophiesImage { get; set; }
		public string TrophiesDescription { get; set; }
		public int PrizePoints { get; set; }
		/// <summary>Type 1 and 5: the targets to tick (codes known below); type 7: the top positions that win; type 8: purchases a friend makes; type 9: points of a level.</summary>
		public List<JObject> Targets { get; set; } = new List<JObject>();
		public int Goal { get; set; }
		public int InviteMax { get; set; }
		/// <summary>Type 7: the month's points needed to win; type 8: the points needed before inviting.</summary>
		public int MinPoints { get; set; }
	}

	public class Completion
	{
		public long ChallengeId { get; set; }
		public string Key { get; set; }
		public long UniqueId { get; set; }
		public long TransactionId { get; set; }
		public int Points { get; set; }
		public DateTime Date { get; set; }
		public double? DaysAgo { get => null; set => Date = State.Ago(value); }
	}

	public static class ChallengeApi
	{
		private const int Install = 1, Fields = 5, Top = 7, Invite = 8, Rank = 9;

		/// <summary>Points earned by purchases (challenge prizes left out).</summary>
		private static int PurchasePoints(Client client, DateTime since) => client.Transactions.Where(t => t.Date >= since && t.StoreCode != "APP").Sum(t => t.Points);

		private static bool TargetDone(State state, Client client, string code)
		{
			switch (code)
			{
				case "APP": return true;
				case "COMPRA": return client.Transactions.Any(t => t.StoreCode != "APP" && t.Value > 0);
				case "AVALIACAO": return client.Transactions.Any(t => t.Reviewed);
				case "NOME": return !string.IsNullOrWhiteSpace(client.Name);
				case "EMAIL": return !string.IsNullOrWhiteSpace(client.Email);
				case "DN": return client.BirthDate != null;
				case "NIF": return !string.IsNullOrWhiteSpace(client.TaxNumber);
				case "MORADA": return !string.IsNullOrWhiteSpace(client.Street);
				case "CP": return !string.IsNullOrWhiteSpace(client.PostalCode);
			}
			return false;
		}

		private static int MonthPosition(State state, Client client)
		{
			var month = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
			var points = PurchasePoints(client, month);
			return state.Clients.Count(c => PurchasePoints(c, month) > points) + 1;
		}

		private static int Purchases(State state, string phone) => state.ByPhone(phone)?.Transactions.Count(t => t.StoreCode != "APP" && t.Value > 0) ?? 0;

		/// <summary>The completions the card's state gives (by key: one, one a month, one a friend, one a level).</summary>
		private static IEnumerable<string> CompletionKeys(State state, Client client, Challenge challenge)
		{
			switch (challenge.Type)
			{
				case Install:
				case Fields:
					if (challenge.Targets.All(t => TargetDone(state, client, (string)t["Code"])))
						yield return "";
					break;
				case Top:
					var month = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
					if (PurchasePoints(client, month) >= challenge.MinPoints && MonthPosition(state, client) <= challenge.Goal)
						yield return month.ToString("yyyyMM");
					break;
				case Invite:
					foreach (var invite in client.Invites.Where(i => i.ChallengeId == challenge.Id && Purchases(state, i.Phone) >= challenge.Goal))
						yield return invite.Phone;
					break;
				case Rank:
					for (var level = 2; level <= PurchasePoints(client, DateTime.MinValue) / challenge.Goal + 1; level++)
						yield return "L" + level;
					break;
			}
		}

		/// <summary>Records the completions that the clients' state now gives: points, trophy, inbox message.</summary>
		public static void Evaluate(State state)
		{
			foreach (var client in state.Clients)
				foreach (var challenge in state.Challenges)
					foreach (var key in CompletionKeys(state, client, challenge).ToList())
					{
						if (client.Completions.Any(c => c.ChallengeId == challenge.Id && c.Key == key))
							continue;
						var completion = new Completion { ChallengeId = challenge.Id, Key = key, Date = DateTime.Now, Points = challenge.PrizePoints, UniqueId = challenge.Id * 100 + client.Completions.Count(c => c.ChallengeId == challenge.Id) + 1 };
						if (challenge.PrizePoints > 0)
						{
							var prize = new CardTransaction { Id = state.NextId(), StoreCode = "APP", Description = "Desafio: " + challenge.Title, Date = DateTime.Now, Points = challenge.PrizePoints };
							client.Transactions.Add(prize);
							completion.TransactionId = prize.Id;
						}
						client.Completions.Add(completion);
						client.Messages.Add(new Message { Id = state.NextId(), Date = DateTime.Now, Icon = "DSF", LinkId = completion.UniqueId.ToString(), Title = "Desafio concluído", Text = $"Concluiu o desafio {challenge.Title} e ganhou {challenge.PrizePoints} pontos." });
					}
		}

		/// <summary>RestaurantApp.LoyaltyChallenge as the card's state makes it.</summary>
		public static object View(State state, Client client, Challenge c)
		{
			var completions = client.Completions.Where(x => x.ChallengeId == c.Id).ToList();
			int count = 0, progress = 0, level = 0;
			bool completed = false;
			IEnumerable<object> done = null;
			switch (c.Type)
			{
				case Install:
				case Fields:
					count = c.Targets.Count;
					var ticked = c.Targets.Where(t => TargetDone(state, client, (string)t["Code"])).ToList();
					progress = ticked.Count;
					completed = progress == count;
					done = ticked.Select(t => Target(t, 1));
					break;
				case Top:
					count = MonthPosition(state, client);
					progress = PurchasePoints(client, new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1));
					completed = completions.Any(x => x.Key == DateTime.Now.ToString("yyyyMM"));
					break;
				case Invite:
					count = c.Goal;
					var invites = client.Invites.Where(i => i.ChallengeId == c.Id).ToList();
					progress = invites.Count(i => Purchases(state, i.Phone) >= c.Goal);
					completed = progress >= c.InviteMax;
					done = invites.Select(i => new { Target_Type = Invite, Target_Description = "Amigo convidado", Code = state.ByPhone(i.Phone)?.Card ?? "0", Description = i.Phone, FriendlyName = i.Name, Qtd = Purchases(state, i.Phone) });
					break;
				case Rank:
					var points = PurchasePoints(client, DateTime.MinValue);
					level = points / c.Goal + 1;
					progress = points % c.Goal;
					count = c.Goal;
					break;
			}
			return new
			{
				Id = c.Id,
				External_Tag = "DSF" + c.Id,
				Title = c.Title,
				ShortDescription = c.ShortDescription,
				Description = c.Description,
				CompletedInfo = c.CompletedInfo,
				TargetCount = count,
				TargetProgress = progress,
				NrTimesCompleted = completions.Count,
				Image = c.Image,
				IsCompleted = completed,
				PrizePoints = c.PrizePoints,
				ChallengeType = c.Type,
				PointsToTop = c.Type == Top ? state.Clients.Max(x => PurchasePoints(x, new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1))) - progress : 0,
				RankKevel = level,
				Trophie = c.Trophie,
				TrophiesImage = c.TrophiesImage,
				TrophiesDescription = c.TrophiesDescription,
				TrophiesTag = "TRF" + c.Id,
				invite_max = c.InviteMax,
				invite_min_points = c.MinPoints,
				invite_allowed = c.Type == Invite && PurchasePoints(client, DateTime.MinValue) >= c.MinPoints,
				ChallengesTargets = c.Type == Install || c.Type == Fields ? c.Targets.Select(t => Target(t, null)) : null,
				ChallengesTargetsCompleted = done,
				ChallengesTrophies = completions.Select(x => new { TrophieUniqueId = x.UniqueId, TrophieId = c.Id, TransactionCode = x.TransactionId, Points = x.Points, DateCompleted = (DateTime?)x.Date })
			};
		}

		private static object Target(JObject t, int? quantity)
		{
			var target = new JObject { ["Target_Type"] = t["Type"] ?? 1, ["Target_Description"] = t["FriendlyName"], ["Code"] = t["Code"], ["Description"] = t["Description"], ["FriendlyName"] = t["FriendlyName"] };
			if (quantity != null)
				target["Qtd"] = quantity;
			return target;
		}

		public static void Map(RouteGroupBuilder api, State state)
		{
			api.MapGet("/Challenges/ChallengesV2", (HttpContext context) =>
			{
				var client = Card(state, context);
				Evaluate(state);
				return Json(state.Challenges.Where(c => c.Type != Invite || client.FriendlyOffer).Select(c => View(state, client, c)));
			});
			api.MapGet("/Challenges/GetChallengeInvite", (HttpContext context) =>
			{
				var client = Card(state, context);
				return Json(state.Challenges.Where(c => c.Type == Invite && client.FriendlyOffer || c.Type == Rank).Select(c => View(state, client, c)));
			});
			api.Post("/Challenges/GetChallengeByTrophieId", async (HttpContext context) =>
			{
				var client = Card(state, context);
				var ids = (await Body(context) as JArray ?? new JArray()).Select(i => (long)i).ToList();
				return Json(state.Challenges.Where(c => ids.Contains(c.Id) || client.Completions.Any(x => x.ChallengeId == c.Id && ids.Contains(x.UniqueId))).Select(c => View(state, client, c)));
			});
			api.Post("/Challenges/RegisterInvite", async (HttpContext context) =>
			{
				var client = Card(state, context);
				var body = await Body(context) as JObject ?? new JObject();
				var challenge = state.Challenges.FirstOrDefault(c => c.Id == ((long?)body["ChallengeCode"] ?? 0) && c.Type == Invite) ?? throw new ApiException(404, 404, "Desafio desconhecido");
				var phone = State.Digits((string)body["MobilePhone"]);
				if (phone.Length != 9 || string.IsNullOrWhiteSpace((string)body["Invite_Name"]))
					throw new ApiException(400, 400, "Convite inválido");
				if (state.ByPhone(phone) != null)
					return Json(101);
				if (state.Clients.Any(c => c.Invites.Any(i => i.Phone == phone)))
					return Json(102);
				if (PurchasePoints(client, DateTime.MinValue) < challenge.MinPoints || client.Invites.Count(i => i.ChallengeId == challenge.Id) >= challenge.InviteMax)
					return Json(103);
				client.Invites.Add(new Invite { ChallengeId = challenge.Id, Name = ((string)body["Invite_Name"]).Trim(), Phone = phone });
				state.Sms(phone, $"{client.Name} convidou-o para o PririFen: instale a app e ganhe uma oferta na primeira compra.");
				return Json(0);
			});
		}
	}
}
