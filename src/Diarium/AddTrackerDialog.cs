/*
 * Adds a value for a trackable tag to the entry open in the host DetailsActivity. The tag travels
 * as its id in the arguments and is reloaded from the database when the dialog is built. Earlier
 * values for the tag are loaded with it and offered as tap-to-fill suggestions. The input is set
 * up as free text or as a signed decimal, depending on the tag type. The Add button stays disabled
 * until the text is non-blank and, for number tags, parses through Helper.TryParseTrackerValue.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Fragment.App;
using Google.Android.Material.TextField;
using MeltaRo;
using static MeltaRo.Tools;

namespace Diarium;

public class AddTrackerDialog : DialogFragment
{
    private DiaryTag tag;
    private DiaryEntry entry;
    private TextInputEditText valueField;

    /// <summary>
    /// Only the id is stored, so a recreated dialog can rebuild itself from its arguments.
    /// </summary>
    public static AddTrackerDialog NewInstance(DiaryTag tag)
    {
        Bundle args = new(1);
        args.PutLong("tagId", tag.DiaryTagId);

        return new AddTrackerDialog
        {
            Arguments = args
        };
    }

    public override Dialog OnCreateDialog(Bundle savedInstanceState)
    {
        Android.Views.View view = Android.Views.LayoutInflater.From(Activity).Inflate(Resource.Layout.dialog_add_tracker, null);
        entry = (Activity as DetailsActivity).Entry;
        tag = DatabaseHelper.FindTag(Arguments.GetLong("tagId"));
        System.Collections.Generic.List<DiaryTag> suggestions = DatabaseHelper.GetAllRelationsForTag(tag);

        view.FindViewById<TextInputLayout>(Resource.Id.add_tracker_value_layout).Hint = MeltaRo.Tools.GetString(tag.Type == DiaryTagType.TrackNumber ? Resource.String.enter_number : Resource.String.enter_words);
        valueField = view.FindViewById<TextInputEditText>(Resource.Id.add_tracker_value);

        // Text tags get plain text input; every other type gets a numeric keyboard that allows a
        // sign and a decimal point.
        valueField.InputType = tag.Type == DiaryTagType.TrackText ? Android.Text.InputTypes.ClassText : Android.Text.InputTypes.ClassNumber | Android.Text.InputTypes.NumberFlagSigned | Android.Text.InputTypes.NumberFlagDecimal;
        if (tag.Type == DiaryTagType.TrackNumber)
        {
            // Both '.' and ',' are allowed so that either decimal separator can be typed, and '-'
            // for negative values. The positive-button check below decides whether the text parses.
            valueField.KeyListener = Android.Text.Method.DigitsKeyListener.GetInstance("0123456789.,-");
        }

        view.FindViewById<MaxHeightRecyclerView>(Resource.Id.add_tracker_suggestions).SetAdapter(new AddTrackerAdapter(suggestions, (Android.Views.View v, int position) =>
        {
            // Tapping a suggestion copies its formatted value into the field and moves the cursor
            // to the end.
            valueField.Text = suggestions[position].RelationValueFormatted;
            valueField.SetSelection(valueField.Text.Length);
        }));

        FocusTextView(valueField);

        AndroidX.AppCompat.App.AlertDialog dialog = new Google.Android.Material.Dialog.MaterialAlertDialogBuilder(Activity)
            .SetTitle(tag.Value)
            .SetView(view)
            .SetNegativeButton(Resource.String.cancel)
            .SetPositiveButton(Resource.String.add, (object s, DialogClickEventArgs e) =>
            {
                DatabaseHelper.AddTrackableTagRelation(tag, entry, valueField.Text);
            })
            .Create();

        // The buttons are fetched in ShowEvent because the dialog creates them only when shown;
        // Add starts disabled since the field is empty.
        dialog.ShowEvent += (s, e) =>
        {
            Android.Widget.Button positiveBtn = dialog.GetButton((int)DialogButtonType.Positive);
            positiveBtn.Enabled = false;

            valueField.EditorAction += (object sender, Android.Widget.TextView.EditorActionEventArgs args) =>
            {
                // The enter key saves only while Add is enabled, so it follows the same validity
                // rule as the button.
                if (MeltaRo.Tools.EnterClicked(args) && positiveBtn.Enabled)
                {
                    positiveBtn.CallOnClick();
                }
            };

            valueField.TextChanged += (object sender, Android.Text.TextChangedEventArgs args) =>
            {
                positiveBtn.Enabled = !System.String.IsNullOrWhiteSpace(valueField.Text) 
                    && (tag.Type == DiaryTagType.TrackText || Helper.TryParseTrackerValue(valueField.Text, out decimal _));
            };
        };

        return dialog;
    }
}
