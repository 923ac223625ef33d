/*
 * Fetches the user's Instagram media for a diary day and adds each item to the entry's media list.
 * The constructor restores a saved token, and Connect trades an OAuth code for a short-lived token
 * and then a long-lived one. GetPictures refreshes that token when it is near expiry, then pages
 * backwards through the media endpoint into a cache kept for an hour under the shared semaphore.
 * If a refresh throws HttpRequestException or a fetch fails with status 400, Reauthorize
 * disconnects and runs Connect again on the main thread.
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
	public class InstagramClient : FeedClient
	{
		private const string clientID = "YOUR_INSTAGRAM_APP_ID";
		private const string clientSecret = "YOUR_INSTAGRAM_APP_SECRET";
		/// <summary>
		/// The authorize request redirects to ServerCallbackUri while the authenticator waits for
		/// ClientCallbackUri. The token request repeats ServerCallbackUri, because OAuth requires
		/// the same redirect_uri in both steps.
		/// </summary>
		private const string ServerCallbackUri = "https://diary-app.example/instagram_callback";

		private const string ClientCallbackUri = "igyourfacebookappid://authorize/";

		private DateTime accessTokenExpiration;

		private List<InstagramPost> cache;
		private DateTime timestamp;
		private DateTime minDate;
		private string url;

		protected override string VaultID => "Instagram_v2";

		/// <summary>
		/// The saved value is the token and its UTC expiry ticks joined by CREDENTIALSEPARATOR.
		/// </summary>
		public InstagramClient()
		{
			Tools.Forget(Task.Run(async () =>
			{
				var token = await SecureStorage.GetAsync(VaultID).ConfigureAwait(false);
				if (token != null)
				{
					var parts = token.Split(Helper.CREDENTIALSEPARATOR);
					accessToken = parts[0];
					accessTokenExpiration = new DateTime(long.Parse(parts[1]));
				}
			}));
		}

		public static InstagramClient Current = new InstagramClient();

		public override void GetData(DiaryEntry entry)
		{
			if (!IsLoggedIn)
				return;
			Task.Run(async () =>
			{
				var pics = await GetPictures(entry.DiaryEntryId.Date).ConfigureAwait(false);
				if (pics.Count == 0)
					return;
				// For videos the thumbnail stands as the image and IsVideo is set; other media use
				// media_url directly.
				Tools.RunOnUiThread(() => entry.AllMedia.AddRange(pics.Select(item => new DiaryMedia()
				{
					Type = MediaType.Instagram,
					ImageUri = item.media_type == "VIDEO" ? item.thumbnail_url : item.media_url,
					Link = item.permalink,
					Text = item.caption,
					IsVideo = item.media_type == "VIDEO"
				})));
			});
		}

		public override async Task Connect()
		{
			try
			{
				var url = "https://api.instagram.com/oauth/authorize/?client_id=" + clientID + "&redirect_uri=" + Uri.EscapeDataString(ServerCallbackUri) + "&scope=user_profile,user_media&response_type=code";
				var authResult = new WebAuthenticatorResult(await UnifiedAuth.AuthenticateAsync(url, ClientCallbackUri).ConfigureAwait(false));

				// A login that returns no code ends quietly with nothing changed.
				var code = authResult?.Get("code");
				if (code == null)
					return;
				// Trades the authorization code for a short-lived token through a form POST
				// carrying the app credentials and the matching redirect_uri.
				var responseMessage = await Tools.HttpClient.PostAsync("https://api.instagram.com/oauth/access_token/", new FormUrlEncodedContent(new Dictionary<string, string>
				{
					["client_id"] = clientID,
					["client_secret"] = clientSecret,
					["grant_type"] = "authorization_code",
					["redirect_uri"] = ServerCallbackUri,
					["code"] = Tools.TrimEnd(code, "#_")
				})).ConfigureAwait(false);
				var contentResult = await responseMessage.Content.ReadAsStringAsync().ConfigureAwait(false);
				var result = JsonSerializer.Deserialize<InstagramTokenResult>(contentResult);

				// The long-lived exchange reply has the same access_token and expires_in fields,
				// so it reuses the FacebookAccess shape.
				var exchangeUrl = "https://graph.instagram.com/v14.0/access_token?grant_type=ig_exchange_token&client_secret=" + clientSecret + "&access_token=" + result.access_token;
				var exchangeResponse = await Tools.HttpClient.GetStringAsync(exchangeUrl).ConfigureAwait(false);
				var longLivedToken = JsonSerializer.Deserialize<FacebookAccess>(exchangeResponse);
				accessToken = longLivedToken.access_token;
				// The expiry is kept in UTC ticks, which matches the UtcNow comparison in
				// GetPictures. Any failure in the flow is swallowed and leaves the client as it
				// was.
				accessTokenExpiration = DateTime.UtcNow.AddSeconds(longLivedToken.expires_in);
				await SecureStorage.SetAsync(VaultID, accessToken + Helper.CREDENTIALSEPARATOR + accessTokenExpiration.Ticks);
			}
			catch
			{
			}
		}

		public override void Disconnect()
		{
			base.Disconnect();
			// Zeroing the expiry makes the next GetPictures take the refresh path, and the default
			// timestamp forces the cache to be rebuilt.
			timestamp = accessTokenExpiration = new DateTime();
			minDate = DateTime.MaxValue.AddYears(-1);
			cache = null;
			url = null;
		}

		public List<InstagramPost> ReturnPostByDate(DateTime date)
		{
			// A null cache yields an empty list instead of throwing.
			return cache?.Where(x => x.date.Date == date)?.ToList() ?? new List<InstagramPost>();
		}

		public async Task<List<InstagramPost>> GetPictures(DateTime date)
		{
			await semaphore.WaitAsync().ConfigureAwait(false);
			try
			{
				// Served from memory only when paging already reached a post older than date,
				// within an hour of the last fetch.
				if (minDate < date && cache != null && DateTime.Now - timestamp < TimeSpan.FromHours(1))
					return ReturnPostByDate(date);

				// The refresh runs whenever fewer than 5 days remain, which includes every call
				// after Disconnect.
				if (accessTokenExpiration - DateTime.UtcNow < TimeSpan.FromDays(5))
				{
					try
					{
						var refreshUrl = "https://graph.instagram.com/v14.0/refresh_access_token?grant_type=ig_refresh_token&access_token=" + accessToken;
						var response = await Tools.HttpClient.GetStringAsync(refreshUrl).ConfigureAwait(false);
						var result = JsonSerializer.Deserialize<FacebookAccess>(response);
						accessToken = result.access_token;
						accessTokenExpiration = DateTime.UtcNow.AddSeconds(result.expires_in);
						await SecureStorage.SetAsync(VaultID, accessToken + Helper.CREDENTIALSEPARATOR + accessTokenExpiration.Ticks).ConfigureAwait(false);
					}
					catch (HttpRequestException)
					{
						// Reauthorize is awaited while the semaphore is still held; its Connect
						// call does not take the semaphore.
						await Reauthorize();
					}
					catch
					{
						// ignored
					}
				}

				// After an hour the cache restarts from the first media page.
				if (DateTime.Now - timestamp > TimeSpan.FromHours(1))
				{
					cache = new List<InstagramPost> { };
					url = "https://graph.instagram.com/v14.0/me/media/?fields=media_url,caption,permalink,media_type,thumbnail_url,timestamp&access_token=" + accessToken;
				}

				timestamp = DateTime.Now;

				// Same paging rule as the Facebook feed: stop once a page holds a post older than
				// date, or when no next link remains.
				do
				{
					InstagramPhotoResult result;
					using (var stream = await Tools.HttpClient.GetStreamAsync(url).ConfigureAwait(false))
						result = await JsonSerializer.DeserializeAsync<InstagramPhotoResult>(stream).ConfigureAwait(false);
					cache.AddRange(result.data);
					url = result.paging?.next;
					minDate = url != null ? result.data.Min(x => x.date) : DateTime.MinValue.AddYears(1);
				} while (minDate > date && url != null);
			}
			catch (HttpRequestException ex) when (ex.Message.Contains("status code does not indicate success: 400"))
			{
				await Reauthorize();
			}
			catch
			{
				// ignored
			}
			finally
			{
				semaphore.Release();
			}
			// Whatever the cache holds is returned, even after a failed fetch.
			return ReturnPostByDate(date);
		}

		private Task Reauthorize()
		{
			Disconnect();
			// Connect shows the login UI, so it is dispatched to the main thread.
			return MeltaRo.MainThread.InvokeOnMainThreadAsync(async () => await Connect());
		}
	}

	[PreserveAttribute(AllMembers = true)]
	public class InstagramTokenResult
	{
		public string access_token { get; set; }
	}

	[PreserveAttribute(AllMembers = true)]
	public class InstagramPaging
	{
		public string next { get; set; }
	}

	[PreserveAttribute(AllMembers = true)]
	public class InstagramPost
	{
		public string media_url { get; set; }
		public string thumbnail_url { get; set; }
		public string caption { get; set; }
		public string permalink { get; set; }
		public string media_type { get; set; }
		public string timestamp { get; set; }
		/// <summary>
		/// timestamp is parsed on every read, so a malformed value throws wherever date is used.
		/// </summary>
		public DateTime date => DateTime.Parse(timestamp);
	}

	[PreserveAttribute(AllMembers = true)]
	public class InstagramPhotoResult
	{
		public InstagramPost[] data { get; set; }
		public InstagramPaging paging { get; set; }
	}
}
