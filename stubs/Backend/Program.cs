// Stand-in for the maker's restaurant API and loyalty API servers, run alone: `dotnet run --project stubs/Backend [url]`.
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace PririFen.Backend
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			var url = args.Length > 0 ? args[0] : "http://127.0.0.1:5080";
			using var server = BackendServer.Start(url);
			Console.WriteLine($"PririFen backend em {url} (Ctrl+C termina)");
			using var stop = new ManualResetEventSlim();
			Console.CancelKeyPress += (sender, e) =>
			{
				e.Cancel = true;
				stop.Set();
			};
			using var terminate = PosixSignalRegistration.Create(PosixSignal.SIGTERM, context =>
			{
				context.Cancel = true;
				stop.Set();
			});
			stop.Wait();
		}
	}
}
