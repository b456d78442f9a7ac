// Stand-in for the game's PHP server: console entry. Serves http://127.0.0.1:PORT/ (PORT from the
// first argument, default 8088) until stdin closes or Ctrl-C.
using System;
using System.Threading;

namespace GameServer
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			Server server = new Server(args.Length > 0 ? int.Parse(args[0]) : 8088);
			server.Log = Console.Out;
			server.Start();
			Console.WriteLine(server.BaseUrl);
			ManualResetEvent done = new ManualResetEvent(false);
			Console.CancelKeyPress += (s, e) => { e.Cancel = true; done.Set(); };
			Thread input = new Thread(() => { while (Console.In.ReadLine() != null) { } done.Set(); });
			input.IsBackground = true;
			input.Start();
			done.WaitOne();
			server.Stop();
		}
	}
}
