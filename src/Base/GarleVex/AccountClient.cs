using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using LitJson;
using UnityEngine;

namespace Base.GarleVex
{
	/// <summary>
	/// Signs the game in to the account server and keeps the access token that the game server's calls carry.
	/// The token comes from the launcher's token file or from a login; it is renewed with the refresh token. The
	/// server's address is the setting "account.url"; without it every call fails as a network error.
	/// </summary>
	public class AccountClient
	{
		public enum Status
		{
			Ok,
			NetworkError,
			Unauthorized,
		}

		public const string kServerUrlVariable = "account.url";

		private static readonly AccountClient _instance = new AccountClient();

		public static AccountClient Instance
		{
			get { return _instance; }
		}

		public string AccessToken { get; private set; }

		private string _refreshToken;

		/// <summary>
		/// What the account server answers to a login or a refresh.
		/// </summary>
		private class TokenReply
		{
			public string access_token;
			public string refresh_token;
			public string user_id;
			public string user_name;
		}

		public bool LoadFromFile(string path, string userName)
		{
			bool ownsGame = false;
			return LoadFromFile(path, userName, ref ownsGame);
		}

		/// <summary>
		/// Reads the launcher's token file: "key=value" lines with user_id, user_name, access_token and refresh_token.
		/// A null path is the file that the command line's -launcherToken names; a userName other than null must match
		/// the file's. Returns false when there is no such file or it holds no access token. The file cannot prove
		/// that the account owns the game, so ownsGame comes back false and the game server decides.
		/// </summary>
		public bool LoadFromFile(string path, string userName, ref bool ownsGame)
		{
			if (path == null)
				Commandline.Values.TryGetValue("launcherToken", out path);
			if (string.IsNullOrEmpty(path) || !File.Exists(path))
				return false;

			var values = new Dictionary<string, string>();
			foreach (var line in File.ReadAllLines(path))
			{
				int separator = line.IndexOf('=');
				if (separator > 0)
					values[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Trim();
			}

			string accessToken, fileUserName, userId, refreshToken;
			if (!values.TryGetValue("access_token", out accessToken) || accessToken.Length == 0)
				return false;
			values.TryGetValue("user_name", out fileUserName);
			if (userName != null && userName != fileUserName)
				return false;
			values.TryGetValue("user_id", out userId);
			values.TryGetValue("refresh_token", out refreshToken);

			AccessToken = accessToken;
			_refreshToken = refreshToken;
			Account.Instance.Id = userId;
			Account.Instance.UserName = fileUserName;
			ownsGame = false;
			return true;
		}

		/// <summary>
		/// Signs in with a user name and password.
		/// </summary>
		public IEnumerator LoginCoro(MonoBehaviour host, string userName, string password, Action<Status> done)
		{
			var request = new Dictionary<string, string> { { "user_name", userName }, { "password", password } };
			return TokenCallCoro("login", request, done);
		}

		/// <summary>
		/// Exchanges the refresh token for a new access token.
		/// </summary>
		public IEnumerator RefreshAccessTokenCoro(Action<Status> done)
		{
			var request = new Dictionary<string, string> { { "refresh_token", _refreshToken } };
			return TokenCallCoro("refresh", request, done);
		}

		private IEnumerator TokenCallCoro(string path, Dictionary<string, string> request, Action<Status> done)
		{
			string serverUrl = GameConfig.GetString(kServerUrlVariable, string.Empty);
			if (serverUrl.Length == 0)
			{
				Debug.LogWarningFormat("No account server address set ({0})", kServerUrlVariable);
				done(Status.NetworkError);
				yield break;
			}

			var post = ylands.GameServerApi.HttpUtils.PostJson(serverUrl.TrimEnd('/') + "/" + path, JsonMapper.ToJson(request));
			while (!post.IsCompleted)
				yield return null;

			if (post.IsFaulted)
			{
				done(Status.NetworkError);
				yield break;
			}
			if (post.Result.Key != 200)
			{
				done(Status.Unauthorized);
				yield break;
			}

			TokenReply reply;
			try
			{
				reply = JsonMapper.ToObject<TokenReply>(post.Result.Value);
			}
			catch (Exception)
			{
				done(Status.NetworkError);
				yield break;
			}
			if (string.IsNullOrEmpty(reply.access_token))
			{
				done(Status.Unauthorized);
				yield break;
			}

			AccessToken = reply.access_token;
			_refreshToken = reply.refresh_token;
			if (reply.user_id != null)
				Account.Instance.Id = reply.user_id;
			if (reply.user_name != null)
				Account.Instance.UserName = reply.user_name;
			done(Status.Ok);
		}
	}
}
