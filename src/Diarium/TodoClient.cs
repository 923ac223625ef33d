/*
 * Links a Microsoft account and adds the Microsoft To Do tasks completed on a diary day as events.
 * Connect runs the authorization-code sign-in and GetToken exchanges the code or a refresh token
 * at the token endpoint. Connect then stores the tokens in secure storage, and the constructor
 * restores them from there. GetData calls GetTasks, which renews the token when it is close to
 * expiry, queries Microsoft Graph for every task list, and falls back to one new sign-in when a
 * query fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Microsoft.Graph;
using MeltaRo;
using Xamarin.Essentials;
using Task = System.Threading.Tasks.Task;

namespace Diarium
{
	public class TodoClient : FeedClient
	{
		const string CallbackUrl = "todoyourclientid://auth";
		/// <summary>
		/// offline_access asks for a refresh token alongside the access token, so GetTasks can
		/// renew access without a new sign-in.
		/// </summary>
		const string Scope = "Tasks.Read offline_access";

		public static TodoClient Current = new TodoClient();

		protected override string VaultID => "MsToDo";
		string refreshToken;
		DateTime accessTokenExpiration;

		/// <summary>
		/// Task lists are loaded once and reused until Disconnect clears them.
		/// </summary>
		ITodoListsCollectionPage todoLists;

		public TodoClient()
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

		public override void GetData(DiaryEntry entry)
		{
			if (!IsLoggedIn) return;

			Tools.Forget(Task.Run(async () =>
			{
				List<TodoTask> tasks = await GetTasks(entry.DiaryEntryId.Date).ConfigureAwait(false);
				if (tasks.Count == 0) return;

				// Events are added on the UI thread, and each one links to its task by the Graph
				// id.
				Tools.RunOnUiThread(() => entry.AllEvents.AddRange(tasks.Select(task => new DiaryEvent(EventType.ToDo) { Content = task.Title, Link = $"https://to-do.live.com/tasks/id/{task.Id}/details" })));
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
				string url =
					"https://login.microsoftonline.com/common/oauth2/v2.0/authorize?client_id=YOUR_MICROSOFT_CLIENT_ID" +
					"&scope=" + Uri.EscapeDataString(Scope) +
					"&prompt=select_account" +
					"&response_type=code&redirect_uri=" + Uri.EscapeDataString(CallbackUrl);

				WebAuthenticatorResult authResult = new WebAuthenticatorResult(await UnifiedAuth.AuthenticateAsync(url, CallbackUrl).ConfigureAwait(false));
				string code = authResult?.Get("code");
				if (code == null) return;

				await GetToken("authorization_code", code).ConfigureAwait(false);
			}
			catch
			{
			}

			// Tokens are persisted only here, after a sign-in; refreshes made in GetTasks update
			// only the in-memory values.
			if (accessToken == null || refreshToken == null) return;
			await SecureStorage.SetAsync(VaultID, accessToken + Helper.CREDENTIALSEPARATOR + refreshToken + Helper.CREDENTIALSEPARATOR + accessTokenExpiration.Ticks.ToString()).ConfigureAwait(false);
		}

		public override void Disconnect()
		{
			base.Disconnect();

			accessTokenExpiration = default;
			todoLists = null;
		}

		async Task GetToken(string grant_type, string exchangeToken)
		{
			HttpClient httpClient = Tools.HttpClient;

			const string url = @"https://login.microsoftonline.com/common/oauth2/v2.0/token";

			var request = new Dictionary<string, string>
			{
				{ "client_id", "YOUR_MICROSOFT_CLIENT_ID" },
				{ "grant_type", grant_type },
				{ "redirect_uri", CallbackUrl },
				{ "scope", Scope }
			};

			// As in the sign-in, a refresh sends the token under refresh_token and any other grant
			// sends it under code.
			string exchangeTokenType = grant_type == "refresh_token" ? "refresh_token" : "code";
			request[exchangeTokenType] = exchangeToken;

			var postContent = new FormUrlEncodedContent(request);
			HttpResponseMessage response = await httpClient.PostAsync(url, postContent).ConfigureAwait(false);
			string data = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

			TodoAuthResult result = JsonSerializer.Deserialize<TodoAuthResult>(data);
			// Expiry becomes now plus expires_in seconds, e.g. 3600 gives one hour from now.
			accessTokenExpiration = DateTime.Now.AddSeconds(result.expires_in);
			refreshToken = result.refresh_token;
			accessToken = result.access_token;
		}

		public async Task<List<TodoTask>> GetTasks(DateTime date, bool isRetry = false)
		{
			try
			{
				// The access token lasts an hour; the refresh token renews it without a new sign-in.
				if (accessTokenExpiration.AddMinutes(-5) < DateTime.Now)
					await GetToken("refresh_token", refreshToken).ConfigureAwait(false);

				// Each Graph request gets the current access token as a Bearer header.
				var graphClient = new GraphServiceClient(new DelegateAuthenticationProvider(requestMessage =>
				{
					requestMessage.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", accessToken);
					return Task.CompletedTask;
				}));

				todoLists ??= await graphClient.Me.Todo.Lists.Request().GetAsync().ConfigureAwait(false);

				// One query per list fetches tasks whose completion time lies in the 24 hours
				// starting at the day's midnight in UTC; e.g. at UTC+2, a day runs from 22:00 UTC
				// on the previous day to 22:00 UTC.
				var tasks = await Task.WhenAll(todoLists.Select(item => graphClient.Me.Todo.Lists[item.Id].Tasks.Request()
					.Filter($"completedDateTime/dateTime ge '{date.ToUniversalTime():o}' and " +
						$"completedDateTime/dateTime lt '{date.ToUniversalTime().AddDays(1):o}'")
					.GetAsync()).ToArray()).ConfigureAwait(false);

				return tasks.SelectMany(x => x).ToList();
			}
			catch
			{
				// A failure triggers a new interactive sign-in and one retry; a second failure
				// returns an empty list.
				if (isRetry) return new List<TodoTask>();
				
				await Connect();
				return await GetTasks(date, true);
			}
		}
	}

	[SQLite.Preserve(AllMembers = true)]
	public class TodoAuthResult
	{
		public string token_type { get; set; }
		public string scope { get; set; }
		public long expires_in { get; set; }
		public long ext_expires_in { get; set; }
		public string access_token { get; set; }
		public string refresh_token { get; set; }

	}
}
