/*
 * Runs the diary data settings screen: it ties the sync mode and auto-sync lists to Settings, and
 * wires the import, export, share, reset, migration, statistics and sign-out entries to dialogs
 * and activity-result launchers. Every launcher is registered while the preferences are being
 * created, and its callback does the work once the picked file or target comes back. Successful
 * import, reset and migration all end in an app restart. TrySetCloudUser is the one place that
 * updates the visibility and summary of the sync-related entries, and it is called after every
 * change that affects them.
 */
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Widget;
using Google.Android.Material.Dialog;
using MeltaRo;
using AndroidX.Activity.Result;
using AndroidX.Activity.Result.Contract;
using AndroidX.Preference;
using System;
using System.IO;
using System.Threading.Tasks;
using AndroidX.AppCompat.App;
using System.IO.Compression;
using System.Text;

namespace Diarium
{
	public class DatabaseSettingsFragment : PreferenceFragmentCompat
	{
		ActivityResultLauncher pickFileLauncher;
		ActivityResultLauncher createFileLauncher;
		ActivityResultLauncher shareFileLauncher;
		ActivityResultLauncher migrateLauncher;

		ListPreference autoSyncPref;
		ListPreference syncModePref;
		Preference resetLoginPref;

		public override void OnCreatePreferences(Bundle savedInstanceState, string rootKey)
		{
			AddPreferencesFromResource(Resource.Xml.diarium);

			// ---------- sync ----------//

			syncModePref = FindPreference("pref_sync_mode") as ListPreference;
			// The list index is the SyncMode integer plus one, so a mode whose value is 0 sits at
			// index 1.
			syncModePref.SetValueIndex((int)Settings.SyncMode + 1);
			// The code up to the first await runs synchronously, so setting e.Handled there still
			// rejects the change. Anything after the await happens once the event has already
			// returned.
			syncModePref.PreferenceChange += async (s, e) =>
			{
				// The stored account is cleared on every mode change, so the summary stays empty
				// until sync has run again.
				Settings.CloudUser = null;
				// Entry values hold the plain enum integer, unlike the index used by
				// SetValueIndex.
				Settings.SyncMode = (SyncMode)int.Parse((string)e.NewValue);
				TrySetCloudUser();

				if (Settings.SyncMode == SyncMode.Disabled)
					return;

				if (!App.IsProVersion)
				{
					IapHelper.ShowFeatureLockedPrompt();
					Settings.SyncMode = SyncMode.Disabled;
					e.Handled = false;
					return;
				}

				// The list stays disabled while the sync runs, so the mode can't be changed again
				// mid-sync. Afterwards the list shows whatever mode Settings holds at that point.
				syncModePref.Enabled = false;
				await SyncManager.Sync();
				try
				{
					syncModePref.SetValueIndex((int)Settings.SyncMode + 1);
					syncModePref.Enabled = true;
					TrySetCloudUser();
				}
				catch (ObjectDisposedException)
				{
					// suppress this exception
				}
			};

			autoSyncPref = FindPreference("pref_autoSync") as ListPreference;
			// This value is stored as the enum integer in text form, which is the same format the
			// handler below parses back.
			autoSyncPref.Value = ((int)Settings.AutoSync).ToString();
			autoSyncPref.PreferenceChange += (s, e) =>
			{
				Settings.AutoSync = (AutoSync)int.Parse((string)e.NewValue);
			};

			// ---------- db ----------//

			// ----- import -----//

			pickFileLauncher = RegisterForActivityResult(new ActivityResultContracts.StartActivityForResult(), new ActivityResultCallback(async (result) =>
			{
				// A cancelled picker returns without a message.
				if (result.ResultCode != (int)Result.Ok)
					return;

				try
				{
					// The picked file is copied to the backup path and checked there. A copy that
					// fails to copy or to pass the check only shows the failure toast with the
					// exception text, and the app does not restart.
					await IOUtil.CopyPickedFile(result.Data.Data, App.DatabaseBackupPath);
					DatabaseHelper.TestDatabase();
					Tools.ShowToast(Resource.String.toast_dataImported, ToastLength.Short);
					MainApplication.Restart(Activity);
				}
				catch (Exception ex)
				{
					Tools.ShowToast($"{Tools.GetString(Resource.String.toast_dataImportFailed)} ({ex.Message})", ToastLength.Long);
				}
			}));

			FindPreference("pref_import_diary").PreferenceClick += (s, e) =>
			{
				new MaterialAlertDialogBuilder(Activity)
					.SetTitle(Resource.String.importDiaryTitle)
					.SetMessage(Resource.String.importDiaryMessage)
					.SetNegativeButton(Resource.String.cancel)
					.SetPositiveButton(Resource.String.pickFile, (se, ev) =>
					{
						// temporary fix for blocking app resumed method on HTC phones
						App.LastPickerTime = DateTime.Now;

						// The picker only offers openable content with an application MIME type.
						pickFileLauncher.Launch(new Intent(Intent.ActionGetContent)
							.AddCategory(Intent.CategoryOpenable)
							.SetType("application/*"));
					})
					.Show();
			};

			// ----- export -----//

			createFileLauncher = RegisterForActivityResult(new ActivityResultContracts.StartActivityForResult(), new ActivityResultCallback(async (result) =>
			{
				if (result.ResultCode != (int)Result.Ok)
					return;

				try
				{
					// The live database file is written to the location the user chose. Failures
					// open an error dialog labelled "backup".
					await IOUtil.WriteToUrl(App.DatabasePath, result.Data.Data);
					Tools.ShowToast(Resource.String.toast_dataExported, ToastLength.Short);
				}
				catch (Exception ex)
				{
					Helper.ShowErrorDialog(ex, "backup");
				}
			}));

			shareFileLauncher = RegisterForActivityResult(new ActivityResultContracts.StartActivityForResult(), new ActivityResultCallback((result) =>
			{
				if (result.ResultCode != (int)Result.Ok)
					return;

				// Only a completed share shows the toast; a dismissed chooser shows nothing.
				Tools.ShowToast(Resource.String.toast_dataExported, ToastLength.Short);
			}));

			FindPreference("pref_export_diary").PreferenceClick += (s, e) =>
			{
				new MaterialAlertDialogBuilder(Activity)
					.SetTitle(Resource.String.backup_diary)
					.SetNegativeButton(Resource.String.cancel)
					.SetItems(new string[]
					{
						Tools.GetString(Resource.String.saveFile),
						Tools.GetString(Resource.String.shareFile)
					}, (sender, args) =>
					{
						if (args.Which == 0)
						{
							Helper.SaveFile(createFileLauncher, "Diarium.diary", "application/octet-stream");
						}
						else
						{
							// create a temporary diary file in the cache folder and share it
							var path = Path.Combine(Context.CacheDir.AbsolutePath, "Diarium.diary");
							// Overwriting lets repeated shares reuse the same cache path without
							// an error.
							File.Copy(App.DatabasePath, path, overwrite: true);

							// The cache copy is exposed through the file provider URI with read
							// permission, so the receiving app can open it without storage access.
							shareFileLauncher.Launch(Intent.CreateChooser(
								new Intent(Intent.ActionSend)
								.SetType("application/octet-stream")
								.PutExtra(Intent.ExtraStream, MyFileProvider.GetUriForPath(path))
								.AddFlags(ActivityFlags.GrantReadUriPermission),
								Tools.GetString(Resource.String.backup_diary)));
						}
					})
					.Show();
			};

			// ----- reset -----//

			FindPreference("pref_reset_diary").PreferenceClick += (s, e) =>
			{
				// The toast and restart run only through the callback passed to the reset
				// confirmation.
				Helper.ConfirmDatabaseReset(() =>
				{
					Tools.ShowToast(Resource.String.toast_dataReset, ToastLength.Short);
					MainApplication.Restart(Activity);
				});
			};

			// ----- migrate -----//

			migrateLauncher = RegisterForActivityResult(new ActivityResultContracts.StartActivityForResult(), new ActivityResultCallback(async (result) =>
			{
				if (result.ResultCode != (int)Result.Ok)
					return;

				var progressDialog = MyProgressDialog.Show(ChildFragmentManager, Resource.String.pleaseWait);
				try
				{
					// dismiss can only called async
					await Task.Delay(10);

					// get file
					Android.Net.Uri uri = result.Data.Data;
					// Only the extension output is used; it selects between plain-text input and a
					// zip archive.
					IOUtil.GetFileName(uri, out string extension);

					// import file
					int imported = 0;

					// One source type also accepts a CSV export. It is read whole and decoded as
					// UTF-8, and every other input is opened as a zip archive.
					if (MigrationDialog.MigrationType == "Daylio" && extension.ToLower() == ".csv")
					{
						byte[] csvData = await IOUtil.ReadPickedFile(uri);
						imported = MigrationHelper.DaylioImport(Encoding.UTF8.GetString(csvData), MigrationCallback);
					}
					else
					{
						using Stream stream = await IOUtil.GetStream(uri);
						using ZipArchive archive = new(stream);

						switch (MigrationDialog.MigrationType)
						{
							case "Day One":
								imported = await MigrationHelper.DayOneImport(archive, MigrationCallback);
								break;
							case "Diaro":
								imported = await MigrationHelper.DiaroImport(archive, MigrationCallback);
								break;
							case "Journey":
								imported = await MigrationHelper.JourneyImport(archive, MigrationCallback);
								break;
							case "Memorize":
								imported = await MigrationHelper.MemorizeImport(archive, MigrationCallback);
								break;
							case "Daylio":
								imported = MigrationHelper.DaylioImport(archive, MigrationCallback);
								break;
							case "Diarly":
								imported = await MigrationHelper.DiarlyImport(archive, MigrationCallback);
								break;
							case "Daybook":
								imported = await MigrationHelper.DaybookImport(archive, MigrationCallback);
								break;

							// An unknown migration type reaches the general catch, so it is logged
							// and shown as an error dialog.
							default: throw new NotSupportedException();
						}

					}

					// restart
					Tools.ShowToast(string.Format(Tools.GetString(Resource.String.migrationFinished), imported), ToastLength.Short);
					MainApplication.Restart(Activity);
				}
				catch (MigrationException ex)
				{
					// Migration errors are expected failures: only their message is shown, and
					// nothing is logged.
					Tools.ShowToast(ex.Message, ToastLength.Long);
				}
				catch (Exception ex)
				{
					Tools.LogException(ex, null);
					Helper.ShowErrorDialog(ex, "migrate");
				}
				finally
				{
					// The dialog is dismissed even when the fragment's state is already saved,
					// because the migration can finish after the user has left.
					progressDialog.DismissAllowingStateLoss();
				}
			}));

			FindPreference("pref_migrate").PreferenceClick += (s, e) =>
			{
				// The dialog gets the launcher, so the file it has the user pick comes back to the
				// migration callback above.
				Tools.ShowAllowStateLoss(new MigrationDialog(migrateLauncher), ChildFragmentManager, "migrate");
			};

			FindPreference("pref_statistics").PreferenceClick += (s, e) =>
			{
				StartActivity(new Intent(Activity, typeof(StatisticsActivity)));
			};

			resetLoginPref = FindPreference("pref_resetLogin");
			resetLoginPref.PreferenceClick += async (s, e) =>
			{
				await SyncManager.ClearCachedAuthTokenAsync();
				Tools.ShowToast(Resource.String.successLogout, ToastLength.Short);

				// set it to disabled to get in the next process
				syncModePref.SetValueIndex(0);
				// The displayed choice is reset to index 0 and the account entries are refreshed.
				TrySetCloudUser();
			};
			// This must follow the lookups of both autoSyncPref and resetLoginPref, because
			// TrySetCloudUser reads both.
			TrySetCloudUser();
		}

		void MigrationCallback(int processed, int total)
		{
			// Fills in the progress text with the processed and total counts, for example 12 and
			// 40.
			MyProgressDialog.SetMessage(string.Format(Tools.GetString(Resource.String.migrationEntriesMigrated), processed, total));
		}

		/// <summary>
		/// Auto-sync is shown only while sync is on. The sign-out entry is shown whenever a cached
		/// token can be cleared, but its summary names the account only when sync is on and a cloud
		/// user is known.
		/// </summary>
		public async void TrySetCloudUser()
		{
			autoSyncPref.Visible = Settings.SyncMode != SyncMode.Disabled;
			resetLoginPref.Visible = await SyncManager.CanClearCachedAuthTokenAsync();
			var isCloudSync = Settings.SyncMode != SyncMode.Disabled && Settings.CloudUser != null;
			resetLoginPref.Summary = isCloudSync ? string.Format(Tools.GetString(Resource.String.manageAccountSummary), Settings.CloudUser) : "";
		}
	}
}
