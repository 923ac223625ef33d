/*
 * Shows a rename dialog for a media item, with the current name prefilled and fully selected. The
 * name and the id string travel through the arguments bundle. Pressing Enter in the field or
 * tapping OK both end in Rename, which passes the id and the new text to the host if it is a
 * MediaActivity or a DetailsActivity.
 */
using AndroidX.Fragment.App;

using Google.Android.Material.Dialog;

using AlertDialog_Builder = AndroidX.AppCompat.App.AlertDialog.Builder;

using Bundle = Android.OS.Bundle;

using System;

namespace Diarium
{
    public class EditMediaDialog : DialogFragment
    {
        public static EditMediaDialog NewInstance(DiaryMedia media)
        {
            var frag = new EditMediaDialog { Arguments = new Bundle(1) };
            frag.Arguments.PutString("name", media.Name);
            frag.Arguments.PutString("id", media.DiaryMediaId.ToString());
            return frag;
        }

        public override Android.App.Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var view = Android.Views.LayoutInflater.From(Activity).Inflate(Resource.Layout.dialog_media_rename, null)!;
            Google.Android.Material.TextField.TextInputEditText input = view.FindViewById<Google.Android.Material.TextField.TextInputEditText>(Resource.Id.dialog_media_rename_new_name_et)!;
            input.Text = Arguments!.GetString("name");
            input.RequestFocus();
            input.SelectAll();
            // Enter renames and then closes the dialog itself, because the keyboard action does
            // not go through the dialog's OK button.
            input.EditorAction += (se, ev) =>
            {
                if (MeltaRo.Tools.EnterClicked(ev))
                {
                    Rename(input.Text);
                    DismissAllowingStateLoss();
                }
            };
            MeltaRo.Tools.FocusTextView(input);
            return MeltaRo.Tools.SetNegativeButton(new MaterialAlertDialogBuilder(Context!).SetTitle(Resource.String.media_rename)!.SetView(view), Resource.String.cancel)
                .SetPositiveButton(Resource.String.ok, (se, ev) =>
                {
                    Rename(input.Text);
                })
                .Create()!;
        }

        void Rename(string? text)
        {
            // The text is passed on without any check, so an empty or null name reaches the host's
            // RenameMedia unchanged.
            string mediaId = Arguments!.GetString("id")!;
            (Activity as MediaActivity)?.RenameMedia(mediaId, text);
            (Activity as DetailsActivity)?.RenameMedia(mediaId, text);
        }
    }
}
