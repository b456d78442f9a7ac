using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using UnityEngine;
using Xunit;

/// <summary>A fresh app and a game server stand-in of its own on a free loopback port, the game pointed at it
/// (started by the test class or the test).</summary>
public abstract class OnlineTestEnv : TestEnv
{
	protected readonly GameServer.Server server;
	protected readonly StringWriter serverLog = new StringWriter();
	protected static readonly HttpClient http = new HttpClient();

	protected OnlineTestEnv()
	{
		server = new GameServer.Server(FreePort());
		server.Log = TextWriter.Synchronized(serverLog);
		Environment.SetEnvironmentVariable("GAME_SERVER_URL", server.BaseUrl);
	}

	public override void Dispose()
	{
		server.Stop();
		Environment.SetEnvironmentVariable("GAME_SERVER_URL", null);
		Environment.SetEnvironmentVariable("GAME_DEVICE_ID", null);
		Environment.SetEnvironmentVariable("GAME_FB_USER", null);
		Environment.SetEnvironmentVariable("GAME_FB_FRIENDS", null);
		base.Dispose();
	}

	static int FreePort()
	{
		TcpListener l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		int port = ((IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		return port;
	}

	/// <summary>From the menu: online, register by device, type the nickname.</summary>
	protected static void OpenNickPage(Example.Host host, string nick)
	{
		Func<string, bool> shown = name => GameObject.Find(name) != null;
		host.Tap("Online");
		Assert.True(Engine.RunUntil(() => shown("RegisterDevice") && InteractableElement.IsInteractionAllowed(), 5f, 2), "no register popup");
		host.Tap("RegisterDevice");
		Assert.True(Engine.RunUntil(() => shown("ChangeNick") && !shown("ChoicePage") && InteractableElement.IsInteractionAllowed(), 5f, 2), "no nickname page");
		host.Tap("ChangeNick");
		host.Command("type " + nick);
	}

	/// <summary>The hub asks the server again only 10 s of the real clock after it last did (the user check, the pull-down's
	/// refresh): both become long ago, so that its next refresh asks.</summary>
	protected static void HubAskedLongAgo()
	{
		PPS.DeleteKey(PPS.LastHubRefresh);
		typeof(UserProfile).GetField("onlineCheckedSecondsAgo", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(UnityEngine.Object.FindObjectOfType<UserProfile>(), 0);
	}

	/// <summary>The endpoints the server answered, in order ("CheckUser.php -> 200").</summary>
	protected string[] Calls() { return serverLog.ToString().Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries); }

	/// <summary>A raw call to the stand-in as the client makes it: (status, body).</summary>
	protected Tuple<int, string> Post(string endpoint, string body)
	{
		HttpResponseMessage r = http.PostAsync(server.BaseUrl + endpoint + ".php", new StringContent(body, Encoding.UTF8, "application/x-www-form-urlencoded")).Result;
		return Tuple.Create((int)r.StatusCode, r.Content.ReadAsStringAsync().Result);
	}
}
