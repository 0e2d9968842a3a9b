// Stand-in for the game's config server (App's CONFIG_URL and CHANGELOG_URL): a tiny HTTP server on a loopback port that
// the game reaches as its proxy (http_proxy). A request for the config gets config.json, one for the changelog gets
// changelog.txt, both from its folder.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public static class NewsServer
{
	static TcpListener s_listener;

	/// <summary>Serves the files beside the program on a loopback port (0: a free one); returns the port.</summary>
	public static int Start(int port)
	{
		var listener = s_listener = new TcpListener(IPAddress.Loopback, port);
		listener.Start();
		new Thread(() => Serve(listener)) { IsBackground = true }.Start();
		return ((IPEndPoint)listener.LocalEndpoint).Port;
	}

	public static void Stop()
	{
		s_listener.Stop();
	}

	static void Serve(TcpListener listener)
	{
		while (true)
		{
			TcpClient client;
			try { client = listener.AcceptTcpClient(); }
			catch (Exception) { return; }
			using (client)
			{
				var reader = new StreamReader(client.GetStream(), Encoding.ASCII);
				var request = (reader.ReadLine() ?? "").Split(' ');
				while (!string.IsNullOrEmpty(reader.ReadLine())) ;
				var target = request.Length > 1 ? request[1] : "";
				var file = Path.Combine(AppContext.BaseDirectory, target.Contains("changelog") ? "changelog.txt" : target.Contains("config") ? "config.json" : "-");
				var body = File.Exists(file) ? File.ReadAllBytes(file) : new byte[0];
				var head = Encoding.ASCII.GetBytes((body.Length > 0 ? "HTTP/1.1 200 OK" : "HTTP/1.1 404 Not Found")
					+ "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
				client.GetStream().Write(head, 0, head.Length);
				client.GetStream().Write(body, 0, body.Length);
			}
		}
	}

	static void Main(string[] args)
	{
		int port = Start(args.Length > 0 ? int.Parse(args[0]) : 0);
		Console.WriteLine("News server on http://127.0.0.1:" + port + "/ (Enter stops it)");
		Console.ReadLine();
	}
}
