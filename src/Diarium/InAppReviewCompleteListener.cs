/*
 * Handles completion of a Play Core review-info request. On success it starts the in-app review
 * flow on the stored activity; on failure it logs the exception tagged with the installer package.
 */
using Android.App;
using MeltaRo;
using System;
using System.Collections.Generic;
using Xamarin.Google.Android.Play.Core.Review;
using Xamarin.Google.Android.Play.Core.Tasks;

namespace Diarium
{
    public class InAppReviewCompleteListener : Java.Lang.Object, IOnCompleteListener
    {
        private Activity activity;
        private IReviewManager manager;

        public InAppReviewCompleteListener(IReviewManager manager, Activity activity)
        {
            this.manager = manager;
            this.activity = activity;
        }

        public void OnComplete(Task task)
        {
            if (task.IsSuccessful)
            {
                // GetResult is given the Java class of the expected result, and its return value
                // is cast to the bound ReviewInfo type before launching the flow.
                manager.LaunchReviewFlow(activity, (ReviewInfo)task.GetResult(Java.Lang.Class.FromType(typeof(ReviewInfo))));
            }
            else
            {
                Tools.LogException(task.Exception, new Dictionary<string, string>() { { "installerPkg", Tools.InstallerPackage } });
            }

            // This is set on both paths, so a failed request also counts as the prompt having been
            // shown.
            Settings.UnaskedReviewPromptShown = true;
        }
    }
}
