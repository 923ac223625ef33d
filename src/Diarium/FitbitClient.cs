/*
 * Connects to Fitbit through the OAuth implicit flow and turns a day's activity and sleep data
 * into Fitbit events on a diary entry. The token is stored as JSON in SecureStorage under VaultID
 * and reloaded in the constructor. GetData checks the token's expiry, reconnects if needed and,
 * depending on the granted scopes, starts the activity and sleep loaders. Each loader calls the
 * web API on a background task and adds its events to entry.AllEvents on the UI thread. Sleep is
 * fetched in 100-day blocks and kept per day in sleepCache, so later entries in that range are
 * served without a request.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Android.Content;
using MeltaRo;
using SQLite;
using Xamarin.Essentials;

namespace Diarium
{
    public class FitbitClient : FeedClient
    {
        private const string clientID = "YOUR_FITBIT_CLIENT_ID";
        public const string CallbackUri = "fitbit-your-client-id://redirect";
        /// <summary>
        /// The scopes are separated by spaces. GetData later checks the granted scope string for
        /// "sleep" and "activity" to decide which loaders run.
        /// </summary>
        private const string scope = "activity heartrate sleep";

        /// <summary>
        /// A single shared instance, created with the class, so the token load in the constructor
        /// starts as soon as the type is first used.
        /// </summary>
        public static FitbitClient Current = new FitbitClient();

        /// <summary>
        /// This is null until the stored token has loaded or Connect succeeds, and it is set back
        /// to null by Disconnect. GetData reads its expiry and scope.
        /// </summary>
        FitbitTokenResult tokenResult;

        protected override string VaultID => "Fitbit";

        /// <summary>
        /// Keyed by calendar date (time part zero). An empty list means the day was fetched and had
        /// no sleep records, which is different from a missing key.
        /// </summary>
        readonly ConcurrentDictionary<DateTime, List<FitbitSleep>> sleepCache = new ConcurrentDictionary<DateTime, List<FitbitSleep>>();

        public FitbitClient()
        {
            // Loading runs in the background, so for a short time after construction the token is
            // not yet available.
            Tools.Forget(Task.Run(async () =>
            {
                var json = await SecureStorage.GetAsync(VaultID).ConfigureAwait(false);
                if (json != null)
                {
                    tokenResult = JsonSerializer.Deserialize<FitbitTokenResult>(json);
                    accessToken = tokenResult.access_token;
                }
            }));
        }

        public override async Task Connect()
        {
            // Only the pro version may connect; other users see the upgrade prompt instead.
            if (!App.IsProVersion)
            {
                App.ShowProFeaturePrompt();
                return;
            }
            try
            {
                // response_type=token asks for the access token directly in the redirect, with a
                // requested lifetime of 31536000 seconds (365 days). If anything throws, the empty
                // catch below ends the call with no change to the stored token.
                var authResult = new WebAuthenticatorResult(await MeltaRo.UnifiedAuth.AuthenticateAsync($"https://www.fitbit.com/oauth2/authorize?client_id={clientID}&response_type=token&expires_in=31536000&redirect_uri={Uri.EscapeDataString(CallbackUri)}&scope={Uri.EscapeDataString(scope)}", CallbackUri).ConfigureAwait(false));

                if (authResult.AccessToken != null)
                {
                    accessToken = authResult.AccessToken;
                    // Only the token, its expiry and the granted scope are kept; these are the
                    // fields GetData relies on.
                    tokenResult = new FitbitTokenResult()
                    {
                        access_token = authResult.AccessToken,
                        accessTokenExpiration = authResult.ExpiresIn.Value,
                        scope = authResult.Get("scope"),
                    };
                    await SecureStorage.SetAsync(VaultID, JsonSerializer.Serialize(tokenResult)).ConfigureAwait(false);
                }
            }
            catch { }
        }

        public override void Disconnect()
        {
            // Clearing the cache as well means data from the old account is not shown after
            // another sign-in.
            base.Disconnect();

            tokenResult = null;
            sleepCache.Clear();
        }

        /// <summary>
        /// Returns at once; all work happens on background tasks.
        /// </summary>
        public override void GetData(DiaryEntry entry)
        {
            if (!IsLoggedIn) return;
                Tools.Forget(Task.Run(async () =>
                {
                    // The token is treated as expired one hour early, so it does not run out
                    // during the requests that follow. Reconnecting opens the sign-in UI, so it
                    // has to run on the main thread.
                    if (tokenResult.accessTokenExpiration.AddHours(-1) < DateTime.Now)
                    {
                        Disconnect();
                        await MeltaRo.MainThread.InvokeOnMainThreadAsync(async () => await Connect()).ConfigureAwait(false);
                        // If the user cancels sign-in, the client stays disconnected and nothing
                        // is loaded.
                        if (!IsLoggedIn) return;
                    }
                    // Each loader starts only if the user granted its scope.
                    if (tokenResult.scope.Contains("sleep"))
                        GetSleepData(entry);
                    if (tokenResult.scope.Contains("activity"))
                        GetActivityData(entry);
                }));
        }

        /// <summary>
        /// Makes one request for the entry's daily activity summary and logged exercises. It adds
        /// up to four summary events (steps, resting heart rate, calories, total distance) plus one
        /// event per logged activity.
        /// </summary>
        private void GetActivityData(DiaryEntry entry)
        {
            Tools.Forget(Task.Run(async () =>
            {
                var url = $"https://api.fitbit.com/1/user/-/activities/date/{entry.DiaryEntryId:yyyy-MM-dd}.json";
                using (var requestMessage = new HttpRequestMessage(HttpMethod.Get, url))
                {
                    requestMessage.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", accessToken);
                    // The API expects locales with underscores, so "en-US" is sent as "en_US".
                    requestMessage.Headers.Add("Accept-Locale", CultureInfo.CurrentCulture.Name.Replace('-', '_'));
                    using (var response = await Tools.HttpClient.SendAsync(requestMessage).ConfigureAwait(false))
                    using (var responseStream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                    {
                        var activity = await JsonSerializer.DeserializeAsync<FitbitActivityResult>(responseStream).ConfigureAwait(false);
                        // A missing summary, for example from an error body, ends the call without
                        // adding events.
                        if (activity?.summary == null) return;
                        // The events are collected in a local list and added with one AddRange, so
                        // the UI receives them in a single update.
                        Tools.RunOnUiThread(() =>
                        {
                            List<DiaryEvent> events = new List<DiaryEvent>();
                            // Each summary value that is zero is skipped, so a day with no steps
                            // gets no steps event.
                            if (activity.summary.steps > 0)
                                events.Add(new DiaryEvent(EventType.Fitbit)
                                {
                                    Content = string.Format(Tools.GetString("Steps"), activity.summary.steps.ToString("N0")),
                                    Link = $"https://www.fitbit.com/{entry.DiaryEntryId:yyyy'/'MM'/'dd}"
                                });
                            if (activity.summary.restingHeartRate > 0)
                                events.Add(new DiaryEvent(EventType.Fitbit)
                                {
                                    Content = activity.summary.restingHeartRate.ToString() + " " + Tools.GetString("BeatsPerMinuteAbbreviation"),
                                    Link = $"https://www.fitbit.com/{entry.DiaryEntryId:yyyy'/'MM'/'dd}"
                                });
                            if (activity.summary.caloriesOut > 0)
                                events.Add(new DiaryEvent(EventType.Fitbit)
                                {
                                    Content = $"{activity.summary.caloriesOut:N0} kcal",
                                    Link = $"https://www.fitbit.com/{entry.DiaryEntryId:yyyy'/'MM'/'dd}"
                                });
                            // Only the entry whose activity is "total" is shown; the other
                            // distance entries are ignored.
                            var distanceActivity = activity.summary.distances?.Find(x => x.activity == "total");
                            if (distanceActivity != null && distanceActivity.distance > 0)
                                events.Add(new DiaryEvent(EventType.Fitbit)
                                {
                                    Content = Helper.GetRegionAwareDistance(distanceActivity.distance) ?? "",
                                    Link = $"https://www.fitbit.com/{entry.DiaryEntryId:yyyy'/'MM'/'dd}"
                                });
                            // The text has the form "name: start (duration - distance)". The start
                            // time appears only when hasStartTime is set, and the distance only
                            // when it is above zero.
                            foreach (var item in activity.activities)
                            {
                                var content = item.name;
                                if (item.hasStartTime)
                                    content += ": " + Tools.ToShortTimeStringFixed(DateTime.Parse(item.startTime));
                                content += " (";
                                // duration is read as milliseconds.
                                content += Helper.FormatTimeSpan(TimeSpan.FromMilliseconds(item.duration));
                                if (item.distance > 0)
                                    content += " - " + Helper.GetRegionAwareDistance(item.distance);
                                content += ")";
                                events.Add(new DiaryEvent(EventType.Fitbit)
                                {
                                    Content = content,
                                    Link = $"https://www.fitbit.com/activities/exercise/{item.logId}"
                                });
                            }

                            entry.AllEvents.AddRange(events);
                        });
                    }
                }
            }));
        }

        /// <summary>
        /// Adds one event per cached sleep record for the entry's date, in start-time order. A
        /// missing key or an empty list adds nothing.
        /// </summary>
        private void GetSleepFromCache(DiaryEntry entry)
        {
            if (sleepCache.TryGetValue(entry.DiaryEntryId.Date, out var sleeps) && sleeps.Count > 0)
                Tools.RunOnUiThread(() => entry.AllEvents.AddRange(sleeps.Select(sleep => {
                    DiaryEvent diaryEvent = new DiaryEvent(EventType.Fitbit);
                    diaryEvent.Content = Tools.GetString("Sleep") + ": " + Tools.ToShortTimeStringFixed(sleep.startTime) + " - " + Tools.ToShortTimeStringFixed(sleep.endTime) + " (" + Helper.FormatTimeSpan(TimeSpan.FromMinutes(sleep.minutesAsleep)) + ")";
                    diaryEvent.Link = $"https://www.fitbit.com/sleep/{sleep.dateOfSleep:yyyy-MM-dd}/{sleep.logId}";
                    return diaryEvent;
                })));
        }

        private void GetSleepData(DiaryEntry entry)
        {
            Task.Run(async () =>
            {
                // A cached date, even one with no records, avoids another request.
                if (sleepCache.ContainsKey(entry.DiaryEntryId.Date))
                {
                    GetSleepFromCache(entry);
                    return;
                }

                // The semaphore lets only one sleep request run at a time. A waiting call does not
                // check the cache again after it gets the semaphore.
                await semaphore.WaitAsync().ConfigureAwait(false);
                try
                {
                    // The window ends 50 days after the entry but never after today. For an entry
                    // on day D far in the past, endDate is D+50 and the request starts at D-50, so
                    // the neighbouring days of both older and newer entries are covered.
                    var endDate = new DateTime(Math.Min(entry.DiaryEntryId.Date.AddDays(50).Ticks, DateTime.Today.Ticks));
                    var url = $"https://api.fitbit.com/1.2/user/-/sleep/date/{endDate.AddDays(-100):yyyy-MM-dd}/{endDate:yyyy-MM-dd}.json";
                    using (var requestMessage = new HttpRequestMessage(HttpMethod.Get, url))
                    {
                        requestMessage.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", accessToken);
                        using (var response = await Tools.HttpClient.SendAsync(requestMessage).ConfigureAwait(false))
                        {
                            // On an error status nothing is cached, so a later call will try
                            // again.
                            if (!response.IsSuccessStatusCode) return;
                            using (var responseStream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                            {
                                var sleepResult = await JsonSerializer.DeserializeAsync<FitbitSleepResult>(responseStream).ConfigureAwait(false);
                                // Each of the 100 days ending at endDate gets a list, even an
                                // empty one, so days without sleep are also known to the cache.
                                for (int i = 0; i < 100; i++)
                                {
                                    DateTime date = endDate.AddDays(-i);
                                    // The record's dateOfSleep must equal the loop date exactly,
                                    // so it has to be a plain date with no time part.
                                    sleepCache[date] = sleepResult.sleep.Where(x => x.dateOfSleep == date).OrderBy(x => x.startTime).ToList();
                                }
                                // Called here because the cache check above missed, and the
                                // entry's date is now filled.
                                GetSleepFromCache(entry);
                            }
                        }
                    }
                }
                catch
                {
                    // Any failure is dropped silently; the finally block still releases the
                    // semaphore.
                    return;
                }
                finally
                {
                    semaphore.Release();
                }
            });
        }
    }

    /// <summary>
    /// This is the JSON stored in SecureStorage. Connect fills only access_token, scope and
    /// accessTokenExpiration.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class FitbitTokenResult
    {
        public string access_token { get; set; }
        public int expires_in { get; set; }
        public string refresh_token { get; set; }
        public string scope { get; set; }
        public string code_verifier { get; set; }
        /// <summary>
        /// GetData compares this with the current time less one hour to decide whether to
        /// reconnect.
        /// </summary>
        public DateTimeOffset accessTokenExpiration { get; set; }
    }

    [Preserve(AllMembers = true)]
    public class FitbitSleep
    {
        public System.DateTime dateOfSleep { get; set; }
        public System.DateTime endTime { get; set; }
        public System.Int64 logId { get; set; }
        public System.Int32 minutesAsleep { get; set; }
        public System.DateTime startTime { get; set; }
    }

    [Preserve(AllMembers = true)]
    public class FitbitSleepResult
    {
        public List<FitbitSleep> sleep { get; set; }
    }

    [Preserve(AllMembers = true)]
    public class FitbitActivity
    {
        public System.Int32 calories { get; set; }
        public System.Double distance { get; set; }
        /// <summary>
        /// Milliseconds, converted with TimeSpan.FromMilliseconds when displayed.
        /// </summary>
        public System.Int32 duration { get; set; }
        public Boolean hasStartTime { get; set; }
        public System.Int64 logId { get; set; }
        public System.String name { get; set; }
        /// <summary>
        /// Kept as text and parsed with DateTime.Parse only when hasStartTime is set.
        /// </summary>
        public System.String startTime { get; set; }
        public System.Int32 steps { get; set; }
        
    }

    [Preserve(AllMembers = true)]
    public class Distance
    {
        public System.String activity { get; set; }
        public System.Double distance { get; set; }
    }

    [Preserve(AllMembers = true)]
    public class Summary
    {
        public System.Int32 caloriesOut { get; set; }
        public List<Distance> distances { get; set; }
        public System.Int32 restingHeartRate { get; set; }
        public System.Int32 steps { get; set; }
    }

    [Preserve(AllMembers = true)]
    public class FitbitActivityResult
    {
        /// <summary>
        /// The property names are the lower-case JSON keys that System.Text.Json matches
        /// case-sensitively.
        /// </summary>
        public List<FitbitActivity> activities { get; set; }
        public Summary summary { get; set; }
    }
}
