/*
 * Looks up the named observances for an entry's day and attaches each one to the entry as a
 * DaysOfTheYear event. The web request runs on a background task and is not awaited. The JSON
 * response is deserialized into DaysOfTheYearResponse and DayOfTheYear, and the resulting events
 * are added on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using MeltaRo;
using SQLite;

namespace Diarium
{
    public static class DaysOfTheYearClient
    {
        public static void LoadDays(DiaryEntry entry)
        {
            // When the setting is off, no request is made and the entry gets no events from this
            // source.
            if (!Settings.ShowDaysOfTheYear) return;

            Tools.Forget(Task.Run(async () =>
            {
                // The entry ID is the entry's date; its year/month/day become the path of the
                // request.
                var date = entry.DiaryEntryId;
                // The quoted slashes in the format are literal, so the date is written
                // year/month/day with slashes whatever the culture's date separator, for example
                // .../date/2020/03/01/.
                var url = $"https://www.daysoftheyear.com/api/v1/date/{date:yyyy'/'MM'/'dd}/";
                using (var requestMessage = new HttpRequestMessage(HttpMethod.Get, url))
                {
                    requestMessage.Headers.Add("X-Api-Key", "YOUR_DAYSOFTHEYEAR_API_KEY");
                    using (var response = await Tools.HttpClient.SendAsync(requestMessage).ConfigureAwait(false))
                    using (var responseStream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                    {
                        // The status code is never checked, so an error reply is parsed as if it
                        // were data.
                        var result = await JsonSerializer.DeserializeAsync<DaysOfTheYearResponse>(responseStream).ConfigureAwait(false);
                        // An empty list returns before touching the UI thread.
                        if (result.data.Count == 0) return;
                        // AllEvents is only changed on the UI thread, and all days are added in
                        // one AddRange.
                        Tools.RunOnUiThread(() => {
                            entry.AllEvents.AddRange(result.data.Select(day => {
                                // Names are HTML-decoded because entities such as &amp; would
                                // otherwise appear as literal text.
                                return new DiaryEvent(EventType.DaysOfTheYear)
                                {
                                    Content = WebUtility.HtmlDecode(day.name),
                                    Link = day.url,
                                };
                            }));
                        });
                    }
                }
            }));
        }
    }

    [Preserve(AllMembers = true)]
    public class DaysOfTheYearResponse
    {
        /// <summary>
        /// The lower-case property names match the JSON keys. System.Text.Json matches names
        /// case-sensitively by default, so renaming these properties would leave them empty.
        /// </summary>
        public List<DayOfTheYear> data { get; set; }
    }

    [Preserve(AllMembers = true)]
    public class DayOfTheYear
    {
        public string name { get; set; }
        public string url { get; set; }
    }
}
