// Stand-in for the game's HTTP server (not available here): serves one player on 127.0.0.1, seeded from player.json.
using System.Net;
using System.Net.Sockets;
using System.Text;
using LitJson;

public class GameServer : IDisposable
{
	public JsonData State;
	readonly object gate = new object();
	readonly Dictionary<string, Order> orders = new Dictionary<string, Order>();
	readonly HashSet<string> paid = new HashSet<string>();
	HttpListener listener;
	string authKey;
	int orderCount;
	int boxCursor;

	class Order
	{
		public string ProductID;
		public bool Credited;
	}

	class Refusal : Exception
	{
		public readonly int Status;

		public Refusal(int status, string message) : base(message)
		{
			Status = status;
		}
	}

	public GameServer(string seedPath = null)
	{
		State = JsonMapper.ToObject(File.ReadAllText(seedPath ?? Path.Combine(AppContext.BaseDirectory, "player.json")));
	}

	static void Main(string[] args)
	{
		using GameServer server = new GameServer();
		int i = Array.IndexOf(args, "--port");
		Console.WriteLine("Game server on " + server.Start(i >= 0 ? int.Parse(args[i + 1]) : 0));
		Console.ReadLine();
	}

	public string Start(int port = 0)
	{
		if (port == 0)
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
		}
		string url = "http://127.0.0.1:" + port + "/";
		listener = new HttpListener();
		listener.Prefixes.Add(url);
		listener.Start();
		new Thread(Serve) { IsBackground = true }.Start();
		return url;
	}

	// An order id may be marked paid before the order is issued.
	public void MarkPaid(string orderId)
	{
		lock (gate)
		{
			paid.Add(orderId);
		}
	}

	public void Dispose()
	{
		listener?.Close();
	}

	void Serve()
	{
		while (true)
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
			int status = 200;
			string body;
			try
			{
				string text = new StreamReader(context.Request.InputStream).ReadToEnd();
				JsonData request = JsonMapper.ToObject(text.Trim().Length == 0 ? "{}" : text);
				lock (gate)
				{
					body = Handle(context.Request.Url.AbsolutePath.Trim('/'), request);
				}
			}
			catch (Refusal refusal)
			{
				status = refusal.Status;
				body = refusal.Message;
			}
			catch (Exception e)
			{
				status = 400;
				body = e.Message;
			}
			byte[] bytes = Encoding.UTF8.GetBytes(body);
			context.Response.StatusCode = status;
			context.Response.ContentType = (body.StartsWith('{') || body.StartsWith('[') ? "application/json" : "text/plain") + "; charset=utf-8";
			context.Response.ContentLength64 = bytes.Length;
			context.Response.OutputStream.Write(bytes);
			context.Response.Close();
		}
	}

	string Handle(string name, JsonData request)
	{
		if (name != "login" && (authKey == null || Text(request, "authKey") != authKey))
		{
			throw new Refusal(401, "invalid auth key");
		}
		JsonData reply = new JsonData();
		switch (name)
		{
			case "login":
				authKey = Guid.NewGuid().ToString();
				reply["authKey"] = authKey;
				Copy(reply, "nickname", "level", "coins", "boxes", "tutorialStep");
				reply["inTutorial"] = (int)State["tutorialStep"] < (int)State["tutorialSteps"];
				return Json(Copy(reply, "inReview", "selectedHero", "heroes", "coinBundles", "gameConstantConfig"));
			case "inventory":
				return Json(Copy(reply, "coins", "boxes", "selectedHero", "heroes"));
			case "order":
				string productID = Text(request, "productID");
				if (Find(State["coinBundles"], "id", productID) < 0)
				{
					throw new Refusal(404, "unknown product");
				}
				string orderID = "ORD-" + ++orderCount;
				orders[orderID] = new Order { ProductID = productID };
				return orderID;
			case "validateAndroid":
			case "validateiOS":
				string paidID = Text(request, "orderID");
				if (!orders.TryGetValue(paidID, out Order order))
				{
					throw new Refusal(404, "unknown order");
				}
				if (!paid.Contains(paidID))
				{
					throw new Refusal(402, "payment not confirmed");
				}
				if (order.Credited)
				{
					throw new Refusal(409, "order already credited");
				}
				order.Credited = true;
				JsonData bundles = State["coinBundles"];
				State["coins"] = (int)State["coins"] + (int)bundles[Find(bundles, "id", order.ProductID)]["givingAmount"];
				return State["coins"].ToString();
			case "openBoxes":
				int count = Number(request, "count");
				int boxes = (int)State["boxes"];
				if (count < 1 || boxes < count)
				{
					throw new Refusal(400, boxes == 0 ? "no box left" : "not enough boxes");
				}
				State["boxes"] = boxes - count;
				reply.SetJsonType(JsonType.Array);
				JsonData table = State["boxRewards"];
				for (int i = 0; i < count; i++)
				{
					JsonData reward = table[boxCursor];
					boxCursor = (boxCursor + 1) % table.Count;
					Apply(reward, Sums());
					reply.Add(reward);
				}
				return Json(reply);
			case "selectHero":
				JsonData heroes = State["heroes"];
				int hero = Find(heroes, "heroID", Text(request, "heroID"));
				if (hero < 0)
				{
					throw new Refusal(404, "unknown hero");
				}
				if (!(bool)heroes[hero]["isPossessed"])
				{
					throw new Refusal(400, "hero not possessed");
				}
				State["selectedHero"] = heroes[hero]["heroID"].ToString();
				return "";
			case "tutorialStep":
				State["tutorialStep"] = Number(request, "step");
				return "";
			case "forceUpdateUrl":
				JsonData urls = State["forceUpdateUrls"];
				string channel = Text(request, "channel");
				channel = urls.ContainsKey(channel) ? channel : channel.Split('|')[0];
				if (!urls.ContainsKey(channel))
				{
					throw new Refusal(404, "unknown channel");
				}
				return urls[channel].ToString();
			case "mails":
				return Json(State["mails"]);
			case "mail":
				JsonData mail = State["mails"][Mail(request)];
				if ((int)mail["status"] == 1)
				{
					mail["status"] = 2;
				}
				return Json(mail);
			case "deleteMail":
				State["mails"].Remove(State["mails"][Mail(request)]);
				return "";
			case "deleteAllMails":
				State["mails"].Clear();
				return "";
			case "claimMail":
				JsonData claimed = State["mails"][Mail(request)];
				if (!Claimable(claimed))
				{
					throw new Refusal(400, "nothing to claim");
				}
				return Json(Claim(claimed, Sums()));
			case "claimAllMails":
				JsonData sums = Sums();
				JsonData mails = State["mails"];
				for (int i = 0; i < mails.Count; i++)
				{
					if (Claimable(mails[i]))
					{
						Claim(mails[i], sums);
					}
				}
				return Json(sums);
			default:
				throw new Refusal(404, "unknown request");
		}
	}

	static string Text(JsonData request, string key)
	{
		return request.ContainsKey(key) && request[key] != null ? request[key].ToString() : "";
	}

	static int Number(JsonData request, string key)
	{
		return int.Parse(Text(request, key));
	}

	static int Find(JsonData list, string key, string value)
	{
		for (int i = 0; i < list.Count; i++)
		{
			if (list[i][key].ToString() == value)
			{
				return i;
			}
		}
		return -1;
	}

	// JsonMapper.ToJson(object) returns a JsonData's cached text, which goes stale when a nested value changes; writing through a JsonWriter does not.
	static string Json(JsonData data)
	{
		JsonWriter writer = new JsonWriter();
		JsonMapper.ToJson(data, writer);
		return writer.ToString();
	}

	JsonData Copy(JsonData into, params string[] keys)
	{
		foreach (string key in keys)
		{
			into[key] = State[key];
		}
		return into;
	}

	int Mail(JsonData request)
	{
		int index = Find(State["mails"], "id", Text(request, "id"));
		if (index < 0)
		{
			throw new Refusal(404, "unknown mail");
		}
		return index;
	}

	static bool Claimable(JsonData mail)
	{
		return (int)mail["status"] != 3 && mail["attachments"].Count > 0;
	}

	static JsonData Sums()
	{
		return JsonMapper.ToObject("{\"coins\":0,\"boxes\":0,\"avatars\":[]}");
	}

	JsonData Claim(JsonData mail, JsonData sums)
	{
		JsonData attachments = mail["attachments"];
		for (int i = 0; i < attachments.Count; i++)
		{
			Apply(attachments[i], sums);
		}
		mail["status"] = 3;
		return sums;
	}

	void Apply(JsonData reward, JsonData sums)
	{
		string content = reward["content"].ToString();
		if ((int)reward["type"] == 2)
		{
			JsonData hero = State["heroes"][Find(State["heroes"], "heroID", content)];
			hero["isPossessed"] = true;
			hero["isNew"] = true;
			JsonData avatar = new JsonData();
			avatar["name"] = content;
			sums["avatars"].Add(avatar);
			return;
		}
		string key = (int)reward["type"] == 0 ? "coins" : "boxes";
		State[key] = (int)State[key] + int.Parse(content);
		sums[key] = (int)sums[key] + int.Parse(content);
	}
}
