using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading.Tasks;
using MeltaRo;
using SQLite;
using Xamarin.Essentials;

namespace Diarium
{
	/// <summary>
	/// Twitter (X) client: adds the user's own tweets of a day to an entry as events. Signs in with
	/// the OAuth 2.0 code flow with PKCE and keeps a refresh token, so the two-hour access token is
	/// renewed without asking again.
	/// </summary>
	public class TwitterClient : FeedClient
	{
		const string clientID = "YOUR_TWITTER_CLIENT_ID";
		const string callbackUri = "twitteryourclientid://auth";
		const string scope = "tweet.read users.read offline.access";
		const string tokenUrl = "https://api.twitter.com/2/oauth2/token";

		public static TwitterClient Current = new TwitterClient();

		protected override string VaultID => "Twitter_v2";

		string refreshToken;
		DateTime accessTokenExpiration;
		string userID;
		string userName;

		readonly Dictionary<DateTime, List<Tweet>> cache = new Dictionary<DateTime, List<Tweet>>();

		public TwitterClient()
		{
			Tools.Forget(Task.Run(async () =>
			{
				string tokenString = await SecureStorage.GetAsync(VaultID).ConfigureAwait(false);
				if (tokenString != null)
				{
					// Stored as token, refresh token, expiry ticks, user id and user name joined by
					// "   |   ".
					string[] components = tokenString.Split(Helper.CREDENTIALSEPARATOR, StringSplitOptions.None);
					accessToken = components[0];
					refreshToken = components[1];
					accessTokenExpiration = new DateTime(long.Parse(components[2]));
					userID = components[3];
					userName = components[4];
				}
			}));
		}

		public override void GetData(DiaryEntry entry)
		{
			if (!IsLoggedIn) return;

			Tools.Forget(Task.Run(async () =>
			{
				List<Tweet> tweets = await GetTweets(entry.DiaryEntryId.Date).ConfigureAwait(false);
				if (tweets.Count == 0) return;

				// Tweet texts arrive with &amp; &lt; &gt; escaped; line breaks are flattened so
				// each tweet stays one chip.
				Tools.RunOnUiThread(() => entry.AllEvents.AddRange(tweets.Select(tweet => new DiaryEvent(EventType.Twitter)
				{
					Content = WebUtility.HtmlDecode(tweet.text).Replace('\n', ' '),
					Link = $"https://twitter.com/{userName}/status/{tweet.id}"
				})));
			}));
		}

