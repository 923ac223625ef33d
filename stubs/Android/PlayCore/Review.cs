// Stand-in for Play Core's in-app review (Xamarin.Google.Android.Play.Core): the request succeeds and
// the review flow completes without showing anything; the requests are recorded.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Google.Android.Play.Core.Tasks;

namespace Xamarin.Google.Android.Play.Core.Review
{
    public interface IReviewManager : global::Android.Runtime.IJavaObject
    {
        Task RequestReviewFlow();
        Task LaunchReviewFlow(Activity activity, ReviewInfo reviewInfo);
    }

    public static class ReviewManagerFactory
    {
        public static IReviewManager Create(Context context) => new ReviewManager();
    }

    public class ReviewInfo : Java.Lang.Object
    {
        internal ReviewInfo() { }
    }

    /// <summary>The manager the factory hands out; Requests lists what the app asked of it.</summary>
    public class ReviewManager : Java.Lang.Object, IReviewManager
    {
        internal ReviewManager() { }

        /// <summary>What the app asked for, in order ("request", "launch").</summary>
        public static readonly List<string> Requests = new List<string>();

        public Task RequestReviewFlow()
        {
            lock (Requests)
            {
                Requests.Add("request");
            }
            return Task.Completed(new ReviewInfo());
        }

        public Task LaunchReviewFlow(Activity activity, ReviewInfo reviewInfo)
        {
            lock (Requests)
            {
                Requests.Add("launch");
            }
            global::Android.Host.Raise("in-app review flow launched");
            return Task.Completed(null);
        }
    }
}

namespace Xamarin.Google.Android.Play.Core.Tasks
{
    public interface IOnCompleteListener : global::Android.Runtime.IJavaObject
    {
        void OnComplete(Task task);
    }

    /// <summary>A finished task: its listeners run on the UI thread.</summary>
    public class Task : Java.Lang.Object
    {
        private readonly Java.Lang.Object result;

        private Task(Java.Lang.Object result, Java.Lang.Exception exception)
        {
            this.result = result;
            Exception = exception;
        }

        internal static Task Completed(Java.Lang.Object result) => new Task(result, null);

        public bool IsSuccessful => Exception == null;
        public Java.Lang.Exception Exception { get; }

        public Java.Lang.Object GetResult(Java.Lang.Class exceptionType)
        {
            if (Exception != null)
            {
                throw Exception;
            }
            return result;
        }

        public Task AddOnCompleteListener(IOnCompleteListener listener)
        {
            new Handler(Looper.MainLooper).Post(() => listener.OnComplete(this));
            return this;
        }
    }
}
