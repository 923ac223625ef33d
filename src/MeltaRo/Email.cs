/*
 * Opens a mail app prefilled with a fixed recipient, the given subject and the given body, or
 * shows a short toast when no app can handle the request.
 */
using Android.Content;
using Android.Net;
using Android.Webkit;
using Android.Widget;
using Google.Android.Material.Dialog;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;



namespace MeltaRo
{
    public static class Email
    {
        public static Task ComposeAsync(string subject, string body)
        {
            var to = "feedback@developer.example";
            // ActionSendto with a bare mailto: URI limits the choice to email apps. The recipient
            // goes into ExtraEmail as an array, because that extra takes a list of addresses.
            var intent = new Intent(Intent.ActionSendto).SetData(Android.Net.Uri.Parse("mailto:")).PutExtra(Intent.ExtraEmail, new[] { to }).PutExtra(Intent.ExtraSubject, subject).PutExtra(Intent.ExtraText, body).SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTop);

            // Support is checked first, so StartActivity is never called without a handler. Both
            // paths return an already completed task, since nothing is awaited.
            if (!Tools.IsIntentSupported(intent))
            {
                Tools.ShowToast("no mail app fround", ToastLength.Short);
                return Task.CompletedTask;
            }

            Platform.AppContext.StartActivity(intent);
            return Task.CompletedTask;
        }
    }
}
