// Stand-in for the game's friends server (the web script at SocialManager's apiUrl): a local HTTP server on this
// machine. It takes the form field "data", a RequestData in JSON: SAVE keeps each player's locations in the store,
// persistentDataPath/friends/<connection>/<connectionId>.txt (one location id a line); LOAD answers a ResponseData
// with the locations that the store holds for the players asked.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

public static class FriendsServer
{
	static HttpListener s_Listener;
	static string s_Url;

	/// <summary>The store: a folder for each connection code, a file for each id.</summary>
	static string Folder
	{
		get { return Path.Combine(Application.persistentDataPath, "friends"); }
	}

	/// <summary>Starts the server on a free port of host, once a run; its url.</summary>
	public static string Start(string host)
	{
		if (s_Listener != null)
			return s_Url;
		TcpListener free = new TcpListener(IPAddress.Loopback, 0);
		free.Start();
		int port = ((IPEndPoint)free.LocalEndpoint).Port;
		free.Stop();
		s_Url = "http://" + host + ":" + port + "/";
		s_Listener = new HttpListener();
		s_Listener.Prefixes.Add(s_Url);
		s_Listener.Start();
		HttpListener listener = s_Listener;
		Task.Run(() => Serve(listener));
		return s_Url;
	}

	/// <summary>Answers the requests one at a time, on the thread pool.</summary>
	static async Task Serve(HttpListener listener)
	{
		while (listener.IsListening)
		{
			HttpListenerContext c;
			try { c = await listener.GetContextAsync(); } catch (Exception) { return; }
			string reply;
			try
			{
				string body;
				using (StreamReader r = new StreamReader(c.Request.InputStream, Encoding.UTF8))
					body = r.ReadToEnd();
				reply = Answer(HttpUtility.ParseQueryString(body)["data"]);
			}
			catch (Exception e) { reply = Reply(1, e.Message, new JArray()); }
			byte[] bytes = Encoding.UTF8.GetBytes(reply);
			c.Response.ContentType = "application/json";
			c.Response.OutputStream.Write(bytes, 0, bytes.Length);
			c.Response.Close();
		}
	}

	static string Answer(string data)
	{
		JObject request = JObject.Parse(data ?? "{}");
		string command = (string)request["command"];
		if (command != "SAVE" && command != "LOAD")
			return Reply(1, "unknown command " + command, new JArray());
		JArray players = new JArray();
		foreach (JObject player in (request["players"] as JArray) ?? new JArray())
		{
			string file = Path.Combine(Folder, (int)player["connection"] + "", (string)player["connectionId"] + ".txt");
			if (command == "SAVE")
			{
				Directory.CreateDirectory(Path.GetDirectoryName(file));
				File.WriteAllLines(file, player["locations"].ToObject<string[]>() ?? new string[0]);
			}
			else if (File.Exists(file))
			{
				List<string> locations = new List<string>();
				foreach (string line in File.ReadAllLines(file))
					if (line.Trim().Length > 0)
						locations.Add(line.Trim());
				player["locations"] = new JArray(locations.ToArray());
				players.Add(player);
			}
		}
		return Reply(0, "", players);
	}

	static string Reply(int error, string description, JArray players)
	{
		return new JObject { { "error", error }, { "description", description }, { "players", players } }.ToString(Formatting.None);
	}
}
