using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using MeltaRo;
using SQLite;
using Xamarin.Essentials;

namespace Diarium
{
	/// <summary>
	/// Untappd client: adds the user's beer check-ins of a day to an entry, each as an event and
	/// its photos as media, with an hour-long paged cache as for Instagram and Facebook.
	/// </summary>
	public class UntappdClient : FeedClient
	{
		private const string clientID = "YOUR_UNTAPPD_CLIENT_ID";
		private const string clientSecret = "YOUR_UNTAPPD_CLIENT_SECRET";
		private const string CallbackUrl = "untappdyourclientid://authorize";

		private List<UntappdCheckin> cache;
		private DateTime timestamp;
		private DateTime minDate;
		private string url;

		protected override string VaultID => "Untappd";

		public static UntappdClient Current = new UntappdClient();

		public UntappdClient()
		{
			Tools.Forget(Task.Run(async () =>
			{
				// Untappd tokens do not expire, so the token alone is stored.
				accessToken = await SecureStorage.GetAsync(VaultID).ConfigureAwait(false);
			}));
		}

		public override void GetData(DiaryEntry entry)
		{
			if (!IsLoggedIn)
				return;
			Tools.Forget(Task.Run(async () =>
			{
				var checkins = await GetCheckins(entry.DiaryEntryId.Date).ConfigureAwait(false);
				if (checkins.Count == 0)
					return;
				Tools.RunOnUiThread(() =>
				{
					entry.AllEvents.AddRange(checkins.Select(checkin => new DiaryEvent(EventType.Untappd)
					{
						Content = checkin.beer.beer_name + " (" + checkin.brewery.brewery_name + ")",
						Link = checkin.Link
					}));
					// Each photo of a check-in shows next to the entry's own media, linking to the
					// check-in.
					entry.AllMedia.AddRange(checkins.SelectMany(checkin => (checkin.media?.items ?? new UntappdMediaItem[0]).Select(item => new DiaryMedia()
					{
						Type = MediaType.Untappd,
						ImageUri = item.photo.photo_img_md,
						Link = checkin.Link,
						Text = checkin.beer.beer_name
					})));
				});
			}));
		}

		public override async Task Connect()
		{
			try
			{
				var url = "https://untappd.com/oauth/authenticate/?client_id=" + clientID + "&response_type=code&redirect_url=" + Uri.EscapeDataString(CallbackUrl);
				var authResult = new WebAuthenticatorResult(await UnifiedAuth.AuthenticateAsync(url, CallbackUrl).ConfigureAwait(false));

				var code = authResult?.Get("code");
				if (code == null)
					return;

				// The code is swapped for the token together with the client secret.
				var tokenUrl = "https://untappd.com/oauth/authorize/?client_id=" + clientID + "&client_secret=" + clientSecret + "&response_type=code&redirect_url=" + Uri.EscapeDataString(CallbackUrl) + "&code=" + Uri.EscapeDataString(code);
				var response = await Tools.HttpClient.GetStringAsync(tokenUrl).ConfigureAwait(false);
				var result = JsonSerializer.Deserialize<UntappdTokenResult>(response);

				if (result?.response?.access_token == null)
					return;
				accessToken = result.response.access_token;
				await SecureStorage.SetAsync(VaultID, accessToken).ConfigureAwait(false);
			}
			catch
			{
				// ignored
			}
		}

		public override void Disconnect()
		{
			base.Disconnect();
			timestamp = new DateTime();
			// Keeps minDate high so the cache check fails after sign-out.
			minDate = DateTime.MaxValue.AddYears(-1);
			cache = null;
			url = null;
		}

		public List<UntappdCheckin> ReturnCheckinsByDate(DateTime date)
		{
			return cache?.Where(x => x.date.Date == date).OrderBy(x => x.date).ToList() ?? new List<UntappdCheckin>();
		}

