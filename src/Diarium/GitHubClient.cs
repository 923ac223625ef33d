using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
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
	/// GitHub client: adds the commits the user authored on a day to an entry as events, one per
	/// commit with its repository and the first line of its message. GitHub's OAuth app tokens do
	/// not expire, so the token is kept until the user disconnects or revokes it.
	/// </summary>
	public class GitHubClient : FeedClient
	{
		const string clientID = "YOUR_GITHUB_CLIENT_ID";
		const string clientSecret = "YOUR_GITHUB_CLIENT_SECRET";
		const string callbackUri = "githubyourclientid://auth";
		// repo lets the search include commits to the user's private repositories.
		const string scope = "repo read:user";

		public static GitHubClient Current = new GitHubClient();

		protected override string VaultID => "GitHub";

		string login;

		readonly Dictionary<DateTime, List<GitHubCommitItem>> cache = new Dictionary<DateTime, List<GitHubCommitItem>>();

		public GitHubClient()
		{
			Tools.Forget(Task.Run(async () =>
			{
				string tokenString = await SecureStorage.GetAsync(VaultID).ConfigureAwait(false);
				if (tokenString != null)
				{
					// Stored as token and user login joined by "   |   ".
					string[] components = tokenString.Split(Helper.CREDENTIALSEPARATOR, StringSplitOptions.None);
					accessToken = components[0];
					login = components[1];
				}
			}));
		}

		public override void GetData(DiaryEntry entry)
		{
			if (!IsLoggedIn) return;

			Tools.Forget(Task.Run(async () =>
			{
				List<GitHubCommitItem> commits = await GetCommits(entry.DiaryEntryId.Date).ConfigureAwait(false);
				if (commits.Count == 0) return;

				Tools.RunOnUiThread(() => entry.AllEvents.AddRange(commits.Select(commit => new DiaryEvent(EventType.GitHub)
				{
					Content = commit.repository.full_name + ": " + commit.commit.message.Split('\n')[0].Trim(),
					Link = commit.html_url
				})));
			}));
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
				string state = Guid.NewGuid().ToString("N");
				string url = "https://github.com/login/oauth/authorize?client_id=" + clientID +
					"&redirect_uri=" + Uri.EscapeDataString(callbackUri) +
					"&scope=" + Uri.EscapeDataString(scope) +
					"&state=" + state;

				var authResult = new WebAuthenticatorResult(await UnifiedAuth.AuthenticateAsync(url, callbackUri).ConfigureAwait(false));
				string code = authResult?.Get("code");

				// A redirect that does not carry the state sent is not the answer to this request.
				if (code == null || authResult.Get("state") != state) return;

				using (var requestMessage = new HttpRequestMessage(HttpMethod.Post, "https://github.com/login/oauth/access_token"))
				{
					requestMessage.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
					requestMessage.Content = new FormUrlEncodedContent(new Dictionary<string, string>
					{
						{ "client_id", clientID },
						{ "client_secret", clientSecret },
						{ "code", code },
						{ "redirect_uri", callbackUri }
					});

					using (var response = await Tools.HttpClient.SendAsync(requestMessage).ConfigureAwait(false))
					{
						string data = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
						var result = JsonSerializer.Deserialize<GitHubTokenResult>(data);
						if (result?.access_token == null) return;

						// The search asks for the commits of the signed-in user by login.
						var user = await Get<GitHubUser>("https://api.github.com/user", result.access_token).ConfigureAwait(false);

						accessToken = result.access_token;
						login = user.login;
					}
				}

				await SecureStorage.SetAsync(VaultID, accessToken + Helper.CREDENTIALSEPARATOR + login).ConfigureAwait(false);
			}
			catch
			{
			}
		}

		public override void Disconnect()
		{
			base.Disconnect();

			login = null;
			cache.Clear();
		}

		/// <summary>
		/// GitHub's API turns away requests without a User-Agent.
		/// </summary>
		static async Task<T> Get<T>(string url, string token)
		{
			using var requestMessage = new HttpRequestMessage(HttpMethod.Get, url);
			requestMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
			requestMessage.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/vnd.github+json"));
			requestMessage.Headers.UserAgent.Add(new ProductInfoHeaderValue("Diarium", "1.0"));

			using var response = await Tools.HttpClient.SendAsync(requestMessage).ConfigureAwait(false);
			response.EnsureSuccessStatusCode();
			using var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
			return await JsonSerializer.DeserializeAsync<T>(stream).ConfigureAwait(false);
		}

		public async Task<List<GitHubCommitItem>> GetCommits(DateTime date)
		{
			await semaphore.WaitAsync().ConfigureAwait(false);

			try
			{
				// Today is always asked again, since more commits may have been pushed since.
				if (date != DateTime.Today && cache.TryGetValue(date, out List<GitHubCommitItem> cached))
					return cached;

				// The local day, with its UTC offset, so commits are placed by the user's clock.
				string from = new DateTimeOffset(date).ToString("yyyy-MM-dd'T'HH:mm:sszzz", CultureInfo.InvariantCulture);
				string to = new DateTimeOffset(date.AddDays(1).AddSeconds(-1)).ToString("yyyy-MM-dd'T'HH:mm:sszzz", CultureInfo.InvariantCulture);
				string query = $"author:{login} author-date:{from}..{to}";

				var commits = new List<GitHubCommitItem>();

				// Up to 1000 results come in pages of 100; a page that is not full is the last.
				for (int page = 1; page <= 10; page++)
				{
					var result = await Get<GitHubCommitSearchResult>("https://api.github.com/search/commits?sort=author-date&order=asc&per_page=100&page=" + page + "&q=" + Uri.EscapeDataString(query), accessToken).ConfigureAwait(false);
					commits.AddRange(result.items);

					if (result.items.Length < 100 || commits.Count >= result.total_count) break;
				}

				cache[date] = commits;
				return commits;
			}
			catch (HttpRequestException ex) when (ex.StatusCode == System.Net.HttpStatusCode.Unauthorized)
			{
				// The token was revoked on GitHub; the switch shows disconnected from now on.
				Disconnect();
				return new List<GitHubCommitItem>();
			}
			catch
			{
				return new List<GitHubCommitItem>();
			}
			finally
			{
				semaphore.Release();
			}
		}
	}

	[Preserve(AllMembers = true)]
	public class GitHubTokenResult
	{
		public string access_token { get; set; }
		public string token_type { get; set; }
		public string scope { get; set; }
	}

	[Preserve(AllMembers = true)]
	public class GitHubUser
	{
		public string login { get; set; }
	}

	[Preserve(AllMembers = true)]
	public class GitHubCommitAuthor
	{
		public DateTimeOffset date { get; set; }
	}

	[Preserve(AllMembers = true)]
	public class GitHubCommit
	{
		public string message { get; set; }
		public GitHubCommitAuthor author { get; set; }
	}

	[Preserve(AllMembers = true)]
	public class GitHubRepository
	{
		public string full_name { get; set; }
	}

	[Preserve(AllMembers = true)]
	public class GitHubCommitItem
	{
		public string sha { get; set; }
		public string html_url { get; set; }
		public GitHubCommit commit { get; set; }
		public GitHubRepository repository { get; set; }
	}

	[Preserve(AllMembers = true)]
	public class GitHubCommitSearchResult
	{
		public int total_count { get; set; }
		public GitHubCommitItem[] items { get; set; }
	}
}
