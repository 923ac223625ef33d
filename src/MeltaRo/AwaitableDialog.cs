/*
 * Shows a Material alert dialog as a DialogFragment and exposes the user's choice as a
 * Task<DialogResult>. ShowAsync passes a callback that completes the task. Each button and the
 * dismiss path report through InvokeCallback, which clears the callback so only the first result
 * counts. If the system recreates the fragment, it comes back through the parameterless
 * constructor with no callback or content and dismisses itself at once.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using Google.Android.Material.Dialog;
using Java.Lang;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace MeltaRo
{
    public class AwaitableDialog : AndroidX.Fragment.App.DialogFragment
    {
        private bool recreated;

        private bool canDismiss;
        private Action<DialogResult> callback;

        private string content;
        private int title;
        private int positiveBtn;
        private int negativeBtn;
        private int neutralBtn;

        public static bool DialogShown(FragmentActivity activity)
        {
            return activity.SupportFragmentManager.Fragments.Any(x => x is AwaitableDialog);
        }

        public static Task<DialogResult> ShowAsync(int title,
            string content,
            int positiveBtn,
            int negativeBtn = 0,
            int neutralBtn = 0,
            bool canDismiss = false)
        {
            // Without a running FragmentActivity nothing is shown and the caller gets Canceled at
            // once.
            if (!(Tools.RunningActivity is FragmentActivity activity))
                return Task.FromResult(DialogResult.Canceled);

            var tcs = new TaskCompletionSource<DialogResult>();
            Tools.ShowAllowStateLoss(new AwaitableDialog(title, content, positiveBtn, negativeBtn, neutralBtn, canDismiss,
                x => tcs.SetResult(x)), activity.SupportFragmentManager, "awaitabledialog");

            return tcs.Task;
        }

        public AwaitableDialog(int title,
            string content,
            int positiveBtn,
            int negativeBtn,
            int neutralBtn,
            bool canDismiss,
            Action<DialogResult> callback = null)
        {
            this.callback = callback;
            this.title = title;
            this.content = content;
            this.canDismiss = canDismiss;
            this.positiveBtn = positiveBtn;
            this.negativeBtn = negativeBtn;
            this.neutralBtn = neutralBtn;
        }

        /// <summary>
        /// The framework uses this constructor to restore fragments, and the original text and
        /// callback are gone by then.
        /// </summary>
        public AwaitableDialog()
        {
            this.recreated = true;
        }

        public override void SetupDialog(Dialog dialog, int style)
        {
            base.SetupDialog(dialog, style);

            // A restored dialog has nothing to show and no one waiting, so it closes immediately.
            if (recreated)
            {
                DismissAllowingStateLoss();
            }
        }

        /// <summary>
        /// Button handlers run before the dialog closes, and they already cleared the callback. So
        /// Canceled is reported only for a back press, an outside tap, or a self-dismiss.
        /// </summary>
        public override void OnDismiss(IDialogInterface dialog)
        {
            base.OnDismiss(dialog);
            InvokeCallback(DialogResult.Canceled);
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            if (recreated) { return base.OnCreateDialog(savedInstanceState); }
            // When canDismiss is false, back and outside taps can't close the dialog, so the user
            // has to pick a button.
            Cancelable = canDismiss;
            var builder = new MaterialAlertDialogBuilder(Activity)
                .SetTitle(title)
                .SetMessage(content)
                .SetPositiveButton(positiveBtn, (s, ev) => InvokeCallback(DialogResult.Positive));

            // A resource id of 0 means "no button", as with the defaults in ShowAsync.
            if (negativeBtn != 0)
            {
                builder.SetNegativeButton(negativeBtn, (s, ev) => InvokeCallback(DialogResult.Negative));
            }

            if (neutralBtn != 0)
            {
                builder.SetNeutralButton(neutralBtn, (s, ev) => InvokeCallback(DialogResult.Neutral));
            }

            return builder.Create();
        }

        private void InvokeCallback(DialogResult result)
        {
            // Clearing the callback after the first call keeps the TaskCompletionSource from being
            // set twice.
            callback?.Invoke(result);
            callback = null;
        }
    }
}
