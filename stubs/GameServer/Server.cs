// Stand-in for the game's PHP server: keeps users, JWTs, global pictures, coop games, friend
// requests, reports and emotions in memory and answers the client's "<Name>.php" posts (body
// "k=v&k=v", values not URL-encoded) with "key;value;" text and the status codes its callers
// switch on (OnlineData*.cs, UserProfile.cs). Every answer comes from this state.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace GameServer
{
	public class Server
	{
		const int GuessesPerUpload = 3; // the client's default run of global triples (OnlineModi)

		public string BaseUrl { get; private set; }
		public TimeSpan TokenLifetime = TimeSpan.FromHours(1);
		public TextWriter Log;

		readonly object gate = new object();
		readonly byte[] key = RandomNumberGenerator.GetBytes(32);
		readonly List<User> users = new List<User>();
		readonly List<Pic> pics = new List<Pic>();
		readonly List<Coop> coops = new List<Coop>();
		readonly List<FriendReq> requests = new List<FriendReq>();
		readonly Dictionary<string, Func<Form, Reply>> open;
		readonly Dictionary<string, Func<User, Form, Reply>> authed;
		HttpListener listener;
		Thread loop;

		public Server(int port)
		{
			BaseUrl = "http://127.0.0.1:" + port + "/";
			open = new Dictionary<string, Func<Form, Reply>> {
				{ "RegisterUser", Register }, { "RegisterUser_Fake", Register }, { "Relogin", Relogin }, { "JWTRefresh", JwtRefresh } };
			authed = new Dictionary<string, Func<User, Form, Reply>> {
				{ "CheckUser", CheckUser }, { "UpdateFacebookAccess", UpdateFacebookAccess }, { "UpdateFacebookFriendsNew", UpdateFacebookFriends },
				{ "UpdatePush", UpdatePush }, { "TestPush", TestPush }, { "UpdateUserState", UpdateUserState },
				{ "CreateGlobal", CreateGlobal }, { "CreateAnotherGlobal", CreateAnotherGlobal }, { "GetGlobalTriple", GetGlobalTriple },
				{ "GetGlobalState", GlobalState }, { "VerifyGlobalState", GlobalState }, { "UpdateGlobalState", UpdateGlobalState },
				{ "PostEmotion", PostEmotion }, { "Report", Report }, { "RemoveBroken", RemoveBroken },
				{ "CreateCoopGame", CreateCoopGame }, { "GetCoopGame", GetCoopGame }, { "UpdateCoop", UpdateCoop },
				{ "UpdateCoopGameFinished", UpdateCoopGameFinished }, { "DeleteCoop", DeleteCoop },
				{ "AskForCoopRevenge", AskForCoopRevenge }, { "ResetCoopForRevenge", ResetCoopForRevenge },
				{ "SearchNick", SearchNick }, { "RequestFriendship", RequestFriendship },
				{ "RequestCoopGameFriendship", RequestCoopGameFriendship }, { "UpdateFriendship", UpdateFriendship } };
		}

		public void Start()
		{
			listener = new HttpListener();
			listener.Prefixes.Add(BaseUrl);
			listener.Start();
			loop = new Thread(Serve) { IsBackground = true, Name = "GameServer" };
			loop.Start();
		}

		public void Stop()
		{
			HttpListener l = listener;
			listener = null;
			if (l == null)
				return;
			l.Stop();
			l.Close();
			loop.Join(2000);
		}

		void Serve()
		{
			while (true) {
				HttpListenerContext ctx;
				try { ctx = listener.GetContext(); }
				catch (Exception) { return; } // stopped
				Reply r;
				string name = ctx.Request.Url.AbsolutePath.Trim('/');
				try {
					string body;
					using (StreamReader sr = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
						body = sr.ReadToEnd();
					lock (gate)
						r = Handle(name, new Form(body));
				} catch (Exception e) {
					r = new Reply(500, e.GetType().Name);
				}
				if (Log != null)
					Log.WriteLine(name + " -> " + r.Code);
				try {
					byte[] b = Encoding.UTF8.GetBytes(r.Body);
					ctx.Response.StatusCode = r.Code;
					ctx.Response.ContentType = "text/plain; charset=utf-8";
					ctx.Response.ContentLength64 = b.Length;
					ctx.Response.OutputStream.Write(b, 0, b.Length);
					ctx.Response.Close();
				} catch (Exception) { } // client went away
			}
		}

		Reply Handle(string name, Form f)
		{
			if (!name.EndsWith(".php"))
				return new Reply(404, "unknown endpoint");
			name = name.Substring(0, name.Length - 4);
			Func<Form, Reply> o;
			if (open.TryGetValue(name, out o))
				return o(f);
			Func<User, Form, Reply> a;
			if (!authed.TryGetValue(name, out a))
				return new Reply(404, "unknown endpoint");
			User u = Auth(f["postJWT"]);
			if (u == null)
				return new Reply(401, "token unknown or expired");
			return a(u, f);
		}

		// ---- accounts and tokens ----

		Reply Register(Form f)
		{
			string nick = f["postNickname"], id = f["postFbId"];
			if (!ValidNick(nick) || string.IsNullOrEmpty(id))
				return new Reply(405, "nickname or id missing or not allowed");
			if (BySocial(id) != null)
				return new Reply(202, ""); // account exists for this id: the client logs in again
			if (ByNick(nick) != null)
				return new Reply(412, "nickname taken");
			User u = new User { Nick = nick, Social = id.StartsWith("dv") ? id : "fb" + id, Device = f["postUserDevice"] ?? "", Version = f["postUserVersion"] ?? "" };
			users.Add(u);
			return Ok(Kv("jwtoken", Issue(u)));
		}

		Reply Relogin(Form f)
		{
			User u = BySocial(f["postFbId"]);
			if (u == null)
				return new Reply(409, "no account for this id");
			u.Device = f["postUserDevice"] ?? u.Device;
			u.Version = f["postUserVersion"] ?? u.Version;
			return Ok(Kv("_id", u.Nick, "jwtoken", Issue(u)));
		}

		Reply JwtRefresh(Form f)
		{
			User u = BySocial(f["postFbId"]);
			if (u == null)
				return new Reply(412, "id not registered");
			string nick = f["postNickname"];
			if (!string.IsNullOrEmpty(nick) && !Same(nick, u.Nick))
				return new Reply(409, "nickname belongs to another account");
			return Ok(Kv("jwtoken", Issue(u)));
		}

		string Issue(User u)
		{
			long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds(), exp = now + (long)TokenLifetime.TotalSeconds;
			string head = B64(Encoding.UTF8.GetBytes("{\"alg\":\"HS256\",\"typ\":\"JWT\"}"));
			string claims = B64(JsonSerializer.SerializeToUtf8Bytes(new { sub = u.Nick, iat = now, exp = exp, jti = NewId() }));
			u.Token = head + "." + claims + "." + B64(HMACSHA256.HashData(key, Encoding.ASCII.GetBytes(head + "." + claims)));
			u.TokenExpires = DateTime.UtcNow + TokenLifetime;
			return u.Token; // the one valid token of this user; an earlier one is now old
		}

		User Auth(string token)
		{
			if (string.IsNullOrEmpty(token))
				return null;
			if (token.StartsWith("Bearer "))
				token = token.Substring(7);
			User u = users.Find(x => x.Token == token);
			return u != null && DateTime.UtcNow < u.TokenExpires ? u : null;
		}

		Reply CheckUser(User u, Form f)
		{
			u.Version = f["postUserVersion"] ?? u.Version;
			return Ok(Record(u));
		}

		// The user record UserProfile.SetUserData reads: profile (m), game data (g), friends (n),
		// coop games (c), global game (o), friend requests (ff).
		string Record(User u)
		{
			List<object> r = new List<object> { "_id", u.Nick, "m", 1, "b", u.Social };
			if (u.Fb != null)
				r.AddRange(new object[] { "fa", u.Fb });
			r.AddRange(new object[] { "g", 1, "v", u.Version, "d", u.Device, "x", Xp(u), "r", 0 }); // never premium (UpdateUserState)
			if (u.Push != null) // only once UpdatePush set it: an empty token means push was declined
				r.AddRange(new object[] { "y", u.Push, "p", u.PushType });
			r.AddRange(new object[] { "re", u.GotReported, "er", u.DidReport, "n", u.Friends.Count });
			for (int i = 0; i < u.Friends.Count; i++)
				r.AddRange(new object[] { i, u.Friends[i] });
			List<Coop> mine = coops.FindAll(c => Idx(c, u) >= 0);
			r.AddRange(new object[] { "c", mine.Count });
			foreach (Coop c in mine) {
				int v = Idx(c, u);
				int s = c.Finished ? (c.Turn == v ? -1 : 2) : (c.Turn == v ? 1 : 0);
				r.AddRange(new object[] { "i", c.Id, "s", s, "f", c.Nick[1 - v], "l", c.Lvl, "em", c.Emo[v] });
			}
			Pic own = FindPic(u.GlobalUid);
			if (own != null) {
				r.AddRange(new object[] { "o", 1, "q", own.Id, "t", u.ToGuess.Count(id => Servable(FindPic(id), u)),
					"z", own.Guesses.Count > 0 ? own.Guesses[0] : -1, "u", own.Guesses.Count(g => g == own.Correct), "j", own.Emotions.Count });
				foreach (int e in own.Emotions)
					r.AddRange(new object[] { e, 1 });
			}
			List<object> fr = new List<object>();
			foreach (FriendReq q in requests) {
				if (q.From == u.Nick)
					fr.AddRange(new object[] { "fi", q.To, "fs", q.State == 3 ? 2 : q.State }); // 0 pending, 2 denied, 4 accepted
				else if (q.To == u.Nick && q.State != 4)
					fr.AddRange(new object[] { "fi", q.From, "fs", q.State == 0 ? 1 : 3 }); // 1 asks us, 3 denied by us
			}
			r.AddRange(new object[] { "ff", fr.Count / 4 });
			r.AddRange(fr);
			return Kv(r.ToArray());
		}

		// XP as the client awards it: 5 a right global guess, 10 when a stranger's first guess of our
		// picture is right, 20 a won coop game. The client counts each award itself when it shows it
		// and sends no XP, and each record's "x" replaces its count, so "x" holds an award only once
		// the client has counted it: a right guess at once; our picture's 10 from our next upload on
		// (the replay that counts it comes first; the client reports no replay, so a record read
		// between the two lacks it); a coop win after the finisher's reply to UpdateCoopGameFinished,
		// and for the friend once the end is no longer to be seen (the game reset or deleted). The
		// client derives the level from it.
		int Xp(User u)
		{
			int unseenWins = coops.Count(c => c.Won && c.Finished && c.Turn == Idx(c, u));
			return 5 * u.RightGuesses + 10 * u.OwnGuessedRight + 20 * (u.CoopWins - unseenWins);
		}

		Reply UpdateFacebookAccess(User u, Form f)
		{
			string id = f["postFbId"];
			if (string.IsNullOrEmpty(id))
				return new Reply(405, "id missing");
			User other = BySocial(id);
			if (other != null && other != u)
				return new Reply(405, "id used by another account");
			if (u.Social != "fb" + id)
				u.Fb = id;
			return Ok("");
		}

		Reply UpdateFacebookFriends(User u, Form f)
		{
			StringBuilder sb = new StringBuilder();
			foreach (string id in f.All("postUpdFbFriendIDS[]").Distinct()) {
				User w = id.StartsWith("dv") ? null : BySocial(id);
				if (w != null && w != u)
					sb.Append(Kv(w.Nick, id));
			}
			return Ok(sb.ToString());
		}

		Reply UpdatePush(User u, Form f)
		{
			u.Push = f["postPushToken"] ?? "";
			int.TryParse(f["postDeviceType"], out u.PushType);
			return Ok("");
		}

		Reply TestPush(User u, Form f)
		{
			string token = f["pushID"];
			if (string.IsNullOrEmpty(token))
				return new Reply(405, "no push id");
			return Ok("");
		}

		// The client's report of a purchase: with no receipt to check, the stand-in stores no premium.
		Reply UpdateUserState(User u, Form f)
		{
			if (!Same(f["postNickname"], u.Nick))
				return new Reply(406, "nickname does not match the token");
			return Ok("");
		}

		// ---- global game ----

		Reply CreateGlobal(User u, Form f)
		{
			int triple, correct;
			string pic = f["postPicBytes"];
			if (!int.TryParse(f["postTripleId"], out triple) || !int.TryParse(f["postCorrect"], out correct) || !IsBase64(pic))
				return new Reply(417, "triple or picture missing");
			return NewGlobal(u, new Pic { Triple = triple, Correct = correct, Bytes = pic });
		}

		// Asked for instead of CreateGlobal by a client reported too often: the upload is kept
		// from everyone else, the round goes on as usual.
		Reply CreateAnotherGlobal(User u, Form f)
		{
			int correct;
			int.TryParse(f["postCorrect"], out correct);
			return NewGlobal(u, new Pic { Correct = correct, Hidden = true });
		}

		Reply NewGlobal(User u, Pic p)
		{
			Pic old = FindPic(u.GlobalUid);
			if (old != null && old.Guesses.Count > 0 && old.Guesses[0] == old.Correct)
				u.OwnGuessedRight++;
			p.Id = NewId();
			p.Owner = u.Nick;
			pics.Add(p);
			u.GlobalUid = p.Id;
			return Ok(Kv("q", p.Id) + Pick(u, GuessesPerUpload));
		}

		Reply GetGlobalTriple(User u, Form f)
		{
			int n;
			if (!int.TryParse(f["postGlobalTriplesWeWant"], out n) || n < 1)
				n = GuessesPerUpload;
			return Ok(Pick(u, Math.Min(n, 10)));
		}

		// Pictures of others this user has not guessed or reported yet, those handed out before
		// first, then the newest; they become the ones to guess ("t" of the record).
		string Pick(User u, int n)
		{
			List<Pic> list = u.ToGuess.Select(FindPic).Where(p => Servable(p, u)).ToList();
			for (int i = pics.Count - 1; i >= 0 && list.Count < n; i--)
				if (Servable(pics[i], u) && !list.Contains(pics[i]))
					list.Add(pics[i]);
			list = list.Take(n).ToList();
			u.ToGuess = list.Select(p => p.Id).ToList();
			StringBuilder sb = new StringBuilder();
			foreach (Pic p in list)
				sb.Append(Kv("_id", 0, "oid", p.Id, "u", p.Owner, "t", p.Triple, "c", p.Correct, "p", p.Bytes, "s", 1));
			return sb.ToString();
		}

		Reply GlobalState(User u, Form f)
		{
			Pic own = FindPic(u.GlobalUid);
			if (own == null)
				return new Reply(405, "nothing uploaded yet");
			return Ok(Kv("z", own.Guesses.Count > 0 ? own.Guesses[0] : -1));
		}

		Reply UpdateGlobalState(User u, Form f)
		{
			if (u.GlobalUid == null)
				return new Reply(405, "nothing uploaded yet");
			for (int n = 1; f["postTripleId" + n] != null; n++) {
				string id = f["postTripleId" + n];
				Pic p = FindPic(id);
				int g;
				u.ToGuess.Remove(id);
				if (p == null || p.Owner == u.Nick || !int.TryParse(f["postGuessed" + n], out g) || !u.Seen.Add(id))
					continue; // unknown, own, reported or already guessed
				p.Guesses.Add(g);
				if (f["postCorrect" + n] == "1")
					u.RightGuesses++;
			}
			return Ok("");
		}

		Reply PostEmotion(User u, Form f)
		{
			if (ByNick(f["postCoopFriendNick"]) == null)
				return new Reply(406, "no such user");
			Pic p = FindPic(f["postTripleId"]);
			int e;
			if (p == null || !int.TryParse(f["postEmotion"], out e) || e < 0)
				return new Reply(405, "picture or emotion missing");
			p.Emotions.Add(e);
			return Ok("");
		}

		Reply Report(User u, Form f)
		{
			User w = ByNick(f["postReportUser"]);
			if (w == null)
				return new Reply(406, "no such user");
			Pic p = FindPic(f["postGlobalUID"]);
			if (p == null || p.Owner != w.Nick)
				return new Reply(405, "no such picture of that user");
			if (p.ReportedBy.Add(u.Nick)) {
				u.DidReport++;
				w.GotReported++;
			}
			u.Seen.Add(p.Id);
			u.ToGuess.Remove(p.Id);
			return Ok("");
		}

		Reply RemoveBroken(User u, Form f)
		{
			Pic p = FindPic(f["postGlobalUID"]);
			if (p == null)
				return new Reply(406, "no such picture");
			p.Hidden = true;
			return Ok("");
		}

		// ---- coop games: Nick[0] created the game and mimics first; a round ends with the
		// other player's upload. Turn is the index of the player who acts next. ----

		Reply CreateCoopGame(User u, Form f)
		{
			string nick = f["postCoopFriendNick"];
			if (string.IsNullOrEmpty(nick))
				return new Reply(405, "friend missing");
			User w = ByNick(nick);
			if (w == null || w == u)
				return new Reply(406, "no such friend");
			if (coops.Exists(c => Idx(c, u) >= 0 && Idx(c, w) >= 0))
				return new Reply(417, "a game with this friend exists");
			Coop g = new Coop { Id = NewId(), Nick = new[] { u.Nick, w.Nick } };
			coops.Add(g);
			return Ok("i;" + g.Id); // the client takes what follows the last ';'
		}

		Reply GetCoopGame(User u, Form f)
		{
			Coop c = CoopOf(u, f);
			if (c == null)
				return new Reply(405, "no such coop game of this user");
			List<object> r = new List<object> { "u", c.Nick[0] };
			foreach (Side s in c.Side)
				r.AddRange(new object[] { "t", s.T, "c", s.C, "g", s.G, "p", s.P });
			return Ok(Kv(r.ToArray()));
		}

		Reply UpdateCoop(User u, Form f)
		{
			Coop c = CoopOf(u, f);
			if (c == null)
				return new Reply(405, "no such coop game of this user");
			int me = Idx(c, u), other = 1 - me, triple, correct, guessed, emotion;
			if (c.Finished)
				return new Reply(406, "game is finished");
			if (c.Turn != me)
				return new Reply(417, "not this user's turn");
			string pic = f["postPicBytes"];
			if (!int.TryParse(f["postTripleId"], out triple) || !int.TryParse(f["postCorrect"], out correct) || !IsBase64(pic))
				return new Reply(405, "triple or picture missing");
			if (int.TryParse(f["postGuessed"], out guessed) && c.Side[other].T != "-1")
				c.Side[other].G = guessed.ToString();
			c.Emo[other] = int.TryParse(f["postEmotion"], out emotion) ? emotion : -1;
			c.Emo[me] = -1;
			c.Side[me] = new Side { T = triple.ToString(), C = correct.ToString(), P = pic };
			if (me == 1)
				c.Lvl++;
			c.Turn = other;
			return Ok(Record(u));
		}

		Reply UpdateCoopGameFinished(User u, Form f)
		{
			Coop c = CoopOf(u, f);
			if (c == null || c.Finished || c.Turn != Idx(c, u))
				return new Reply(405, "no running coop game of this user to finish");
			int other = 1 - Idx(c, u), guessed;
			if (int.TryParse(f["postGuessed"], out guessed) && c.Side[other].T != "-1")
				c.Side[other].G = guessed.ToString();
			c.Finished = true;
			c.Reset = false;
			c.Turn = other; // the friend sees the end from the summary
			User w = ByNick(c.Nick[other]);
			Reply r = Ok(Record(u)); // the client adds the win itself on the triumph screen
			if (f["postCorrect1"] == "1") {
				c.Won = true;
				u.CoopWins++;
				if (w != null)
					w.CoopWins++;
			}
			return r;
		}

		Reply DeleteCoop(User u, Form f)
		{
			Coop c = CoopOf(u, f);
			if (c == null)
				return new Reply(405, "no such coop game of this user");
			coops.Remove(c);
			return Ok(Record(u));
		}

		Reply AskForCoopRevenge(User u, Form f)
		{
			Coop c = CoopOf(u, f);
			if (c == null)
				return new Reply(405, "no such coop game of this user");
			if (c.Finished)
				return Ok(""); // may be reset for a revenge
			return new Reply(c.Reset ? 201 : 202, ""); // revenge already running : game still on
		}

		// The caller starts the revenge and becomes the creator who mimics first.
		Reply ResetCoopForRevenge(User u, Form f)
		{
			Coop c = CoopOf(u, f);
			if (c == null || !c.Finished)
				return new Reply(405, "no finished coop game of this user");
			c.Nick = new[] { u.Nick, c.Nick[1 - Idx(c, u)] };
			c.Side = new[] { new Side(), new Side() };
			c.Emo = new[] { -1, -1 };
			c.Lvl = 1;
			c.Turn = 0;
			c.Finished = false;
			c.Won = false;
			c.Reset = true;
			return Ok("");
		}

		// ---- friends ----

		Reply SearchNick(User u, Form f)
		{
			string nick = f["postFriendRequestIDs"];
			if (string.IsNullOrEmpty(nick))
				return new Reply(405, "nickname missing");
			User w = ByNick(nick);
			if (w == null)
				return new Reply(202, ""); // searched, nobody found
			// nick and social id: the Facebook id as Facebook gives it, else the device id ("dv...")
			return Ok(Kv(w.Nick, w.Fb ?? (w.Social.StartsWith("fb") ? w.Social.Substring(2) : w.Social)));
		}

		Reply RequestFriendship(User u, Form f)
		{
			User w;
			Reply bad = FriendCheck(u, f, out w);
			if (bad != null)
				return bad;
			FriendReq mine = requests.Find(q => q.From == u.Nick && q.To == w.Nick), theirs = requests.Find(q => q.From == w.Nick && q.To == u.Nick);
			if (mine != null && (mine.State == 0 || mine.State == 3))
				return new Reply(417, "request exists");
			if (theirs != null && theirs.State == 0) { // they asked us already
				theirs.State = 4;
				Befriend(u, w);
				return Ok("");
			}
			if (mine == null)
				requests.Add(mine = new FriendReq { From = u.Nick, To = w.Nick });
			mine.State = 0;
			return Ok("");
		}

		Reply RequestCoopGameFriendship(User u, Form f)
		{
			User w;
			Reply bad = FriendCheck(u, f, out w);
			if (bad != null)
				return bad;
			Befriend(u, w);
			foreach (FriendReq q in requests)
				if (q.State == 0 && (q.From == u.Nick && q.To == w.Nick || q.From == w.Nick && q.To == u.Nick))
					q.State = 4;
			return Ok("");
		}

		Reply FriendCheck(User u, Form f, out User w)
		{
			string nick = f["postCoopFriendNick"];
			w = string.IsNullOrEmpty(nick) ? null : ByNick(nick);
			if (string.IsNullOrEmpty(nick))
				return new Reply(405, "nickname missing");
			if (w == null)
				return new Reply(406, "no such user");
			if (w == u)
				return new Reply(409, "that is this user");
			if (u.Friends.Contains(w.Nick))
				return new Reply(417, "already friends");
			return null;
		}

		Reply UpdateFriendship(User u, Form f)
		{
			string nick = f["postFriendRequestIDs"];
			int state;
			FriendReq q = requests.Find(x => x.State == 0 && x.To == u.Nick && Same(x.From, nick));
			if (q == null || !int.TryParse(f["postFriendRequestStates"], out state) || state < 2 || state > 4)
				return new Reply(405, "no open request from that user or state not allowed");
			q.State = state; // 2 denied, 3 blocked, 4 accepted
			if (state == 4)
				Befriend(u, ByNick(q.From));
			return Ok("");
		}

		static void Befriend(User a, User b)
		{
			if (!a.Friends.Contains(b.Nick))
				a.Friends.Add(b.Nick);
			if (!b.Friends.Contains(a.Nick))
				b.Friends.Add(a.Nick);
		}

		// ---- helpers ----

		User ByNick(string nick) { return nick == null ? null : users.Find(x => Same(x.Nick, nick)); }

		// postFbId is a Facebook id as Facebook gives it, or "dv" + device id.
		User BySocial(string id)
		{
			if (string.IsNullOrEmpty(id))
				return null;
			if (id.StartsWith("dv"))
				return users.Find(x => x.Social == id);
			return users.Find(x => x.Social == "fb" + id || x.Fb == id);
		}

		Pic FindPic(string id) { return id == null ? null : pics.Find(p => p.Id == id); }

		static bool Servable(Pic p, User u) { return p != null && !p.Hidden && p.Owner != u.Nick && !u.Seen.Contains(p.Id); }

		Coop CoopOf(User u, Form f) { string id = f["postCoopId"]; return coops.Find(c => c.Id == id && Idx(c, u) >= 0); }

		static int Idx(Coop c, User u) { return c.Nick[0] == u.Nick ? 0 : c.Nick[1] == u.Nick ? 1 : -1; }

		static bool Same(string a, string b) { return string.Equals(a, b, StringComparison.OrdinalIgnoreCase); }

		// The reply format and the client's parsing forbid ';', '&', '=' and the keys it reacts to.
		static bool ValidNick(string nick)
		{
			return nick != null && nick.Length >= 2 && nick.Length <= 20 && nick.IndexOfAny(new[] { ';', '&', '=' }) < 0
				&& !new[] { "svrmsg", "svrmsgv", "uuu" }.Contains(nick.ToLowerInvariant());
		}

		static bool IsBase64(string s)
		{
			return !string.IsNullOrEmpty(s) && s.Length % 4 == 0 && Convert.TryFromBase64String(s, new byte[s.Length], out int _);
		}

		static string Kv(params object[] items)
		{
			StringBuilder sb = new StringBuilder();
			foreach (object o in items)
				sb.Append(o).Append(';');
			return sb.ToString();
		}

		static Reply Ok(string body) { return new Reply(200, body); }

		static string NewId() { return Convert.ToHexString(RandomNumberGenerator.GetBytes(12)).ToLowerInvariant(); }

		static string B64(byte[] b) { return Convert.ToBase64String(b).TrimEnd('=').Replace('+', '-').Replace('/', '_'); }

		// ---- state and wire types ----

		class User
		{
			public string Nick, Social, Fb, Device, Version, Push, Token, GlobalUid;
			public DateTime TokenExpires;
			public int PushType, DidReport, GotReported, RightGuesses, OwnGuessedRight, CoopWins;
			public List<string> ToGuess = new List<string>(), Friends = new List<string>();
			public HashSet<string> Seen = new HashSet<string>();
		}

		class Pic
		{
			public string Id, Owner, Bytes;
			public int Triple, Correct;
			public bool Hidden;
			public List<int> Guesses = new List<int>(), Emotions = new List<int>();
			public HashSet<string> ReportedBy = new HashSet<string>();
		}

		class Side { public string T = "-1", C = "-1", G = "-1", P = "-1"; }

		class Coop
		{
			public string Id;
			public string[] Nick;
			public Side[] Side = { new Side(), new Side() };
			public int[] Emo = { -1, -1 }; // emotion each player gets shown with the friend's guess
			public int Lvl = 1, Turn;
			public bool Finished, Won, Reset;
		}

		class FriendReq { public string From, To; public int State; } // 0 pending, 2 denied, 3 blocked, 4 accepted

		class Reply
		{
			public int Code;
			public string Body;
			public Reply(int code, string body) { Code = code; Body = body; }
		}

		// The raw body: split on '&', then on the first '='; values are taken as they are.
		class Form
		{
			readonly List<KeyValuePair<string, string>> pairs = new List<KeyValuePair<string, string>>();

			public Form(string body)
			{
				foreach (string part in body.Split('&')) {
					int eq = part.IndexOf('=');
					if (eq > 0)
						pairs.Add(new KeyValuePair<string, string>(part.Substring(0, eq), part.Substring(eq + 1)));
				}
			}

			public string this[string key] { get { foreach (KeyValuePair<string, string> p in pairs) if (p.Key == key) return p.Value; return null; } }

			public IEnumerable<string> All(string key) { return pairs.Where(p => p.Key == key).Select(p => p.Value); }
		}
	}
}
