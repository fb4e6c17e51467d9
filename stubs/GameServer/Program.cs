// Stands in for the game's web server: starts GameServer.Server on 127.0.0.1.
// Usage: dotnet run --project stubs/GameServer -- --port 8080 [--version 1.0.0]
using System;
using System.Threading;

namespace GameServer
{
	static class Program
	{
		static void Main(string[] args)
		{
			int port = 8080;
			string version = "1.0.0";
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				if (args[i] == "--port")
					port = int.Parse(args[i + 1]);
				else if (args[i] == "--version")
					version = args[i + 1];
			}
			var server = new Server(version);
			server.Start(port);
			Console.WriteLine("GameServer listening on http://127.0.0.1:" + server.Port + "/ (version " + version + ")");
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
