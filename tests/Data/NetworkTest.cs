/*
 * Tests the game's networking layer against a loopback HTTP server. LocalServer answers each path
 * with a set status, JSON body and optional delay, and records every request with its body and
 * headers. Each test resets the engine, points GALVAREX_SERVER at that server and clears the
 * static WebRequest state, then calls Engine.Frame repeatedly through RunFramesUntil until the
 * asynchronous request is done. Dispose restores the variable and the timeout and stops the
 * server. The "Engine" collection keeps xunit from running these tests in parallel with others in
 * it, which the shared static state needs.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using HttpListener = System.Net.HttpListener;
using HttpListenerContext = System.Net.HttpListenerContext;
using IPAddress = System.Net.IPAddress;
using IPEndPoint = System.Net.IPEndPoint;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Galvarex.Game;
using Galvarex.Network;
using SelbeDex.Json;
using UnityEngine;
using Xunit;

namespace Galvarex.Tests.Data
{
	/// <summary>
	/// A small HTTP server on 127.0.0.1 standing in for the game server: each path answers with a
	/// status and a body after a delay, and every request is kept for the test to look at.
	/// </summary>
	internal sealed class LocalServer : IDisposable
	{
		/// <summary>
		/// One recorded request: the absolute path, the whole body as UTF-8 text, and the headers,
		/// which tests look up by name.
		/// </summary>
		public class Request
		{
			public string Path;
			public string Body;
			public NameValueLookup Headers;
		}

		public class NameValueLookup
		{
			private readonly System.Collections.Specialized.NameValueCollection m_Values;
			public NameValueLookup(System.Collections.Specialized.NameValueCollection i_Values) { m_Values = i_Values; }
			/// <summary>
			/// A header that was not sent gives null, because the NameValueCollection indexer
			/// returns null for a missing name.
			/// </summary>
			public string this[string i_Name] { get { return m_Values[i_Name]; } }
		}

		private readonly HttpListener m_Listener = new HttpListener();
		/// <summary>
		/// Keyed by absolute request path, with the value (status, body, delay in ms). It is
		/// concurrent because tests write it while pool threads read it.
		/// </summary>
		private readonly ConcurrentDictionary<string, (int, string, int)> m_Answers = new ConcurrentDictionary<string, (int, string, int)>();
		/// <summary>
		/// Filled from pool threads in the order Reply reaches Enqueue, so two requests that arrive
		/// close together can be recorded in either order.
		/// </summary>
		public readonly ConcurrentQueue<Request> Requests = new ConcurrentQueue<Request>();
		public string Url { get; }

		public LocalServer()
		{
			// Binding to port 0 lets the OS choose a free port. The port is read and then released
			// so that HttpListener can listen on it.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			Url = "http://127.0.0.1:" + port;
			// HttpListener accepts a prefix only if it ends with a slash.
			m_Listener.Prefixes.Add(Url + "/");
			m_Listener.Start();
			// A background thread does not keep the test process alive after the run.
			new Thread(Serve) { IsBackground = true }.Start();
		}

		public void Answer(string i_Path, int i_Status, string i_Body, int i_DelayMs = 0)
		{
			m_Answers[i_Path] = (i_Status, i_Body, i_DelayMs);
		}

		private void Serve()
		{
			while (m_Listener.IsListening)
			{
				HttpListenerContext context;
				// GetContext blocks until a request arrives. After Dispose stops the listener it
				// throws, and the return ends this thread.
				try { context = m_Listener.GetContext(); }
				catch (Exception) { return; }
				// Each reply runs on the thread pool, so a delayed answer does not hold back other
				// requests.
				ThreadPool.QueueUserWorkItem(_ => Reply(context));
			}
		}

		private void Reply(HttpListenerContext i_Context)
		{
			string body;
			using (var reader = new StreamReader(i_Context.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
			string path = i_Context.Request.Url.AbsolutePath;
			Requests.Enqueue(new Request { Path = path, Body = body, Headers = new NameValueLookup(i_Context.Request.Headers) });
			(int status, string text, int delay) answer;
			// A path with no answer gets 404 and "{}".
			if (!m_Answers.TryGetValue(path, out answer)) answer = (404, "{}", 0);
			// The client may already have closed the connection, for example after its own timeout
			// on a delayed answer, so write errors are ignored.
			try
			{
				if (answer.delay > 0) Thread.Sleep(answer.delay);
				byte[] bytes = Encoding.UTF8.GetBytes(answer.text);
				i_Context.Response.StatusCode = answer.status;
				i_Context.Response.ContentType = "application/json";
				i_Context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				i_Context.Response.Close();
			}
			catch (Exception) { }
		}

		public Request Last(string i_Path)
		{
			Request found = null;
			// Scans the whole queue and keeps the last match, giving the most recent request for
			// the path, or null if there is none.
			foreach (var r in Requests) if (r.Path == i_Path) found = r;
			return found;
		}

		public void Dispose()
		{
			m_Listener.Stop();
			m_Listener.Close();
		}
	}

	[Collection("Engine")]
	public class NetworkTest : IDisposable
	{
		private readonly LocalServer m_Server = new LocalServer();
		/// <summary>
		/// The old values are captured at construction so that Dispose can restore them for tests
		/// outside this class.
		/// </summary>
		private readonly string m_OldServer = Environment.GetEnvironmentVariable("GALVAREX_SERVER");
		private readonly long m_OldTimeout = WebRequest.mTimeoutMilliseconds;

		public NetworkTest()
		{
			Engine.Reset();
			// Requests to the game's own server address go to the local server.
			Environment.SetEnvironmentVariable("GALVAREX_SERVER", m_Server.Url);
			// No earlier request, token or daily line carried over from another run.
			WebRequest.ResetDateline();
			WebRequest.mAccessToken = null;
			WebRequest.mExpiredTime = DateTime.MaxValue;
			// Sets a 60 s timeout so a slow machine does not time out. HttpErrorAndTimeout lowers
			// it later.
			WebRequest.mTimeoutMilliseconds = 60 * 1000;
		}

		public void Dispose()
		{
			Environment.SetEnvironmentVariable("GALVAREX_SERVER", m_OldServer);
			WebRequest.mTimeoutMilliseconds = m_OldTimeout;
			m_Server.Dispose();
		}

		/// <summary>
		/// Each Engine.Frame advances the game, and the 2 ms sleep gives the network and server
		/// threads time to run. The final assert fails the test if i_Done is still false after
		/// i_MaxMs, which defaults to 10 s.
		/// </summary>
		private static void RunFramesUntil(Func<bool> i_Done, int i_MaxMs = 10000)
		{
			var watch = System.Diagnostics.Stopwatch.StartNew();
			while (!i_Done() && watch.ElapsedMilliseconds < i_MaxMs)
			{
				Engine.Frame();
				Thread.Sleep(2);
			}
			Assert.True(i_Done(), "timed out waiting");
		}

		[Fact]
		public void InitRegistersTheDeviceAndGetsAnAccessToken()
		{
			m_Server.Answer("/das/torvatra/v1/register", 200, "{\"device_id\":\"dev-1\",\"player_id\":\"p-1\"}");
			m_Server.Answer("/das/torvatra/v1/access_token", 200, "{\"access_token\":\"tok-1\",\"expires_in\":3600}");
			var web = new GameObject("Network").AddComponent<WebRequest>();

			web.Init("https://production-app.example", "test_auth");
			RunFramesUntil(() => WebRequest.isInitDone);

			Assert.False(WebRequest.isInitError);
			Assert.Equal("dev-1", WebRequest.mDeviceId);
			Assert.Equal("p-1", WebRequest.mPlayerId);
			Assert.Equal("tok-1", WebRequest.mAccessToken);
			Assert.True(WebRequest.AccessTokenIsValid());
			Assert.False(WebRequest.IsExpire());

			// The register request is a JSON POST with the platform headers and the provider info.
			var register = m_Server.Last("/das/torvatra/v1/register");
			Assert.Equal("dmmgamesstore", register.Headers["X-Galnovo-Store-Platform"]);
			Assert.Equal("windows", register.Headers["X-Galnovo-Device-OS"]);
			Assert.Contains("\"provider_info\"", register.Body);
			// The token request sends the device id just received, and the keys are kept on the device.
			Assert.Contains("\"device_id\":\"dev-1\"", m_Server.Last("/das/torvatra/v1/access_token").Body);
			string secret, device;
			// The keys are read back with the suffix built from the same auth name that was passed
			// to Init.
			DeviceKit.App.GetAuthKeys(out secret, out device, WebRequest.AuthKeySuffix("test_auth"));
			Assert.Equal("dev-1", device);
		}

		[Fact]
		public void ApiRequestRunsTheResponseHandlerAndReadsTheCommonHeader()
		{
			m_Server.Answer("/api/tutorial/list", 200,
				"{\"tutorial_list\":[\"tutorial_start\",\"tutorial_freedom\"],"
				+ "\"common_info\":{\"date_time\":\"2030-01-02 03:04:05\",\"master_version\":\"7\"}}");
			WebRequest.mExpiredTime = DateTime.MaxValue;
			// The token is set directly with an expiry far in the future. The Authorization header
			// is expected to be "das " followed by that token.
			WebRequest.mAccessToken = "tok-2";
			var go = new GameObject("Network");
			go.AddComponent<CNetworkRequest>();
			Engine.Frame();   // Start adds the WebRequest

			var req = CNetworkRequest.ReqApiTutorialList();
			RunFramesUntil(() => !req.isStatusConnecting);

			Assert.False(req.isStatusError);
			// The response handler stores tutorial_list in CGameWork.m_TutorialProgress, and
			// common_info sets masterVersion and serverTime.
			Assert.Equal(new List<string> { "tutorial_start", "tutorial_freedom" }, CGameWork.m_TutorialProgress);
			Assert.Equal("7", CNetworkRequest.masterVersion);
			Assert.Equal(2030, CNetworkRequest.serverTime.Year);
			Assert.Equal("das tok-2", m_Server.Last("/api/tutorial/list").Headers["Authorization"]);
			UnityEngine.Object.Destroy(go);
			Engine.Frame();
		}

		[Fact]
		public void ApiErrorCodeIsHandedToTheRequestWithoutADialog()
		{
			// A 400 response whose body has error_code is expected to set errorCode on the request
			// and on CNetworkRequest without marking either as an error and without opening a
			// dialog.
			m_Server.Answer("/api/tutorial/list", 400, "{\"error_code\":\"insufficient_balances\"}");
			WebRequest.mExpiredTime = DateTime.MaxValue;
			var go = new GameObject("Network");
			go.AddComponent<CNetworkRequest>();
			Engine.Frame();

			var req = CNetworkRequest.ReqApiTutorialList();
			// The queue drains as for any finished request: callers waiting on isStatusConnecting go on.
			RunFramesUntil(() => !CNetworkRequest.isStatusConnecting);

			Assert.Equal("insufficient_balances", req.errorCode);
			Assert.Equal("insufficient_balances", CNetworkRequest.errorCode);
			Assert.False(req.isStatusError);
			Assert.False(CNetworkRequest.isStatusError);
			Assert.False(CDialogMgr.IsOpen());
			UnityEngine.Object.Destroy(go);
			Engine.Frame();
		}

		[Fact]
		public void QueuedRequestsGoOutOneAtATimeInOrder()
		{
			// The 500 ms delay keeps the first request on the wire long enough to check whether
			// the second one was held back.
			m_Server.Answer("/api/tutorial/list", 200, "{\"tutorial_list\":[\"a\"]}", 500);
			m_Server.Answer("/api/tips/get", 200, "{\"tips\":[]}");
			WebRequest.mExpiredTime = DateTime.MaxValue;
			var go = new GameObject("Network");
			go.AddComponent<CNetworkRequest>();
			Engine.Frame();

			var first = CNetworkRequest.ReqApiTutorialList();
			var second = CNetworkRequest.ReqApiTipsGet("home");
			RunFramesUntil(() => m_Server.Requests.Count >= 1);
			// 200 ms is shorter than the first answer's delay, so at this frame the first request
			// is still open. The server should have recorded only it.
			Thread.Sleep(200);
			Engine.Frame();
			// The second waits in the queue while the first is on the wire.
			Assert.Single(m_Server.Requests);
			Assert.True(second.isWait);
			Assert.True(CNetworkRequest.isStatusConnecting);

			RunFramesUntil(() => !CNetworkRequest.isStatusConnecting);
			Assert.False(first.isStatusError);
			Assert.False(second.isStatusError);
			var paths = new List<string>();
			foreach (var r in m_Server.Requests) paths.Add(r.Path);
			Assert.Equal(new[] { "/api/tutorial/list", "/api/tips/get" }, paths);
			// The argument to ReqApiTipsGet is sent in the body as "timing".
			Assert.Contains("\"timing\":\"home\"", m_Server.Last("/api/tips/get").Body);
			UnityEngine.Object.Destroy(go);
			Engine.Frame();
		}

		[Fact]
		public void HttpErrorAndTimeoutReachTheCaller()
		{
			m_Server.Answer("/api/broken", 503, "{\"error_code\":\"SYS_503\"}");
			m_Server.Answer("/api/slow", 200, "{}", 3000);
			WebRequest.mExpiredTime = DateTime.MaxValue;
			var web = new GameObject("Network").AddComponent<WebRequest>();
			web.mServerUrl = "https://production-app.example";

			// Results are keyed by absolute path, holding whether it was an HTTP error, the
			// response code, and whether it timed out.
			var results = new Dictionary<string, (bool http, long code, bool timeout)>();
			WebRequest.CompleteCallback record = null;
			record = (sWebReq, handler, comp) => Record(results, handler, comp);

			web.WebApi(web.CreateParam("/api/broken"), record, null, false);
			RunFramesUntil(() => results.ContainsKey("/api/broken"));
			Assert.True(results["/api/broken"].http);
			Assert.Equal(503, results["/api/broken"].code);
			// The static mResponseCode keeps the code of the last response.
			Assert.Equal(503, WebRequest.mResponseCode);

			// 300 ms is below the 3000 ms delay on /api/slow, so that call must end by timeout.
			// The assert on http shows a timeout is not reported as an HTTP error.
			WebRequest.mTimeoutMilliseconds = 300;
			web.WebApi(web.CreateParam("/api/slow"), record, null, false);
			RunFramesUntil(() => results.ContainsKey("/api/slow"));
			Assert.True(results["/api/slow"].timeout);
			Assert.False(results["/api/slow"].http);
		}

		private static IEnumerator Record(Dictionary<string, (bool, long, bool)> o_Results, WebRequestHandler i_Handler, WebRequest.CompleteParam i_Comp)
		{
			// The callback records its result right away and yields nothing, so it finishes in the
			// same step.
			o_Results[i_Handler.uri.AbsolutePath] = (i_Handler.isHttpError, i_Handler.responseCode, i_Comp.mTimeOut);
			yield break;
		}
	}
}
