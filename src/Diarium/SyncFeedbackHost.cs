/*
 * Shows sync progress text on a loading overlay of the main activity. The constructor sets a login
 * message, ShowMessage stores and displays text, and SetUI attaches or detaches the screen, then
 * shows the stored message again.
 */
using Android.Views;
using Android.Widget;
using MeltaRo;

namespace Diarium;

public class SyncFeedbackHost {
  string lastMessage;
  string lastProgress;
  LinearLayout loadingOverlay;
  TextView overlayMsg;
  /// <summary>
  /// Adds the progress in parentheses only when it is not empty, e.g. "Syncing (3/10)".
  /// </summary>
  public string Message { get { return lastMessage + (lastProgress != string.Empty ? " (" + lastProgress + ")" : string.Empty); } }

  public MainActivity UI { get; set; }

  public void SetUI(MainActivity ui) {
    if (ui != null) {
      // Blocks touches on the window while the overlay is visible; passing null clears this flag
      // again.
      ui.Window.AddFlags(WindowManagerFlags.NotTouchable);
      loadingOverlay = ui.FindViewById<LinearLayout>(Resource.Id.loadingPanel);
      overlayMsg = loadingOverlay.FindViewById<TextView>(Resource.Id.overlayMsg);
      loadingOverlay.Visibility = ViewStates.Visible;
    } else {
      UI?.Window?.ClearFlags(WindowManagerFlags.NotTouchable);
      if (loadingOverlay != null) loadingOverlay.Visibility = ViewStates.Gone;
    }
    this.UI = ui;
    ShowMessage(lastMessage, lastProgress);
  }

  public void ShowMessage(string message, string progress = "") {
    lastMessage = message;
    lastProgress = progress;
    var _overlayMsg = overlayMsg;
    if (_overlayMsg != null) {
      Tools.RunOnUiThread(() => _overlayMsg.Text = Message);
    }
  }

  public SyncFeedbackHost() {
    lastMessage = string.Format(Tools.GetString("LoggingIntoCloudService"), Settings.SyncMode == SyncMode.GoogleDrive ? "Google Drive" : Settings.SyncMode.ToString());
    lastProgress = string.Empty;
  }

}
