// Stand-in for the game's servers (the CDN, the FFSync database server and Facebook's avatar pictures are outside
// and absent): a small HTTP server on a loopback port. It serves the remote-data files under the cdn folder at the
// paths cRemoteDataManager/cRemoteData ask for (<root>/<game>/<platform>/<file>), answers the FFSync calls of
// cFFDatabaseController from FFSyncStore, and answers /fb/<id>/picture with a blank PNG. One line per request on stdout.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace StandIn.Server
{
	public static class LocalServer
	{
		// A 1x1 transparent PNG.
		static readonly byte[] s_BlankPng = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAAC0lEQVR42mNgAAIAAAUAAen63NgAAAAASUVORK5CYII=");

		static HttpListener s_Listener;
		static string s_CdnFolder;

		// "http://127.0.0.1:<port>/" while running, else null.
		public static string BaseUrl { get; private set; }

		// "127.0.0.1:<port>": the value for the game's server fields (its "https://" becomes http for loopback hosts).
		public static string Authority { get; private set; }

		// Starts (or restarts) the server. port 0 picks a free port; cdnFolder defaults to <app folder>/cdn;
		// dataFolder, if given, is where the database documents persist (ffsync.json). Returns BaseUrl.
		public static string Start(int port = 0, string cdnFolder = null, string dataFolder = null)
		{
			Stop();
			s_CdnFolder = Path.GetFullPath(cdnFolder ?? Path.Combine(AppContext.BaseDirectory, "cdn"));
			FFSyncStore.Open(dataFolder);
			for (int attempt = 0; s_Listener == null; ++attempt)
			{
				int p = port != 0 ? port : FreePort();
				HttpListener listener = new HttpListener();
				listener.Prefixes.Add("http://127.0.0.1:" + p + "/");
				try
				{
					listener.Start();
				}
				catch (HttpListenerException)
				{
					listener.Close();
					if (port != 0 || attempt >= 5)
					{
						throw;
					}
					continue;
				}
				s_Listener = listener;
				Authority = "127.0.0.1:" + p;
				BaseUrl = "http://" + Authority + "/";
			}
			HttpListener running = s_Listener;
			new Thread(() => Serve(running)) { IsBackground = true, Name = "LocalServer" }.Start();
			return BaseUrl;
		}

		public static void Stop()
		{
			if (s_Listener != null)
			{
				s_Listener.Close();
				s_Listener = null;
			}
			BaseUrl = null;
			Authority = null;
		}

		static int FreePort()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		static void Serve(HttpListener listener)
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				int status;
				try
				{
					status = Answer(context.Request, context.Response);
				}
				catch (Exception e)
				{
					status = Reply(context.Response, 500, "text/plain", Encoding.UTF8.GetBytes(e.Message));
				}
				Console.WriteLine("[server] " + context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery + " " + status);
			}
		}

		static int Answer(HttpListenerRequest request, HttpListenerResponse response)
		{
			string[] parts = request.Url.AbsolutePath.Trim('/').Split('/');
			string body = null;
			if (request.HttpMethod == "POST")
			{
				using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
				{
					body = reader.ReadToEnd();
				}
			}

			// Facebook avatar: /fb/<id>/picture
			if (parts.Length == 3 && parts[0] == "fb" && parts[2] == "picture")
			{
				return Reply(response, 200, "image/png", s_BlankPng);
			}

			// FFSync log-in: /login?access_token=..&fid=..&app_id=..
			if (parts.Length == 1 && parts[0] == "login")
			{
				string fid = request.QueryString["fid"];
				return string.IsNullOrEmpty(fid) ? Reply(response, 400, "text/plain", Encoding.UTF8.GetBytes("no fid"))
					: Json(response, FFSyncStore.Login(fid));
			}

			// FFSync friends: POST /<schema>/_all_docs  {"keys":[ids]}
			if (body != null && parts.Length == 2 && parts[1] == "_all_docs")
			{
				return Json(response, FFSyncStore.GetDocs(body));
			}

			// FFSync upload: POST /<schema>/_design/main/_update/<handler>/<id>  (the player's document)
			if (body != null && parts.Length == 6 && parts[1] == "_design" && parts[3] == "_update")
			{
				string answer = FFSyncStore.Put(Uri.UnescapeDataString(parts[5]), body);
				return answer == null ? Reply(response, 400, "text/plain", Encoding.UTF8.GetBytes("bad document")) : Json(response, answer);
			}

			// CDN: a file under the cdn folder
			string file = Path.GetFullPath(Path.Combine(s_CdnFolder, Uri.UnescapeDataString(request.Url.AbsolutePath).TrimStart('/')));
			if (request.HttpMethod == "GET" && file.StartsWith(s_CdnFolder + Path.DirectorySeparatorChar) && File.Exists(file))
			{
				string type = file.EndsWith(".json") ? "application/json" : file.EndsWith(".xml") ? "text/xml" : "application/octet-stream";
				return Reply(response, 200, type, File.ReadAllBytes(file));
			}
			return Reply(response, 404, "text/plain", Encoding.UTF8.GetBytes("not found"));
		}

		static int Json(HttpListenerResponse response, string json)
		{
			return Reply(response, 200, "application/json", Encoding.UTF8.GetBytes(json));
		}

		static int Reply(HttpListenerResponse response, int status, string type, byte[] data)
		{
			response.StatusCode = status;
			response.ContentType = type;
			response.ContentLength64 = data.Length;
			response.KeepAlive = false;	// no connection outlives a restart of the server
			response.OutputStream.Write(data, 0, data.Length);
			response.Close();
			return status;
		}
	}
}
