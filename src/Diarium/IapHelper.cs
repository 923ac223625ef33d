/*
 * Shows the upgrade prompts. Each Show method builds a dialog on the currently running activity
 * with its own title and message, a button that opens the purchase screen and a "no" button, and
 * does nothing when no activity is running. ShowProVersionScreen starts IapActivity from whatever
 * context it is given.
 */
using System;
using Android.Content;
using Android.OS;
using AndroidX.AppCompat.App;
using Google.Android.Material.Dialog;
using MeltaRo;

namespace Diarium
{
    public static class IapHelper
    {
        public static void ShowFeatureLockedPrompt()
        {
			Android.App.Activity activity = Tools.RunningActivity;
            if (activity == null) return;
			
            // The positive handler captures activity, so the purchase screen is started from the
            // same activity that showed the dialog.
            _ = Tools.SetNegativeButton(new MaterialAlertDialogBuilder(activity)
                .SetTitle(Resource.String.featurelocked)
                .SetMessage(Resource.String.featurelockedmessage)
                .SetPositiveButton(Resource.String.proversion, (object s, DialogClickEventArgs ev) => ShowProVersionScreen(activity)), Resource.String.bNo)
                .Show();
        }

        public static void ShowMaxAttachmentsPrompt()
        {
			Android.App.Activity activity = Tools.RunningActivity;
            if (activity == null) return;
			
            _ = Tools.SetNegativeButton(new MaterialAlertDialogBuilder(activity)
                .SetTitle(Resource.String.featurelocked)
                .SetMessage(Resource.String.featurelocked_maxattachments)
                .SetPositiveButton(Resource.String.proversion, (object s, DialogClickEventArgs ev) => ShowProVersionScreen(activity)), Resource.String.bNo)
                .Show();
        }

        public static void ShowTrialExpiredPrompt()
        {
			Android.App.Activity activity = Tools.RunningActivity;
            if (activity == null) return;
			
            _ = Tools.SetNegativeButton(new MaterialAlertDialogBuilder(activity)
                .SetTitle(Resource.String.trialEndedTitle)
                .SetMessage(Resource.String.trialEndedMessage)
                .SetPositiveButton(Resource.String.proversion, (object s, DialogClickEventArgs ev) => ShowProVersionScreen(activity)), Resource.String.bNo)
                .Show();
        }

		public static void ShowProVersionScreen(Context ctx)
		{
			ctx.StartActivity(new Intent(ctx, typeof(IapActivity)));
		}
	}
}
