using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MeltaRo;
using Xamarin.Essentials;

namespace Diarium
{
	/// <summary>
	/// Base of the connected services that add a day's data to an entry. A client counts as
	/// connected while it holds an access token; the token and whatever the client needs with it
	/// are kept in SecureStorage under VaultID.
	/// </summary>
	public abstract class FeedClient
	{
		protected string accessToken;

		/// <summary>
		/// One request at a time per client, so entries opened together share one download and
		/// its cache.
		/// </summary>
		protected readonly SemaphoreSlim semaphore = new SemaphoreSlim(1, 1);

		protected abstract string VaultID { get; }

		public bool IsLoggedIn => accessToken != null;

		/// <summary>
		/// Signs in through the browser; a cancelled or failed sign-in leaves the client
		/// disconnected.
		/// </summary>
		public abstract Task Connect();

		/// <summary>
		/// Forgets the token here and in SecureStorage; subclasses clear their caches as well.
		/// </summary>
		public virtual void Disconnect()
		{
			accessToken = null;
			SecureStorage.Remove(VaultID);
		}

		/// <summary>
		/// Fire-and-forget: returns at once and adds the day's events and media to the entry later,
		/// on the UI thread. Does nothing while disconnected.
		/// </summary>
		public abstract void GetData(DiaryEntry entry);

		/// <summary>
		/// A random PKCE code verifier (RFC 7636): 32 random bytes as unpadded base64url, 43
		/// characters.
		/// </summary>
		protected static string CreateCodeVerifier()
		{
			return Base64Url(RandomNumberGenerator.GetBytes(32));
		}

		/// <summary>
		/// The S256 code challenge that goes with a verifier: base64url of its SHA-256.
		/// </summary>
		protected static string CreateCodeChallenge(string codeVerifier)
		{
			return Base64Url(SHA256.HashData(Encoding.ASCII.GetBytes(codeVerifier)));
		}

		static string Base64Url(byte[] bytes)
		{
			return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
		}

		/// <summary>
		/// Called each time an entry is opened: every connected service, the observances of the
		/// day, and the device's own sources that are switched on add what they have for the day.
		/// </summary>
		public static void GetAllFeeds(DiaryEntry entry)
		{
			foreach (var client in App.FeedClients)
			{
				try
				{
					client.GetData(entry);
				}
				catch (Exception e)
				{
					// One failing service must not keep the others from loading.
					Tools.LogException(e);
				}
			}

			DaysOfTheYearClient.LoadDays(entry);

			if (Settings.IntegrateSystemCalendar)
				Helper.GetCalendarAppointments(entry);

			if (Settings.IntegrateCameraRoll)
				Helper.GetCameraRoll(entry);

			// The plug-in answers with a broadcast that DetailsActivity.ReceiveWorkingHours takes.
			if (Settings.ShowWorkingHours)
				Helper.GetWorkingHours(entry);
		}
	}
}
