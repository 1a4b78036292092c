// A stand-in for the game's online score server, which can't be had here. It listens on
// 127.0.0.1 and the game reaches it through the http_proxy setting, so the game's URLs stay as
// they are. It keeps what is submitted for as long as it runs.
//   GET  .../Fetch.php?hour_limit=H              the ten fastest runs of the last H hours,
//                                                as escaped name,milliseconds pairs joined by '&'
//   GET  .../Fetch.php?scores_near=MS&get_rank=1 the place a time of MS would take
//   POST .../Submit.php                          a run, base64 of an IV and its 3DES-CBC text
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Zombiez.Stubs
{
	public class ScoreServer
	{
		// The key the game passes to Http.PostEncrypted.
		public const string kKey = "KnightScoresSubmitKey024";
		const int kMaxScores = 10;

		struct Run
		{
			public string name;
			public int milliseconds;
			public DateTime arrival;
		}

		readonly List<Run> runs = new List<Run>();
		readonly TcpListener listener;

		public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

		public ScoreServer(int port)
		{
			listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Task.Run(Serve);
		}

		public static void Main(string[] args)
		{
			var server = new ScoreServer(args.Length > 0 ? int.Parse(args[0]) : 8642);
			Console.WriteLine("score server stand-in on 127.0.0.1:" + server.Port);
			Task.Delay(-1).Wait();
		}

		async Task Serve()
		{
			while (true)
			{
				TcpClient client = await listener.AcceptTcpClientAsync();
				_ = Task.Run(() => Handle(client));
			}
		}

		void Handle(TcpClient client)
		{
			using (client)
			using (var stream = client.GetStream())
			{
				var reader = new StreamReader(stream, Encoding.ASCII);
				string[] request = (reader.ReadLine() ?? "").Split(' ');
				int length = 0;
				string line;
				while (!string.IsNullOrEmpty(line = reader.ReadLine()))
				{
					if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
						length = int.Parse(line.Substring(15).Trim());
				}
				var body = new char[length];
				for (int read = 0; read < length; )
					read += reader.Read(body, read, length - read);

				string reply = "";
				if (request.Length >= 2)
				{
					// Through a proxy the target is absolute; asked directly it is a path.
					Uri uri = new Uri(new Uri("http://localhost"), request[1]);
					if (request[0] == "POST" && uri.AbsolutePath.EndsWith("Submit.php"))
						reply = Submit(new string(body));
					else if (uri.AbsolutePath.EndsWith("Fetch.php"))
						reply = Fetch(Query(uri.Query.TrimStart('?')));
				}
				byte[] bytes = Encoding.UTF8.GetBytes(reply);
				byte[] head = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: text/plain\r\nContent-Length: " + bytes.Length + "\r\nConnection: close\r\n\r\n");
				stream.Write(head, 0, head.Length);
				stream.Write(bytes, 0, bytes.Length);
			}
		}

		static Dictionary<string, string> Query(string query)
		{
			var pairs = new Dictionary<string, string>();
			foreach (string pair in query.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
			{
				int split = pair.IndexOf('=');
				if (split > 0)
					pairs[pair.Substring(0, split)] = WebUtility.UrlDecode(pair.Substring(split + 1));
			}
			return pairs;
		}

		string Fetch(Dictionary<string, string> query)
		{
			lock (runs)
			{
				string near;
				if (query.TryGetValue("scores_near", out near))
				{
					int time = int.Parse(near);
					return (1 + runs.Count(r => r.milliseconds < time)).ToString();
				}
				DateTime since = DateTime.UtcNow.AddHours(-double.Parse(query["hour_limit"]));
				return string.Join("&", runs.Where(r => r.arrival >= since).OrderBy(r => r.milliseconds)
					.Take(kMaxScores).Select(r => Uri.EscapeDataString(r.name) + "," + r.milliseconds));
			}
		}

		string Submit(string body)
		{
			byte[] data = Convert.FromBase64String(body.Trim());
			using (TripleDES tdes = TripleDES.Create())
			{
				tdes.Key = Encoding.UTF8.GetBytes(kKey);
				tdes.Mode = CipherMode.CBC;
				tdes.Padding = PaddingMode.None;
				tdes.IV = data.Take(8).ToArray();
				byte[] plain = tdes.CreateDecryptor().TransformFinalBlock(data, 8, data.Length - 8);
				var fields = Query(Encoding.UTF8.GetString(plain).TrimEnd('\0'));
				lock (runs)
				{
					runs.Add(new Run { name = fields["name"], milliseconds = int.Parse(fields["game_time"]), arrival = DateTime.UtcNow });
				}
			}
			return "OK";
		}
	}
}
