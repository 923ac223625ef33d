/*
 * Offers one button for each journal app that can be imported from. Tapping a button stores its
 * label in the static MigrationType, launches a document picker through the launcher the caller
 * supplied, and closes the dialog. An instance recreated by the system has no launcher, so it
 * returns a plain dialog and dismisses itself.
 */
using Android.Content;
using Android.OS;

using AndroidX.Activity.Result;
using AndroidX.Fragment.App;

using Google.Android.Material.Dialog;

using MeltaRo;

using AlertDialog_Builder = AndroidX.AppCompat.App.AlertDialog.Builder;

using Button = Android.Widget.Button;
using LayoutInflater = Android.Views.LayoutInflater;

namespace Diarium
{
    public class MigrationDialog : DialogFragment
    {
        /// <summary>
        /// Static so the value outlives this dialog, which is dismissed before the picker returns a
        /// result.
        /// </summary>
        public static string? MigrationType;

        bool recreated;

        ActivityResultLauncher? migrateLauncher;

        public MigrationDialog(ActivityResultLauncher migrateLauncher) => this.migrateLauncher = migrateLauncher;

        /// <summary>
        /// Used only when the framework restores the fragment, and marks the instance for immediate
        /// dismissal.
        /// </summary>
        public MigrationDialog() => recreated = true;

        public override void SetupDialog(Android.App.Dialog dialog, int style)
        {
            base.SetupDialog(dialog, style);
            if (recreated)
            {
                DismissAllowingStateLoss();
            }
        }

        public override Android.App.Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            if (recreated)
            {
                return base.OnCreateDialog(savedInstanceState);
            }
            var view = LayoutInflater.From(Activity)!.Inflate(Resource.Layout.dialog_migration, null)!;
            view.FindViewById<Button>(Resource.Id.day_one_btn)!.Click += Btn_Click;
            view.FindViewById<Button>(Resource.Id.five_minute_journal_btn)!.Click += Btn_Click;
            view.FindViewById<Button>(Resource.Id.reflectly_btn)!.Click += Btn_Click;
            view.FindViewById<Button>(Resource.Id.daylio_btn)!.Click += Btn_Click;
            view.FindViewById<Button>(Resource.Id.grid_diary_btn)!.Click += Btn_Click;
            view.FindViewById<Button>(Resource.Id.this_day_btn)!.Click += Btn_Click;
            view.FindViewById<Button>(Resource.Id.tapp_btn)!.Click += Btn_Click;
            return MeltaRo.Tools.SetNegativeButton(new MaterialAlertDialogBuilder(Activity!).SetTitle(Resource.String.migration)!.SetView(view), Resource.String.cancel)
                .Create()!;
        }

        void Btn_Click(object? sender, System.EventArgs e)
        {
            // The visible button label becomes the stored type, so the check below depends on the
            // Daylio button's text being exactly "Daylio".
            MigrationType = (sender as Button)!.Text;
            // A Daylio import accepts any file type, while every other source is limited to zip
            // archives.
            migrateLauncher!.Launch(new Intent(Intent.ActionGetContent).AddCategory(Intent.CategoryOpenable).SetType(MigrationType == "Daylio" ? "*/*" : "application/zip"));
            DismissAllowingStateLoss();
        }
    }
}
