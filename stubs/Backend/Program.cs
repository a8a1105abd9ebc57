// Stand-in for the maker's restaurant API and loyalty API servers, run alone: `dotnet run --project stubs/Backend [url]`.
using System;

namespace PririFen.Backend
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			var url = args.Length > 0 ? args[0] : "http://127.0.0.1:5080";
			using var server = BackendServer.Start(url);
			Console.WriteLine($"PririFen backend em {url} (Ctrl+C termina)");
			server.WaitForShutdown();
		}
	}
}
