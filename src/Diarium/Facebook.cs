/*
 * Pulls the user's Facebook posts for a diary day and attaches them to the entry as events. The
 * constructor restores a saved token, Connect runs the browser OAuth flow and trades the returned
 * token for a long-lived one, and GetPosts pages backwards through the feed into a cache kept for
 * an hour under the shared semaphore. GetData runs GetPosts on a background task and adds the
 * results on the UI thread. Disconnect clears the cache state so the next request starts again
 * from the first page.
 */
using MeltaRo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using SQLite;
using Xamarin.Essentials;

namespace Diarium
{
	public class FacebookClient : FeedClient
	{
		private const string CallbackUrl = "fbyourfacebookappid://authorize";
		private const string clientID = "YOUR_FACEBOOK_APP_ID";
		private const string clientSecret = "YOUR_FACEBOOK_APP_SECRET";
		private const string AuthUrl = "https://www.facebook.com/v14.0/dialog/oauth";

		private DateTime accessTokenExpiration;
		private DateTime dataAccessExpiration;

		private DateTime timestamp;
		private List<FacebookPost> allPosts;
		private DateTime minDate;
		private string url;

		protected override string VaultID => "Facebook_v2";

		public static FacebookClient Current = new FacebookClient();

		/// <summary>
		/// The saved value is the token, the access-expiry ticks and the data-access-expiry ticks
		/// joined by CREDENTIALSEPARATOR, in the form GetLongLivedToken writes it.
		/// </summary>
		public FacebookClient()
		{
			Tools.Forget(Task.Run(async () =>
			{
				var token = await SecureStorage.GetAsync(VaultID).ConfigureAwait(false);
				if (token != null)
				{
					var parts = token.Split(Helper.CREDENTIALSEPARATOR);
					accessToken = parts[0];
					accessTokenExpiration = new DateTime(long.Parse(parts[1]));
					dataAccessExpiration = new DateTime(long.Parse(parts[2]));
				}
			}));
		}

		public override void GetData(DiaryEntry entry)
		{
			if (!IsLoggedIn)
				return;
			Tools.Forget(Task.Run(async () =>
			{
				var posts = await GetPosts(entry.DiaryEntryId.Date).ConfigureAwait(false);
				if (posts.Count == 0)
					return;
				Tools.RunOnUiThread(() =>
				{
					entry.AllEvents.AddRange(posts.Select(post =>
					{
						// The post id is split on '_' into the two link segments, so id "12_34"
						// gives the path 12/posts/34. The content is the message, else the story,
						// else "Facebook", with newlines turned into spaces.
						var parts = post.id.Split('_');
						return new DiaryEvent(EventType.Facebook)
						{
							Link = "https://facebook.com/" + parts[0] + "/posts/" + parts[1],
							Content = (post.message ?? post.story ?? "Facebook").Replace('\n', ' ')
						};
					}));
				});
			}));
		}

		public override async Task Connect()
		{
			// response_type=token asks for the access token directly in the redirect, with only
			// the user_posts scope.
			var url = AuthUrl + "?client_id=" + clientID + "&redirect_uri=" + Uri.EscapeDataString(CallbackUrl) + "&response_type=token&scope=user_posts";
			try
			{
				var authResult = new WebAuthenticatorResult(await UnifiedAuth.AuthenticateAsync(url, CallbackUrl));
				// data_access_expiration_time is in Unix seconds. Any failure, including a
				// cancelled login or a missing field, is swallowed and leaves the earlier state in
				// place.
				dataAccessExpiration = DateTimeOffset.FromUnixTimeSeconds(long.Parse(authResult.Get("data_access_expiration_time"))).DateTime;
				await GetLongLivedToken(authResult.AccessToken).ConfigureAwait(false);
			}
			catch
			{
				// ignored
			}
		}

		public override void Disconnect()
		{
			base.Disconnect();
			// A default timestamp makes the next GetPosts see a cache older than an hour and
			// rebuild it, and a minDate near MaxValue marks no date as already covered.
			timestamp = new DateTime();
			minDate = DateTime.MaxValue.AddYears(-1);
			allPosts = null;
			url = null;
		}

