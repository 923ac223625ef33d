/*
 * Creates a new trackable tag from a typed name and a chosen value kind, either a number or text,
 * and saves it through DatabaseHelper when Add is tapped. The chosen kind is kept as a list index
 * in the type box's Tag. The Add button stays disabled until the name field holds text that is not
 * whitespace.
 */
using Android.OS;
using AndroidX.Fragment.App;
using Google.Android.Material.Dialog;
using Google.Android.Material.TextField;
using MeltaRo;
using static Diarium.Resource;
using AlertDialog_Builder = AndroidX.AppCompat.App.AlertDialog.Builder;

namespace Diarium
{
    public class NewTrackerDialog : DialogFragment
    {
        TextInputEditText? valueField;

        MaterialAutoCompleteTextView? typeBox;

        string[] typeSpinnerItems = { Tools.GetString(String.tags_type_number), Tools.GetString(String.tags_type_value) };

        public override Android.App.Dialog OnCreateDialog(Bundle? savedInstanceState)
        {
            var view = Android.Views.LayoutInflater.From(Activity)!.Inflate(Layout.dialog_new_tag, null)!;
            valueField = view.FindViewById<TextInputEditText>(Id.dialog_tag_value_tv)!;
            typeBox = view.FindViewById<MaterialAutoCompleteTextView>(Id.dialog_tag_value_type_et)!;
            typeBox.SetText(typeSpinnerItems[0], false);
            // Tag holds the selected index so the Add handler does not have to compare display
            // strings. Index 0 maps to TrackNumber and any other index to TrackText.
            typeBox.Tag = 0;
            typeBox.Adapter = new NoFilterArrayAdapter<string>(Activity!, Layout.list_item_menu, typeSpinnerItems!);
            typeBox.ItemClick += (s, e) => typeBox.Tag = e.Position;
            Tools.FocusTextView(valueField);
            var dialog = Tools.SetNegativeButton(new MaterialAlertDialogBuilder(Activity!).SetTitle(String.tags_new_title)!.SetView(view), String.cancel)
                .SetPositiveButton(Resource.String.add, (s, e) =>
                {
                    DiaryTagType type = (int)typeBox.Tag == 0 ? DiaryTagType.TrackNumber : DiaryTagType.TrackText;
                    DatabaseHelper.AddTrackableTag(valueField.Text, type);
                })
                .Create()!;
            // The dialog's buttons exist only once it is shown, so disabling Add and wiring the
            // field's handlers happen here.
            dialog.ShowEvent += (s, e) =>
            {
                var positiveBtn = dialog.GetButton((int)Android.Content.DialogButtonType.Positive);
                // Add starts disabled because the field is empty on open, and TextChanged enables
                // it once any text that is not whitespace is entered.
                positiveBtn.Enabled = false;
                valueField.EditorAction += (sender, args) =>
                {
                    // Enter submits only while Add is enabled, so a blank name can't be added from
                    // the keyboard either.
                    if (Tools.EnterClicked(args) && positiveBtn.Enabled)
                    {
                        positiveBtn.CallOnClick();
                    }
                };

                valueField.TextChanged += (sender, args) =>
                {
                    positiveBtn.Enabled = !string.IsNullOrWhiteSpace(valueField.Text);
                };
            };
            return dialog;
        }
    }
}
