// Stands in for the app's backend web service: starts it on 127.0.0.1 and waits.
using System;
using System.Threading;

public static class Program
{
	public static int Main(string[] args)
	{
		int port = 5080;
		string data = null;
		for (int i = 0; i < args.Length - 1; i++)
		{
			if (args[i] == "--port") port = int.Parse(args[i + 1]);
			if (args[i] == "--data") data = args[i + 1];
		}
		BackendServer server = new BackendServer(data);
		server.Start(port);
		Console.WriteLine("Backend stand-in listening on " + server.Url);
		ManualResetEvent quit = new ManualResetEvent(false);
		Console.CancelKeyPress += (s, e) => { e.Cancel = true; quit.Set(); };
		AppDomain.CurrentDomain.ProcessExit += (s, e) => quit.Set();
		quit.WaitOne();
		server.Stop();
		return 0;
	}
}