		public override async Task Connect()
		{
			try
			{
				string codeVerifier = CreateCodeVerifier();
				string state = Guid.NewGuid().ToString("N");

				string url = "https://twitter.com/i/oauth2/authorize?response_type=code&client_id=" + clientID +
					"&redirect_uri=" + Uri.EscapeDataString(callbackUri) +
					"&scope=" + Uri.EscapeDataString(scope) +
					"&state=" + state +
					"&code_challenge=" + CreateCodeChallenge(codeVerifier) + "&code_challenge_method=S256";

				var authResult = new WebAuthenticatorResult(await UnifiedAuth.AuthenticateAsync(url, callbackUri).ConfigureAwait(false));
				string code = authResult?.Get("code");

				// A redirect that does not carry the state sent is not the answer to this request.
				if (code == null || authResult.Get("state") != state) return;

				await GetToken(new Dictionary<string, string>
				{
					{ "grant_type", "authorization_code" },
					{ "code", code },
					{ "redirect_uri", callbackUri },
					{ "code_verifier", codeVerifier }
				}).ConfigureAwait(false);

				if (accessToken == null) return;

				// The user's id is needed for the timeline request, and the name for the links.
				using (var requestMessage = new HttpRequestMessage(HttpMethod.Get, "https://api.twitter.com/2/users/me"))
				{
					requestMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
					using (var response = await Tools.HttpClient.SendAsync(requestMessage).ConfigureAwait(false))
					{
						response.EnsureSuccessStatusCode();
						using (var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
						{
							var me = await JsonSerializer.DeserializeAsync<TwitterUserResult>(stream).ConfigureAwait(false);
							userID = me.data.id;
							userName = me.data.username;
						}
					}
				}

				await SaveToken().ConfigureAwait(false);
			}
			catch
			{
				// A failed sign-in leaves the client disconnected.
				if (userID == null) accessToken = null;
			}
		}

		public override void Disconnect()
		{
			base.Disconnect();

			refreshToken = null;
			accessTokenExpiration = default;
			userID = null;
			userName = null;
			cache.Clear();
		}

		Task SaveToken()
		{
			return SecureStorage.SetAsync(VaultID, accessToken + Helper.CREDENTIALSEPARATOR + refreshToken + Helper.CREDENTIALSEPARATOR + accessTokenExpiration.Ticks.ToString() + Helper.CREDENTIALSEPARATOR + userID + Helper.CREDENTIALSEPARATOR + userName);
		}

		/// <summary>
		/// Posts to the token endpoint and keeps the answer; without an access token in the answer
		/// the client is disconnected.
		/// </summary>
		async Task GetToken(Dictionary<string, string> request)
		{
			request["client_id"] = clientID;

			HttpResponseMessage response = await Tools.HttpClient.PostAsync(tokenUrl, new FormUrlEncodedContent(request)).ConfigureAwait(false);
			string data = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

			TwitterTokenResult result = JsonSerializer.Deserialize<TwitterTokenResult>(data);

			if (result?.access_token != null)
			{
				accessToken = result.access_token;
				// Twitter hands out a new refresh token with each refresh; the old one stops
				// working.
				refreshToken = result.refresh_token ?? refreshToken;
				accessTokenExpiration = DateTime.Now.AddSeconds(result.expires_in);
			}
			else
			{
				Disconnect();
			}
		}

		public async Task<List<Tweet>> GetTweets(DateTime date)
		{
			await semaphore.WaitAsync().ConfigureAwait(false);

			try
			{
				// Today is always asked again, since more tweets may have been written since.
				if (date != DateTime.Today && cache.TryGetValue(date, out List<Tweet> cached))
					return cached;

				if (accessTokenExpiration.AddMinutes(-5) < DateTime.Now)
				{
					await GetToken(new Dictionary<string, string>
					{
						{ "grant_type", "refresh_token" },
						{ "refresh_token", refreshToken }
					}).ConfigureAwait(false);

					if (!IsLoggedIn) return new List<Tweet>();
					await SaveToken().ConfigureAwait(false);
				}

				// The local day, from midnight to midnight, in UTC as the API expects.
				string baseUrl = $"https://api.twitter.com/2/users/{userID}/tweets?max_results=100&tweet.fields=created_at" +
					"&start_time=" + date.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture) +
					"&end_time=" + date.AddDays(1).ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);

				var tweets = new List<Tweet>();
				string nextToken = null;

				// Follows next_token until the day is complete.
				do
				{
					string url = nextToken == null ? baseUrl : baseUrl + "&pagination_token=" + nextToken;

					using (var requestMessage = new HttpRequestMessage(HttpMethod.Get, url))
					{
						requestMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
						using (var response = await Tools.HttpClient.SendAsync(requestMessage).ConfigureAwait(false))
						{
							// On failure nothing is cached, so the day is asked again next time.
							if (!response.IsSuccessStatusCode) return tweets;

							using (var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
							{
								var result = await JsonSerializer.DeserializeAsync<TwitterTimelineResult>(stream).ConfigureAwait(false);
								if (result.data != null)
									tweets.AddRange(result.data);
								nextToken = result.meta?.next_token;
							}
						}
					}
				} while (nextToken != null);

				// Oldest first, in the order they were written.
				tweets = tweets.OrderBy(x => x.created_at).ToList();
				cache[date] = tweets;
				return tweets;
			}
			catch
			{
				return new List<Tweet>();
			}
			finally
			{
				semaphore.Release();
			}
		}
	}

	[Preserve(AllMembers = true)]
	public class TwitterTokenResult
	{
		public string token_type { get; set; }
		public long expires_in { get; set; }
		public string access_token { get; set; }
		public string refresh_token { get; set; }
		public string scope { get; set; }
	}

	[Preserve(AllMembers = true)]
	public class TwitterUser
	{
		public string id { get; set; }
		public string name { get; set; }
		public string username { get; set; }
	}

	[Preserve(AllMembers = true)]
	public class TwitterUserResult
	{
		public TwitterUser data { get; set; }
	}

	[Preserve(AllMembers = true)]
	public class Tweet
	{
		public string id { get; set; }
		public string text { get; set; }
		public DateTime created_at { get; set; }
	}

	[Preserve(AllMembers = true)]
	public class TwitterMeta
	{
		public int result_count { get; set; }
		public string next_token { get; set; }
	}

	[Preserve(AllMembers = true)]
	public class TwitterTimelineResult
	{
		public Tweet[] data { get; set; }
		public TwitterMeta meta { get; set; }
	}
}
