/*
 * Shows one button per cloud provider. Picking one closes the dialog, stores the matching SyncMode
 * in Settings and starts a sync.
 */
using Android.App;
using Android.OS;
using AndroidX.Fragment.App;
using MeltaRo;
using static MeltaRo.Tools;

namespace Diarium
{
    public class ChooseCloudDialog : DialogFragment
    {
        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            Android.Views.View view = Android.Views.LayoutInflater.From(Activity).Inflate(Resource.Layout.dialog_choose_cloud, null);
            view.FindViewById<Android.Widget.Button>(Resource.Id.choose_cloud_onedrive).Click += Btn_Click;
            view.FindViewById<Android.Widget.Button>(Resource.Id.choose_cloud_google_drive).Click += Btn_Click;
            view.FindViewById<Android.Widget.Button>(Resource.Id.choose_cloud_dropbox).Click += Btn_Click;
            view.FindViewById<Android.Widget.Button>(Resource.Id.choose_cloud_webdav).Click += Btn_Click;
            view.FindViewById<Android.Widget.Button>(Resource.Id.choose_cloud_icloud).Click += Btn_Click;

            return new Google.Android.Material.Dialog.MaterialAlertDialogBuilder(Activity).SetTitle(Resource.String.choose_cloud_title)
                .SetView(view).SetNegativeButton(Resource.String.cancel).Create();
        }

        /// <summary>
        /// All five buttons share this handler and are told apart by view id; an id outside the
        /// five throws. The dialog is dismissed first, so the sync runs after it has closed.
        /// </summary>
        private async void Btn_Click(object sender, System.EventArgs e)
        {
            Android.Widget.Button button = sender as Android.Widget.Button;
            DismissAllowingStateLoss();

            // Settings is updated before Sync is awaited, so the sync runs with the newly chosen
            // mode.
            Settings.SyncMode = button.Id switch
            {
                Resource.Id.choose_cloud_onedrive => SyncMode.OneDrive,
                Resource.Id.choose_cloud_google_drive => SyncMode.GoogleDrive,
                Resource.Id.choose_cloud_dropbox => SyncMode.Dropbox,
                Resource.Id.choose_cloud_webdav => SyncMode.WebDAV,
                Resource.Id.choose_cloud_icloud => SyncMode.iCloud,
                _ => throw new System.Exception("unknown sync mode"),
            };
            await SyncManager.Sync();
        }
    }
}
