/*
 * Runs work on the Android main thread. BeginInvokeOnMainThread calls the action at once when the
 * caller is already on the main looper's thread. Otherwise it posts the action to one Handler on
 * the main looper, created on first use. Both InvokeOnMainThreadAsync overloads build on it and
 * pass the posted delegate's outcome back to the caller through a TaskCompletionSource.
 */
using Android.OS;
using System;
using System.Threading.Tasks;

namespace MeltaRo
{
    /// <summary>
    /// Same behaviour as Xamarin.Essentials.MainThread: work runs inline when already on the main
    /// thread, otherwise it is posted to the main looper.
    /// </summary>
    public static class MainThread
    {
        private static Handler handler;

        public static bool IsMainThread => Looper.MyLooper() == Looper.MainLooper;

        public static void BeginInvokeOnMainThread(Action action)
        {
            if (IsMainThread)
            {
                action();
                return;
            }

            if (handler == null)
                handler = new Handler(Looper.MainLooper);
            handler.Post(action);
        }

        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask)
        {
            if (IsMainThread)
                return funcTask();

            var tcs = new TaskCompletionSource<object>();
            // The posted lambda is async void. Any exception from funcTask must therefore be
            // caught here and moved into tcs, or it would be thrown on the main looper instead of
            // reaching the awaiting caller.
            BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await funcTask().ConfigureAwait(false);
                    tcs.SetResult(null);
                }
                catch (Exception e)
                {
                    tcs.SetException(e);
                }
            });
            return tcs.Task;
        }

        public static Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> funcTask)
        {
            if (IsMainThread)
                return funcTask();

            var tcs = new TaskCompletionSource<T>();
            BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    tcs.SetResult(await funcTask().ConfigureAwait(false));
                }
                catch (Exception e)
                {
                    tcs.SetException(e);
                }
            });
            return tcs.Task;
        }
    }
}
