// Stand-in for the maker's servers: the restaurant API (paths api/..., called by RestaurantApp.Manager), the loyalty
// API (under /loyalty/, called by RestaurantApp.Loyalty) and the card payment gateway (SIBS, under /sibs/), as one
// ASP.NET Core minimal API on 127.0.0.1 with in-memory state seeded from seed.json.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PririFen.Backend
{
	/// <summary>An error answered as the clients read it: a status code and a body with ErrorCode and ErrorObject.</summary>
	public class ApiException : Exception
	{
		public int Status { get; }
		public int ErrorCode { get; }

		/// <summary>What the client reads in ErrorObject (the message when none).</summary>
		public object Detail { get; }

		public ApiException(int status, int errorCode, string message, object detail = null) : base(message)
		{
			Status = status;
			ErrorCode = errorCode;
			Detail = detail;
		}
	}

	/// <summary>What the handlers share: JSON answers, request parts, the client of a token.</summary>
	public static class Api
	{
		/// <summary>Answers the object as JSON with the property names as written (the clients read it with Newtonsoft).</summary>
		public static IResult Json(object value) => Results.Content(JsonConvert.SerializeObject(value, Settings), "application/json");

		/// <summary>Dates go out as local times without an offset, as the maker's servers write them.</summary>
		private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { DateTimeZoneHandling = DateTimeZoneHandling.Unspecified };

		/// <summary>Maps an async handler as a handler whose result is written (not as a plain RequestDelegate).</summary>
		public static void Post(this IEndpointRouteBuilder routes, string pattern, Func<HttpContext, Task<IResult>> handler) => routes.MapPost(pattern, (Delegate)handler);

		public static void Put(this IEndpointRouteBuilder routes, string pattern, Func<HttpContext, Task<IResult>> handler) => routes.MapPut(pattern, (Delegate)handler);

		public static async Task<JToken> Body(HttpContext context)
		{
			var text = await new StreamReader(context.Request.Body).ReadToEndAsync();
			try
			{
				return string.IsNullOrWhiteSpace(text) ? new JObject() : JToken.Parse(text);
			}
			catch (JsonException)
			{
				// The clients build some bodies by hand and leave a comma before a closing bracket.
				try
				{
					return JToken.Parse(Regex.Replace(text, @",\s*([\]}])", "$1"));
				}
				catch (JsonException)
				{
					throw new ApiException(400, 400, "Pedido inválido");
				}
			}
		}

		public static async Task<JObject> BodyObject(HttpContext context) => await Body(context) as JObject ?? throw new ApiException(400, 400, "Pedido inválido");

		public static string Query(HttpContext context, string name) => context.Request.Query.FirstOrDefault(q => string.Equals(q.Key, name, StringComparison.OrdinalIgnoreCase)).Value.FirstOrDefault();

		/// <summary>The client of the main API's bearer token.</summary>
		public static Client User(State state, HttpContext context)
		{
			var header = context.Request.Headers.Authorization.ToString();
			var client = header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? state.FromToken("M", header.Substring(7).Trim()) : null;
			return client ?? throw new ApiException(401, 401, "Sessão inválida");
		}

		/// <summary>The client of the loyalty API's AccessToken header.</summary>
		public static Client Card(State state, HttpContext context)
		{
			return state.FromToken("L", context.Request.Headers["AccessToken"].ToString()) ?? throw new ApiException(401, 401, "Cartão não autenticado");
		}
	}

	/// <summary>The server lives in its host process (the device, a test) and leaves Ctrl+C and SIGTERM to it.</summary>
	internal class HostedLifetime : IHostLifetime
	{
		public Task WaitForStartAsync(CancellationToken cancellationToken) => Task.CompletedTask;

		public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
	}

	public sealed class BackendServer : IDisposable, IAsyncDisposable
	{
		/// <summary>The pictures named by the seed (news, stores, products) are all one blank PNG.</summary>
		private static readonly byte[] Image = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8/5+hHgAHggJ/PchI7wAAAABJRU5ErkJggg==");

		private readonly WebApplication app;

		public State State { get; }
		public string Url { get; }

		private BackendServer(WebApplication app, State state, string url)
		{
			this.app = app;
			State = state;
			Url = url.TrimEnd('/');
		}

		/// <summary>Starts a server with fresh state on the url; dispose it to stop it.</summary>
		public static BackendServer Start(string url = "http://127.0.0.1:5080")
		{
			var state = State.Load(url);
			var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
			builder.WebHost.UseUrls(url);
			builder.Logging.SetMinimumLevel(LogLevel.Warning);
			builder.Services.AddSingleton<IHostLifetime, HostedLifetime>();
			var app = builder.Build();
			var server = new BackendServer(app, state, url);
			app.Use(async (context, next) =>
			{
				await state.Gate.WaitAsync();
				try
				{
					Authorize(state, context.Request);
					await next();
					if (!HttpMethods.IsGet(context.Request.Method))
						ChallengeApi.Evaluate(state);
				}
				catch (ApiException e)
				{
					context.Response.StatusCode = e.Status;
					context.Response.ContentType = "application/json";
					await context.Response.WriteAsync(JsonConvert.SerializeObject(new { ErrorCode = e.ErrorCode, ErrorObject = e.Detail ?? e.Message, Message = e.Message }));
				}
				finally
				{
					state.Gate.Release();
				}
			});
			ClientApi.Map(app, state);
			app.MapGet("/images/{name}", () => Results.Bytes(Image, "image/png"));
			StoreApi.Map(app, state);
			var loyalty = app.MapGroup("/loyalty");
			LoyaltyApi.Map(loyalty, state);
			CardApi.Map(loyalty, state);
			ChallengeApi.Map(loyalty, state);
			OrderApi.Map(app, state);
			PaymentGateway.Map(app, state);
			LoyaltyApi.MapRecovery(app, state);
			app.StartAsync().GetAwaiter().GetResult();
			return server;
		}

		/// <summary>The main API wants the app's key and secret; the loyalty API the app token and its unit.</summary>
		private static void Authorize(State state, HttpRequest request)
		{
			var path = request.Path.Value ?? "";
			if (path.StartsWith("/api/", StringComparison.OrdinalIgnoreCase) && (request.Headers["ApiKey"] != state.ApiKey || request.Headers["ApiSecret"] != state.ApiSecret))
				throw new ApiException(401, 401, "Chave da aplicação inválida");
			if (path.StartsWith("/loyalty/", StringComparison.OrdinalIgnoreCase) && (request.Headers["TokenApp"] != state.LoyaltyAppToken || request.Headers["StoreExternalId"] != state.LoyaltyUnit.ToString()))
				throw new ApiException(401, 401, "Aplicação não autorizada");
		}

		public void Dispose() => DisposeAsync().AsTask().GetAwaiter().GetResult();

		public async ValueTask DisposeAsync()
		{
			await app.StopAsync();
			await app.DisposeAsync();
		}
	}
}
