using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Base.Io.Api;
using Base.Utils;
using Base.Web;
using LitJson;
using UnityEngine;
using ylands.GameServerApi.Game.Io.Api;

namespace ylands.GameServerApi
{
	/// <summary>
	/// Calls the game server's API: each request type is posted as JSON to its path under the server address that
	/// the setting "gameServerApi.url" gives, and the reply is read as the request's reply type. Without an address
	/// every call fails as unreachable (503).
	/// </summary>
	public static class HttpUtils
	{
		public const string kServerUrlVariable = "gameServerApi.url";

		struct Call
		{
			public string Path;
			public Type ReplyType;
		}

		static readonly Dictionary<Type, Call> _calls = new Dictionary<Type, Call>();
		static readonly HttpClient _client = new HttpClient();

		// The preloader's login comes before the main menu registers the calls.
		static HttpUtils()
		{
			RegisterCommon();
		}

		/// <summary>
		/// Registers the calls the game makes at start-up: the login and the trial time log.
		/// </summary>
		public static void RegisterCommon()
		{
			Register(typeof(GameLoginReqData), "game/login", typeof(GameLoginRepData));
			Register(typeof(LogTimeInTrialModeReqData), "game/log-time-in-trial-mode", typeof(LogTimeInTrialModeRepData));
		}

		static void Register(Type requestType, string path, Type replyType)
		{
			_calls[requestType] = new Call { Path = path, ReplyType = replyType };
		}

		/// <summary>
		/// Sends the request on the shared coroutine host; exactly one of the handlers is called when it is done.
		/// </summary>
		public static Coroutine SendAndReceiveCoro(ReqData request, Action<RepData> onReply, Action<HttpError> onError)
		{
			return CoroHostProvider.CoroHost.StartCoroutine(SendAndReceive(request, onReply, onError));
		}

		static IEnumerator SendAndReceive(ReqData request, Action<RepData> onReply, Action<HttpError> onError)
		{
			Call call;
			if (!_calls.TryGetValue(request.GetType(), out call))
			{
				onError(new HttpError(0, "no call registered for " + request.GetType().Name));
				yield break;
			}
			string serverUrl = GameConfig.GetString(kServerUrlVariable, string.Empty);
			if (serverUrl.Length == 0)
			{
				onError(new HttpError(503, "no game server address set (" + kServerUrlVariable + ")"));
				yield break;
			}

			var post = PostJson(serverUrl.TrimEnd('/') + "/" + call.Path, JsonMapper.ToJson(request));
			while (!post.IsCompleted)
				yield return null;

			if (post.IsFaulted)
			{
				onError(new HttpError(503, post.Exception.GetBaseException().Message));
				yield break;
			}
			if (post.Result.Key != 200)
			{
				onError(new HttpError(post.Result.Key, post.Result.Value));
				yield break;
			}
			RepData reply;
			try
			{
				reply = (RepData)JsonMapper.ToObject(post.Result.Value, call.ReplyType);
			}
			catch (Exception e)
			{
				onError(new HttpError(200, "unreadable reply: " + e.Message));
				yield break;
			}
			onReply(reply);
		}

		/// <summary>
		/// Posts json to url; the result is the status code and the body.
		/// </summary>
		internal static async Task<KeyValuePair<int, string>> PostJson(string url, string json)
		{
			using (var response = await _client.PostAsync(url, new StringContent(json, Encoding.UTF8, "application/json")))
			{
				string body = await response.Content.ReadAsStringAsync();
				return new KeyValuePair<int, string>((int)response.StatusCode, body);
			}
		}
	}
}
