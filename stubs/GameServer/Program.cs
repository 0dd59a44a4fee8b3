// Stand-in for the game's REST server: the program, `dotnet run --project stubs/GameServer -- --port N` (0: a free port), until Ctrl+C.
using System;
using System.Threading;

namespace GameServerStub
{
	static class Program
	{
		static void Main(string[] args)
		{
			int port = 5080;
			for (int i = 0; i + 1 < args.Length; i++)
			{
				if (args[i] == "--port")
					port = int.Parse(args[i + 1]);
			}

			using (GameServer server = new GameServer())
			{
				port = server.Start(port);
				Console.WriteLine("Game server on http://127.0.0.1:" + port + "/api/");
				ManualResetEvent stop = new ManualResetEvent(false);
				Console.CancelKeyPress += delegate(object sender, ConsoleCancelEventArgs e) { e.Cancel = true; stop.Set(); };
				stop.WaitOne();
			}
		}
	}
}
