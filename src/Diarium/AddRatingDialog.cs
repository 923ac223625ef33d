/*
 * Lets the user set an entry's rating with a slider whose whole value lights up to five star
 * images. Each value change is written straight to the entry of the host DetailsActivity, and the
 * activity refreshes its rating display. Touch tracking decides when the dialog closes: lifting a
 * finger dismisses it, and a change that arrives with no finger down is saved and then dismissed
 * at once. The Clear button stores 0 instead.
 */
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Fragment.App;
using Google.Android.Material.Slider;
using MeltaRo;
using static MeltaRo.Tools;

namespace Diarium
{
    public class AddRatingDialog : DialogFragment, IBaseOnChangeListener, Android.Views.View.IOnTouchListener
    {
        private Slider slider;
        private DetailsActivity activity;
        /// <summary>
        /// Set on the first touch down and never cleared; OnValueChange reads it to tell drag
        /// changes apart from other changes.
        /// </summary>
        private bool fingerDown;

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            Android.Views.View view = Android.Views.LayoutInflater.From(Activity).Inflate(Resource.Layout.dialog_add_rating, null);
            activity = Activity as DetailsActivity;
            slider = view.FindViewById<Slider>(Resource.Id.add_rating_slider);
            // The start value is assigned before the change listener is attached, so it does not
            // run OnValueChange, which would save and dismiss right away.
            slider.Value = activity.Entry.Rating;
            slider.SetOnTouchListener(this);
            Tools.AddOnChangeListener(slider, this);

            var d = new Google.Android.Material.Dialog.MaterialAlertDialogBuilder(Activity).SetTitle(Resource.String.rating)
                .SetView(view).SetPositiveButton(Resource.String.save)
                .SetNegativeButton(Resource.String.clear, (object se, DialogClickEventArgs ev) =>
                {
                    activity.Entry.SetRating(0);
                    activity.SetRating();
                }).Create();

            // Stars are drawn once the dialog is shown, so they match the entry's current rating
            // before any change.
            d.ShowEvent += (s, e) =>
            {
                SetRating();
            };

            return d;
        }

        /// <summary>
        /// Star n turns accent when the value exceeds n - 1: a value of 3 lights stars 1 to 3 and
        /// leaves 4 and 5 grey, and 0 leaves all of them grey.
        /// </summary>
        private void SetRating()
        {
            Dialog.FindViewById<Android.Widget.ImageView>(Resource.Id.dialog_add_rating_star1)
                .SetImageResource(slider.Value > 0 ? Resource.Drawable.ic_star_accent : Resource.Drawable.ic_star_grey);
            Dialog.FindViewById<Android.Widget.ImageView>(Resource.Id.dialog_add_rating_star2)
                .SetImageResource(slider.Value > 1 ? Resource.Drawable.ic_star_accent : Resource.Drawable.ic_star_grey);
            Dialog.FindViewById<Android.Widget.ImageView>(Resource.Id.dialog_add_rating_star3)
                .SetImageResource(slider.Value > 2 ? Resource.Drawable.ic_star_accent : Resource.Drawable.ic_star_grey);
            Dialog.FindViewById<Android.Widget.ImageView>(Resource.Id.dialog_add_rating_star4)
                .SetImageResource(slider.Value > 3 ? Resource.Drawable.ic_star_accent : Resource.Drawable.ic_star_grey);
            Dialog.FindViewById<Android.Widget.ImageView>(Resource.Id.dialog_add_rating_star5)
                .SetImageResource(slider.Value > 4 ? Resource.Drawable.ic_star_accent : Resource.Drawable.ic_star_grey);
        }

        public void OnValueChange(Java.Lang.Object p0, float p1, bool p2)
        {
            SetRating();
            // The float value is cast to int, so 3.0 saves 3.
            activity.Entry.SetRating((int)slider.Value);
            activity.SetRating();

            if (!fingerDown)
            {
                DismissAllowingStateLoss();
            }
        }

        public bool OnTouch(Android.Views.View v, Android.Views.MotionEvent e)
        {
            switch (e.ActionMasked)
            {
                case Android.Views.MotionEventActions.Down:
                    fingerDown = true;
                    break;
                case Android.Views.MotionEventActions.Up:
                    DismissAllowingStateLoss();
                    break;
            }
            // Returning false leaves the event to the slider, so dragging still moves it.
            return false;
        }
    }
}
