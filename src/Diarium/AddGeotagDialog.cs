/*
 * Asks the user whether to attach a found location to a diary entry and lets callers await the
 * answer. ShowAsync wraps the dialog's callback in a TaskCompletionSource. On accept, the callback
 * sets the entry's location; when the checkbox is ticked, it also stores the choice in Settings.
 * Button presses and the fragment's destruction all go through InvokeCallback, which fires the
 * callback at most once.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Gms.Maps.Model;
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using Google.Android.Material.CheckBox;
using Google.Android.Material.Dialog;
using MeltaRo;

namespace Diarium
{
    public class AddGeotagDialog : DialogFragment
    {
        /// <summary>
        /// Set only by the parameterless constructor, which Android uses when it rebuilds the
        /// fragment; such an instance has no callback, so it closes itself straight away.
        /// </summary>
        private bool recreated;
        private Action<bool, bool> callback;

        public static Task ShowAsync(DiaryEntry entry, LatLng latLng)
        {
            if (Tools.RunningActivity is FragmentActivity fragmentActivity) {
                var tcs = new TaskCompletionSource<bool>();

                Tools.ShowAllowStateLoss(new AddGeotagDialog((addGeotag, saveChoice) => {
                    if (addGeotag)
                        entry.Location = latLng;

                    if (saveChoice)
                        Settings.AddFoundGeotag = addGeotag ? AddFoundGeotag.Yes : AddFoundGeotag.No;

                    tcs.SetResult(true);
                }), fragmentActivity.SupportFragmentManager, "addgeotag");

                return tcs.Task;
            }

            // No fragment-capable activity is running, so nothing is shown, the entry keeps its
            // location and the caller continues at once.
            return Task.CompletedTask;
        }

        public AddGeotagDialog(Action<bool, bool> callback = null)
        {
            this.callback = callback;
        }

        public AddGeotagDialog()
        {
            this.recreated = true;
        }

        public override void SetupDialog(Dialog dialog, int style)
        {
            base.SetupDialog(dialog, style);
            if(recreated) {
                DismissAllowingStateLoss();
            }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            // Completes the awaiting task as "deny, don't save" when the dialog goes away without
            // a button press. After a button press the callback is already null, so SetResult is
            // not called a second time.
            InvokeCallback(false, false);
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            if(recreated) {
                // Empty dialog because we using DismissAllowingStateLoss()
                return base.OnCreateDialog(savedInstanceState);
            }

            var view = LayoutInflater.From(Activity).Inflate(Resource.Layout.add_geotag_dialog, null);
            var cb = view.FindViewById<MaterialCheckBox>(Resource.Id.dialog_add_geotag_cb);
            // Back presses and outside taps cannot close it, so the result comes from one of the
            // two buttons or from destruction.
            Cancelable = false;

            return new MaterialAlertDialogBuilder(Activity)
                .SetTitle(Resource.String.add_geotag)
                .SetView(view)
                .SetPositiveButton(Resource.String.f2accept, (s, ev) => InvokeCallback(true, cb.Checked))
                .SetNegativeButton(Resource.String.f2deny, (s, ev) => InvokeCallback(false, cb.Checked))
                .Create();
        }

        private void InvokeCallback(bool addGeotag, bool saveChoice)
        {
            this.callback?.Invoke(addGeotag, saveChoice);
            this.callback = null;
        }
    }
}
