// Stand-in for the game's online stage service (a game's server is not rebuilt): a plain HTTP
// service on 127.0.0.1 that keeps uploaded stages in memory and answers WWWManager:
//   GET  /stages?offset=O&num=N&type=T  -> {"stages":[{"uid","data","play","good"}...]}
//        T: 0 newest first, 1 oldest first, 2 most played, 3 most rated (WWWManager.eType)
//   POST /stages         form data=<stage JSON>             -> {"uid":"..."}
//   POST /stages/update  form uid=U&play=P&good=G            adds P plays and G ratings
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

public class StageServer : IDisposable
{
	class Entry
	{
		public string uid;
		public string data;
		public int play;
		public int good;
		public int order;
	}

	readonly HttpListener listener = new HttpListener();
	readonly List<Entry> stages = new List<Entry>();

	public int Port { get; private set; }
	public string Url { get { return "http://127.0.0.1:" + Port + "/"; } }

	/// <summary>Starts listening on 127.0.0.1; port 0 takes a free one.</summary>
	public static StageServer Start(int port = 0)
	{
		if (port == 0)
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
		}
		var server = new StageServer { Port = port };
		server.listener.Prefixes.Add(server.Url);
		server.listener.Start();
		Task.Run(server.Serve);
		return server;
	}

	public void Dispose()
	{
		listener.Close();
	}

	async Task Serve()
	{
		while (listener.IsListening)
		{
			HttpListenerContext context;
			try
			{
				context = await listener.GetContextAsync();
			}
			catch (Exception)
			{
				return;
			}
			try
			{
				Answer(context);
			}
			catch (Exception e)
			{
				Reply(context, 400, JsonSerializer.Serialize(new { error = e.Message }));
			}
		}
	}

	void Answer(HttpListenerContext context)
	{
		HttpListenerRequest request = context.Request;
		string path = request.Url.AbsolutePath.TrimEnd('/');
		if (request.HttpMethod == "GET" && path == "/stages")
		{
			int offset = int.Parse(request.QueryString["offset"] ?? "0");
			int num = int.Parse(request.QueryString["num"] ?? "14");
			int type = int.Parse(request.QueryString["type"] ?? "0");
			List<Entry> page;
			lock (stages)
			{
				IEnumerable<Entry> ordered;
				switch (type)
				{
				case 1: ordered = stages.OrderBy(s => s.order); break;
				case 2: ordered = stages.OrderByDescending(s => s.play).ThenByDescending(s => s.order); break;
				case 3: ordered = stages.OrderByDescending(s => s.good).ThenByDescending(s => s.order); break;
				default: ordered = stages.OrderByDescending(s => s.order); break;
				}
				page = ordered.Skip(offset).Take(num).ToList();
			}
			var list = page.Select(s => new { s.uid, s.data, s.play, s.good });
			Reply(context, 200, JsonSerializer.Serialize(new { stages = list }));
			return;
		}
		if (request.HttpMethod == "POST" && (path == "/stages" || path == "/stages/update"))
		{
			Dictionary<string, string> form = ReadForm(request);
			lock (stages)
			{
				if (path == "/stages")
				{
					var entry = new Entry { uid = Guid.NewGuid().ToString("N"), data = form["data"], order = stages.Count };
					stages.Add(entry);
					Reply(context, 200, JsonSerializer.Serialize(new { entry.uid }));
					return;
				}
				Entry found = stages.FirstOrDefault(s => s.uid == form["uid"]);
				if (found == null)
				{
					Reply(context, 404, "{}");
					return;
				}
				found.play += int.Parse(form["play"]);
				found.good += int.Parse(form["good"]);
				Reply(context, 200, "{}");
				return;
			}
		}
		Reply(context, 404, "{}");
	}

	static Dictionary<string, string> ReadForm(HttpListenerRequest request)
	{
		string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
		var form = new Dictionary<string, string>();
		foreach (string pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
		{
			string[] kv = pair.Split('=', 2);
			form[Uri.UnescapeDataString(kv[0].Replace('+', ' '))] = kv.Length > 1 ? Uri.UnescapeDataString(kv[1].Replace('+', ' ')) : string.Empty;
		}
		return form;
	}

	static void Reply(HttpListenerContext context, int status, string json)
	{
		byte[] bytes = Encoding.UTF8.GetBytes(json);
		context.Response.StatusCode = status;
		context.Response.ContentType = "application/json; charset=utf-8";
		context.Response.ContentLength64 = bytes.Length;
		context.Response.OutputStream.Write(bytes, 0, bytes.Length);
		context.Response.Close();
	}

	public static void Main(string[] args)
	{
		StageServer server = Start(args.Length > 0 ? int.Parse(args[0]) : 8080);
		Console.WriteLine("Stage server listening on " + server.Url);
		Task.Delay(-1).Wait();
	}
}
