/*
 * Shows a non-cancelable, indeterminate progress dialog as a DialogFragment and tracks the current
 * one in the static Instance. Show stores the title and message in the fragment arguments and
 * commits at once, allowing state loss. SetMessage updates both the arguments and the visible
 * text, so a recreated dialog keeps the latest message. DismissAllowingStateLoss clears Instance,
 * and a fragment that the system recreates after that point dismisses itself in SetupDialog.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using Google.Android.Material.Dialog;
using Google.Android.Material.ProgressIndicator;
using Dialog = Android.App.Dialog;

namespace MeltaRo
{
   /// <summary> Displays a <see cref="ProgressDialog"/> using Fragments and their Handling of
   /// onStop (invalid state exception when state is saved and loading takes a long time).</summary>
   public class MyProgressDialog : DialogFragment
   {
      /// <summary>
      /// The most recently shown or set-up dialog; null once dismissed through
      /// DismissAllowingStateLoss.
      /// </summary>
      public static MyProgressDialog Instance;
      private TextView messageTextView;

      public static MyProgressDialog Show(FragmentManager fragmentManager, int title = -1, string message = null)
      {
         // A title of -1 means no title, and OnCreateDialog checks for it again.
         var args = new Bundle(2);
         args.PutInt("title", title);
         args.PutString("message", message);
         Instance = new MyProgressDialog { Arguments = args };
         fragmentManager.BeginTransaction()
               .Add(Instance, "progress")
               // NOTE: Waiting for the result leads back to https://github.com/xamarin/xamarin-android/issues/3810
               .CommitNowAllowingStateLoss();
         return Instance;
      }

      public override void SetupDialog(Dialog dialog, int style)
      {
         base.SetupDialog(dialog, style);
         // A restored fragment that arrives after the dialog was dismissed closes itself.
         // Otherwise it becomes the current Instance, so SetMessage reaches the recreated
         // fragment.
         if (Instance == null)
         {
            DismissAllowingStateLoss();
            return;
         }
         Instance = this;
      }

      public override Dialog OnCreateDialog(Bundle savedInstanceState)
      {
         var title = Arguments.GetInt("title", -1);

         var padding = Tools.DpToPxRounded(20);
         var mainLayout = new LinearLayout(Context)
         {
            Orientation = Orientation.Horizontal,
            LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent),
         };
         mainLayout.SetGravity(GravityFlags.CenterVertical);
         mainLayout.SetPadding(padding, padding, padding, padding);
         // Equal layout weights split the row between the spinner and the message.
         mainLayout.AddView(new CircularProgressIndicator(Context)
         {
            TrackCornerRadius = Tools.DpToPxRounded(4),
            Indeterminate = true,
            LayoutParameters = new LinearLayout.LayoutParams(0, ViewGroup.LayoutParams.WrapContent, 1)
         });
         mainLayout.AddView(messageTextView = new TextView(Context)
         {
            Id = Android.Resource.Id.Text2,
            Text =  Arguments.GetString("message", string.Empty),
            LayoutParameters = new LinearLayout.LayoutParams(0, ViewGroup.LayoutParams.WrapContent, 1)
            {
               MarginStart = padding,
            }
         });

         // Setting this on the fragment keeps back presses and outside touches from dismissing the
         // dialog.
         Cancelable = false;
         var dialog = new MaterialAlertDialogBuilder(Activity)
               .SetView(mainLayout)
               .Create();
         if (title != -1)
            dialog.SetTitle(title);
         return dialog;
      }

      public override void DismissAllowingStateLoss()
      {
         base.DismissAllowingStateLoss();
         Instance = null;
      }

      public static void SetMessage(string message)
      {
         Instance?._SetMessage(message);
      }

      private void _SetMessage(string message)
      {
         // The arguments are updated as well, so a recreated dialog shows the latest message. The
         // view is null until OnCreateDialog has run.
         Arguments.PutString("message", message);
         if (messageTextView != null)
            messageTextView.Text = message;
      }
   }
}