		/// <summary>
		/// The long-lived token and its expiry are stored only when the exchange returned a token;
		/// a failed request throws to the caller.
		/// </summary>
		private async Task GetLongLivedToken(string exchangeToken)
		{
			var url = "https://graph.facebook.com/v14.0/oauth/access_token?grant_type=fb_exchange_token&client_id=" + clientID + "&client_secret=" + clientSecret + "&fb_exchange_token=" + exchangeToken;
			var response = await Tools.HttpClient.GetStringAsync(url).ConfigureAwait(false);
			var result = JsonSerializer.Deserialize<FacebookAccess>(response);
			accessToken = result.access_token;
			accessTokenExpiration = DateTime.Now.AddSeconds(result.expires_in);
			if (accessToken != null)
				await SecureStorage.SetAsync(VaultID, accessToken + Helper.CREDENTIALSEPARATOR + accessTokenExpiration.Ticks + Helper.CREDENTIALSEPARATOR + dataAccessExpiration.Ticks).ConfigureAwait(false);
		}

		/// <summary>
		/// Matches on the calendar date of each post, so date must be a midnight value; allPosts
		/// must be non-null here.
		/// </summary>
		public List<FacebookPost> ReturnPostByDate(DateTime date)
		{
			return allPosts.Where(x => x.datetime.Date == date).ToList();
		}

		public async Task<List<FacebookPost>> GetPosts(DateTime date)
		{
			await semaphore.WaitAsync().ConfigureAwait(false);
			try
			{
				// A cache hit needs paging to have passed an older post than date, so that day is
				// fully loaded. For example, minDate on the 3rd and date on the 5th are served
				// from memory.
				if (minDate < date && allPosts != null && DateTime.Now - timestamp < TimeSpan.FromHours(1))
					return ReturnPostByDate(date);
				// Once data access has lapsed, the client disconnects and returns an empty list.
				if (DateTime.UtcNow > dataAccessExpiration)
				{
					Disconnect();
					return new List<FacebookPost>();
				}
				// The token is re-exchanged whenever fewer than 55 days remain before it expires.
				if (accessTokenExpiration - DateTime.UtcNow < TimeSpan.FromDays(55))
				{
					// Refresh token
					await GetLongLivedToken(accessToken).ConfigureAwait(false);
				}
				// After an hour the list is rebuilt from the first feed page, and covers no date
				// until a page arrives; otherwise paging resumes from the stored next link.
				if (DateTime.Now - timestamp > TimeSpan.FromHours(1))
				{
					url = "https://graph.facebook.com/v14.0/me/feed?access_token=" + accessToken;
					allPosts = new List<FacebookPost> { };
					minDate = DateTime.MaxValue.AddYears(-1);
				}
				// The hour window counts from the latest network fetch, not from the first.
				timestamp = DateTime.Now;
				try
				{
					// Each page is appended and its next link followed. minDate becomes the oldest
					// post on the page, or, when no page follows, a value near MinValue so every
					// date counts as covered. With date on the 5th, a page ending on the 10th
					// continues and one ending on the 1st stops the loop.
					do
					{
						FacebookPosts result;
						using (var stream = await Tools.HttpClient.GetStreamAsync(url).ConfigureAwait(false))
							result = await JsonSerializer.DeserializeAsync<FacebookPosts>(stream).ConfigureAwait(false);
						allPosts.AddRange(result.data);
						url = result.paging?.next;
						minDate = url != null ? result.data.Min(x => x.datetime) : DateTime.MinValue.AddYears(1);
					} while (minDate > date && url != null);
				}
				catch
				{
					// ignored
				}
				// Network or parse errors keep any pages already added and return whatever the
				// cache matches.
				return ReturnPostByDate(date);
			}
			finally
			{
				semaphore.Release();
			}
		}
	}

	[PreserveAttribute(AllMembers = true)]
	public class FacebookAccess
	{
		public string access_token { get; set; }
		public string token_type { get; set; }
		public long expires_in { get; set; }
	}

	[PreserveAttribute(AllMembers = true)]
	public class FacebookPost
	{
		public string story { get; set; }
		public string created_time { get; set; }
		/// <summary>
		/// created_time is parsed on every read, so a malformed value throws wherever datetime is
		/// used.
		/// </summary>
		public DateTime datetime => DateTime.Parse(created_time);
		public string id { get; set; }
		public string message { get; set; }
	}

	[PreserveAttribute(AllMembers = true)]
	public class FacebookPaging
	{
		public string next { get; set; }
	}

	[PreserveAttribute(AllMembers = true)]
	public class FacebookPosts
	{
		public FacebookPost[] data { get; set; }
		public FacebookPaging paging { get; set; }
	}
}
