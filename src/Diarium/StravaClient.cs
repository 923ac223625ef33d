/*
 * Links a Strava account and turns its activities into diary events and media. Connect runs the
 * OAuth sign-in, and GetLongLivedToken exchanges the code, keeping the access token, refresh token
 * and expiry in memory and in secure storage. The constructor restores them from there. GetData
 * calls GetActivity, which serializes requests with the semaphore, renews the token when needed,
 * fetches a whole month and files it by day into the cache. The day's activities are then added on
 * the UI thread, and their photos are fetched afterward in the background.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using MeltaRo;
using Xamarin.Essentials;

namespace Diarium
{
	public class StravaClient : FeedClient
	{
		public static StravaClient Current = new StravaClient();

		public const string MapsStaticApiKey = "YOUR_GOOGLE_MAPS_STATIC_API_KEY";

		const string clientID = "YOUR_STRAVA_CLIENT_ID";
		const string clientSecret = "YOUR_STRAVA_CLIENT_SECRET";
		const string callbackUri = "stravayourclientid://redirect";
		const string scope = "activity:read_all";
		protected override string VaultID => "Strava";

		string refreshToken;
		DateTime accessTokenExpiration;

		/// <summary>
		/// Restores the value written by GetLongLivedToken: access token, refresh token and expiry
		/// ticks, joined by the credential separator. It runs in the background, so the fields may
		/// still be empty just after construction.
		/// </summary>
		public StravaClient()
		{
			Tools.Forget(Task.Run(async () =>
			{
				string tokenString = await SecureStorage.GetAsync(VaultID).ConfigureAwait(false);
				if (tokenString != null)
				{
					string[] components = tokenString.Split(Helper.CREDENTIALSEPARATOR, StringSplitOptions.None);
					accessToken = components[0];
					refreshToken = components[1];
					accessTokenExpiration = new DateTime(long.Parse(components[2]));
				}
			}));
		}

		/// <summary>
		/// Maps a local midnight to the activities that started on that day; each fetch fills every
		/// day of the month, including empty ones, so later days in that month hit the cache.
		/// </summary>
		Dictionary<DateTime, List<StravaResult>> cache = new Dictionary<DateTime, List<StravaResult>>();

		public override void GetData(DiaryEntry entry)
		{
			if (!IsLoggedIn) return;

			void AddActivity(List<StravaResult> activities)
			{
				async Task LoadPhoto(StravaResult activity)
				{
					// The flag is set on the cached StravaResult, so the detail request runs once
					// per activity and later calls reuse photo_url.
					if (!activity.requested_photo)
					{
						activity.requested_photo = true;

						using var requestMessage = new HttpRequestMessage(HttpMethod.Get, "https://www.strava.com/api/v3/activities/" + activity.id.ToString());
						requestMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
						using var response = await Tools.HttpClient.SendAsync(requestMessage).ConfigureAwait(false);
						using var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);

						// The single-activity response is read into the same StravaResult shape,
						// and its primary photo's "600" URL is kept.
						var photoResult = await JsonSerializer.DeserializeAsync<StravaResult>(stream).ConfigureAwait(false);

						activity.photo_url = photoResult.photos.primary.urls["600"];
					}

					Tools.RunOnUiThread(() => entry.AllMedia.Add(new DiaryMedia
					{
						Type = MediaType.Strava,
						ImageUri = activity.photo_url,
						Link = $"https://www.strava.com/activities/{activity.id}"
					}));
				}

				void AddActivities()
				{
					foreach (StravaResult activity in activities)
					{
						// distance is in meters; dividing by 1000 gives kilometres, e.g. 5234
						// becomes 5.234.
						string distanceString = Helper.GetRegionAwareDistance(activity.distance / 1000);
						// 100 pixels scaled by display density and clamped to the range 100 to
						// 200: density 1.5 gives 150, and density 3 gives 200.
						int mapSizePx = (int)Math.Min(200, Math.Max(100, 100 * Tools.DisplayDensity));

						string polyline = activity.map.summary_polyline;
						// Activities without a summary polyline get no map image, only the event
						// below.
						if (polyline != null)
						{
							// The route is drawn over a static map using the accent colour's hex
							// string minus its first character, followed by FF. The line weight is
							// 3 above 150 pixels and 2 otherwise, and the encoded polyline is
							// appended last.
							entry.AllMedia.Add(new DiaryMedia
							{
								Type = MediaType.Strava,
								ImageUri = $"https://maps.googleapis.com/maps/api/staticmap?key={MapsStaticApiKey}&size={mapSizePx}x{mapSizePx}" +
									$"&path=color:0x{MeltaRo.Tools.ToHex(ColorConverters.ToSystemColor(App.AccentColor), false).Substring(1)}FF|weight:{(mapSizePx > 150 ? 3 : 2)}|enc:" + polyline,
								Link = $"https://www.strava.com/activities/{activity.id}"
							});
						}

						entry.AllEvents.Add(new DiaryEvent(EventType.Strava) { Content = activity.name + " (" + distanceString + ")", Link = $"https://www.strava.com/activities/{activity.id}" });

						if (activity.total_photo_count == 0) continue;
						// Photo loading starts off the UI thread; LoadPhoto returns to the UI
						// thread before adding the media.
						Tools.Forget(Task.Run(() => LoadPhoto(activity)));
					}
				}

				Tools.RunOnUiThread(AddActivities);
			}

			// GetActivity returns an empty list on any failure, so nothing is added in that case.
			Task.Run(async () =>
			{
				List<StravaResult> activities = await GetActivity(entry.DiaryEntryId.Date).ConfigureAwait(false);
				if (activities.Count == 0) return;

				AddActivity(activities);
			});
		}

		public override async Task Connect()
		{
			if (App.IsProVersion == false)
			{
				App.ShowProFeaturePrompt();
				return;
			}

			try
			{
				string url = $"https://www.strava.com/oauth/mobile/authorize?response_type=code&client_id={clientID}&redirect_uri=" + Uri.EscapeDataString(callbackUri) + $"&scope={scope}";
				var authResult = new WebAuthenticatorResult(await UnifiedAuth.AuthenticateAsync(url, callbackUri).ConfigureAwait(false));
				string code = authResult?.Get("code");

				// Sign-in counts only if a code came back and the granted scopes, separated by
				// commas, include activity:read_all; otherwise no token is requested.
				if (code == null || !authResult.Get("scope").Split(',').Any(x => x == scope)) return;
				await GetLongLivedToken(code, "authorization_code").ConfigureAwait(false);
			}
			catch
			{
			}
		}

		public override void Disconnect()
		{
			base.Disconnect();

			// A default expiry makes GetActivity try a refresh first, and clearing the cache stops
			// days loaded for this account from being served later.
			accessTokenExpiration = default;
			cache.Clear();
		}

		async Task GetLongLivedToken(string exchangeToken, string grantType)
		{
			HttpClient httpClient = Tools.HttpClient;

			const string url = @"https://www.strava.com/oauth/token";

			var request = new Dictionary<string, string>
			{
				{ "client_id", clientID },
				{ "client_secret", clientSecret },
				{ "grant_type", grantType }
			};

			// A refresh sends the token under refresh_token, and any other grant sends it under
			// code.
			string exchangeTokenType = grantType == "refresh_token" ? "refresh_token" : "code";
			request[exchangeTokenType] = exchangeToken;

			HttpResponseMessage response = await httpClient.PostAsync(url, new FormUrlEncodedContent(request)).ConfigureAwait(false);
			string data = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

			StravaTokenResult result = JsonSerializer.Deserialize<StravaTokenResult>(data);

			if (result.access_token != null)
			{
				// expires_in is in seconds, e.g. 21600 gives an expiry six hours from now.
				accessTokenExpiration = DateTime.Now.AddSeconds(result.expires_in);
				refreshToken = result.refresh_token;
				accessToken = result.access_token;
				await SecureStorage.SetAsync(VaultID, accessToken + Helper.CREDENTIALSEPARATOR + refreshToken + Helper.CREDENTIALSEPARATOR + accessTokenExpiration.Ticks.ToString()).ConfigureAwait(false);
			}
			else
			{
				// A response without an access token drops the connection.
				Disconnect();
			}
		}

		public async Task<List<StravaResult>> GetActivity(DateTime date)
		{
			await semaphore.WaitAsync().ConfigureAwait(false);

			try
			{
				// Today bypasses the cache, so each call for it refetches the current month; other
				// days are served from the cache once loaded.
				if (date != DateTime.Today && cache.TryGetValue(date, out List<StravaResult> cached))
				{
					return cached;
				}

				// The token is renewed when it expires within the next hour or when the expiry is
				// unset.
				if (accessTokenExpiration.AddHours(-1) < DateTime.Now)
				{
					await GetLongLivedToken(refreshToken, "refresh_token").ConfigureAwait(false);
				}

				DateTime dateStart = date.StartOfMonth();
				var activities = new List<StravaResult>();

				// One request covers the month from its first day up to the first day of the next
				// month, returning at most 200 activities.
				var url = "https://www.strava.com/api/v3/athlete/activities?per_page=200&after=" + dateStart.ToUnixTimeSeconds().ToString();
				DateTime nextMonthStart = dateStart.AddMonths(1);
				url += "&before=" + nextMonthStart.ToUnixTimeSeconds().ToString();

				using (var requestMessage = new HttpRequestMessage(HttpMethod.Get, url))
				{
					requestMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
					using (var response = await Tools.HttpClient.SendAsync(requestMessage).ConfigureAwait(false))
					{
						using (var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
						{
							activities = await JsonSerializer.DeserializeAsync<List<StravaResult>>(stream).ConfigureAwait(false);
						}
					}
				}

				while (dateStart < nextMonthStart)
				{
					// Activities are grouped by the date part of their local start time.
					cache[dateStart] = activities.Where(x => dateStart == x.start_date_local.Date).ToList();
					dateStart = dateStart.AddDays(1);
				}

				return cache[date];
			}
			catch (Exception ex)
			{
				return new List<StravaResult>();
			}
			finally
			{
				semaphore.Release();
			}
		}
	}

	[SQLite.Preserve(AllMembers = true)]
	public class StravaTokenResult
	{
		public int expires_in { get; set; }
		public string refresh_token { get; set; }
		public string access_token { get; set; }
	}

	[SQLite.Preserve(AllMembers = true)]
	public class Map
	{
		public string summary_polyline { get; set; }
	}

	[SQLite.Preserve(AllMembers = true)]
	public class StravaResult
	{
		public string name { get; set; }
		public double distance { get; set; }
		public long id { get; set; }
		public DateTime start_date_local { get; set; }

		public Map map { get; set; }

		public int total_photo_count { get; set; }
		public StravaPhotosSummary photos { get; set; }

		public bool requested_photo { get; set; }
		public string photo_url { get; set; }
	}

	[SQLite.Preserve(AllMembers = true)]
	public class StravaPhotosSummary
	{
		public StravaPhoto primary { get; set; }
	}

	[SQLite.Preserve(AllMembers = true)]
	public class StravaPhoto
	{
		public Dictionary<string, string> urls { get; set; }
	}
}