		public async Task<List<UntappdCheckin>> GetCheckins(DateTime date)
		{
			await semaphore.WaitAsync().ConfigureAwait(false);
			try
			{
				// Served from cache only when paging already reached past the date and the cache
				// is under an hour old.
				if (minDate < date && cache != null && DateTime.Now - timestamp < TimeSpan.FromHours(1))
					return ReturnCheckinsByDate(date);

				// After an hour the list is rebuilt from the newest check-ins; otherwise paging
				// resumes from the stored next link.
				if (DateTime.Now - timestamp > TimeSpan.FromHours(1) || cache == null)
				{
					url = "https://api.untappd.com/v4/user/checkins?limit=50&access_token=" + accessToken;
					cache = new List<UntappdCheckin>();
				}
				timestamp = DateTime.Now;

				do
				{
					UntappdCheckinsResult result;
					using (var stream = await Tools.HttpClient.GetStreamAsync(url).ConfigureAwait(false))
						result = await JsonSerializer.DeserializeAsync<UntappdCheckinsResult>(stream).ConfigureAwait(false);

					var items = result.response.checkins.items;
					cache.AddRange(items);

					// The next page holds the check-ins older than max_id; an empty page or a
					// missing max_id means the first check-in has been reached.
					var maxId = result.response.pagination?.MaxId;
					url = items.Length > 0 && maxId != null ? "https://api.untappd.com/v4/user/checkins?limit=50&access_token=" + accessToken + "&max_id=" + maxId : null;
					minDate = url != null ? items.Min(x => x.date) : DateTime.MinValue.AddYears(1);
				} while (minDate > date && url != null);
			}
			catch (HttpRequestException ex) when (ex.StatusCode == System.Net.HttpStatusCode.Unauthorized)
			{
				// The user revoked the app; the switch shows disconnected from now on.
				Disconnect();
			}
			catch
			{
				// ignored
			}
			finally
			{
				semaphore.Release();
			}
			return ReturnCheckinsByDate(date);
		}
	}

	[Preserve(AllMembers = true)]
	public class UntappdAccessToken
	{
		public string access_token { get; set; }
	}

	[Preserve(AllMembers = true)]
	public class UntappdTokenResult
	{
		public UntappdAccessToken response { get; set; }
	}

	[Preserve(AllMembers = true)]
	public class UntappdUser
	{
		public string user_name { get; set; }
	}

	[Preserve(AllMembers = true)]
	public class UntappdBeer
	{
		public string beer_name { get; set; }
		public string beer_style { get; set; }
	}

	[Preserve(AllMembers = true)]
	public class UntappdBrewery
	{
		public string brewery_name { get; set; }
	}

	[Preserve(AllMembers = true)]
	public class UntappdPhoto
	{
		public string photo_img_md { get; set; }
		public string photo_img_og { get; set; }
	}

	[Preserve(AllMembers = true)]
	public class UntappdMediaItem
	{
		public UntappdPhoto photo { get; set; }
	}

	[Preserve(AllMembers = true)]
	public class UntappdMedia
	{
		public int count { get; set; }
		public UntappdMediaItem[] items { get; set; }
	}

	[Preserve(AllMembers = true)]
	public class UntappdCheckin
	{
		public long checkin_id { get; set; }
		/// <summary>
		/// In the form "Sat, 20 Jun 2020 18:02:57 +0000".
		/// </summary>
		public string created_at { get; set; }
		public DateTime date => DateTimeOffset.Parse(created_at, CultureInfo.InvariantCulture).LocalDateTime;
		public UntappdUser user { get; set; }
		public UntappdBeer beer { get; set; }
		public UntappdBrewery brewery { get; set; }
		public UntappdMedia media { get; set; }
		public string Link => $"https://untappd.com/user/{user?.user_name}/checkin/{checkin_id}";
	}

	[Preserve(AllMembers = true)]
	public class UntappdCheckinList
	{
		public int count { get; set; }
		public UntappdCheckin[] items { get; set; }
	}

	[Preserve(AllMembers = true)]
	public class UntappdPagination
	{
		/// <summary>
		/// A number while older check-ins exist; an empty string or null on the last page.
		/// </summary>
		public JsonElement max_id { get; set; }

		public string MaxId => max_id.ValueKind == JsonValueKind.Number ? max_id.GetRawText() : max_id.ValueKind == JsonValueKind.String && max_id.GetString() != "" ? max_id.GetString() : null;
	}

	[Preserve(AllMembers = true)]
	public class UntappdCheckinsResponse
	{
		public UntappdPagination pagination { get; set; }
		public UntappdCheckinList checkins { get; set; }
	}

	[Preserve(AllMembers = true)]
	public class UntappdCheckinsResult
	{
		public UntappdCheckinsResponse response { get; set; }
	}
}
