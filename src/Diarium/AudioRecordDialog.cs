/*
 * Records a mono AAC clip from the microphone into one fixed temp file, lets the user play it
 * back, and on Save stores the file's bytes as media of the given entry. The button handlers form
 * a small state machine. Record enables Stop and Pause; Stop enables Play, Reset and Save; Reset
 * returns to the Record-only state. Each handler first disables everything through
 * MakeAllButtonsDisabled and then enables what the next state allows. One timer, ticking every 40
 * ms, drives both the elapsed-time text while recording and the progress bar while playing.
 */
using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using AndroidX.Fragment.App;
using Google.Android.Material.Button;
using Google.Android.Material.ProgressIndicator;
using System;
using System.IO;
using System.Timers;
using Application = Android.App.Application;
using Build = Android.OS.Build;

namespace Diarium;

public class AudioRecordDialog : DialogFragment
{
    private readonly DiaryEntry _entry;
    /// <summary>
    /// recreated marks an instance built by the parameterless constructor, which has no entry and
    /// no views and is dismissed as soon as possible; isPaused mirrors the pause toggle.
    /// </summary>
    private bool recreated, isPaused;
    private LinearProgressIndicator progressIndicator;
    private Android.Widget.TextView statusTxt, durationTxt;
    private MaterialButton stopBtn, playBtn, resetBtn, recordBtn, pauseBtn;
    private Android.Widget.Button dialogSaveBtn;
    private MediaRecorder recorder;
    private MediaPlayer player;
    private Timer timer;
    /// <summary>
    /// One path is shared by recording, playback, save and cancel, so a new recording writes over
    /// the previous one.
    /// </summary>
    private readonly string tempFilePath = Path.Combine(Application.Context.FilesDir.AbsolutePath, "recording.m4a");
    /// <summary>
    /// Null means nothing is being timed and the duration reads 00:00.00; during a pause the start
    /// is shifted forward so the shown time leaves the pause out.
    /// </summary>
    private DateTimeOffset? recordingStarted;
    private DateTimeOffset recordingPaused;

    public AudioRecordDialog(DiaryEntry entry)
    {
        _entry = entry;
    }

    /// <summary>
    /// Used when the system recreates the fragment; _entry cannot be restored here, so the instance
    /// only marks itself recreated.
    /// </summary>
    public AudioRecordDialog()
    {
        recreated = true;
    }

    public override void SetupDialog(Dialog dialog, int style)
    {
        base.SetupDialog(dialog, style);

        if (recreated)
        {
            DismissAllowingStateLoss();
        }
    }

    public override Dialog OnCreateDialog(Bundle savedInstanceState)
    {
        if (recreated)
        {
            // A recreated instance builds a plain dialog with no views, which SetupDialog then
            // dismisses.
            return base.OnCreateDialog(savedInstanceState);
        }

        Android.Views.View view = Android.Views.LayoutInflater.From(Activity).Inflate(Resource.Layout.dialog_record_audio, null);

        progressIndicator = view.FindViewById<LinearProgressIndicator>(Resource.Id.record_audio_progress);
        stopBtn = view.FindViewById<MaterialButton>(Resource.Id.record_audio_stopBtn);
        recordBtn = view.FindViewById<MaterialButton>(Resource.Id.record_audio_recordBtn);
        playBtn = view.FindViewById<MaterialButton>(Resource.Id.record_audio_playBtn);
        resetBtn = view.FindViewById<MaterialButton>(Resource.Id.record_audio_resetBtn);
        pauseBtn = view.FindViewById<MaterialButton>(Resource.Id.record_audio_pauseBtn);
        // Pause is shown only above API 23, since MediaRecorder.Pause and Resume exist from API
        // 24.
        pauseBtn.Visibility = MeltaRo.Tools.SetVisible(Build.VERSION.SdkInt > BuildVersionCodes.M);

        statusTxt = view.FindViewById<Android.Widget.TextView>(Resource.Id.record_audio_status);
        durationTxt = view.FindViewById<Android.Widget.TextView>(Resource.Id.record_audio_duration);
        UpdateRecordingDuration();

        AndroidX.AppCompat.App.AlertDialog dialog = new Google.Android.Material.Dialog.MaterialAlertDialogBuilder(Activity)
            .SetTitle(Resource.String.record_audio_title)
            .SetView(view)
            .SetNegativeButton(Resource.String.cancel, (se, ev) =>
            {
                // Cancel discards the take; Save deletes the file too after storing it.
                File.Delete(tempFilePath);
            })
            .SetPositiveButton(Resource.String.record_audio_save, SaveAudio)
            .Create();

        // Touching outside does not close the dialog, so a stray tap cannot drop a recording.
        dialog.SetCanceledOnTouchOutside(false);
        dialog.ShowEvent += (s, e) =>
        {
            // The Save button exists only after show; until then MakeAllButtonsDisabled skips it.
            dialogSaveBtn = dialog.GetButton((int)DialogButtonType.Positive);
            dialogSaveBtn.Enabled = false;
        };

        recordBtn.Click += RecordBtn_Click;
        pauseBtn.Click += PauseBtn_Click;
        resetBtn.Click += ResetBtn_Click;
        playBtn.Click += PlayBtn_Click;
        stopBtn.Click += StopBtn_Click;

        MakeAllButtonsDisabled();
        recordBtn.Enabled = true;

        return dialog;
    }

    private void PauseBtn_Click(object sender, EventArgs e)
    {
        MakeAllButtonsDisabled();

        isPaused = !isPaused;
        SetProgressIndeterminate(!isPaused);
        statusTxt.Text = MeltaRo.Tools.GetString(isPaused ? Resource.String.record_audio_paused : Resource.String.record_audio_recording);
        pauseBtn.Enabled = stopBtn.Enabled = true;

        if (isPaused)
        {
            recorder.Pause();
            recordingPaused = DateTimeOffset.Now;
            timer.Stop();
        }
        else
        {
            recorder.Resume();
            // Example: started at 10:00:00, paused at 10:00:05 and resumed at 10:00:08, the start
            // moves to 10:00:03, so at 10:00:10 the text reads 00:07.00.
            recordingStarted += DateTimeOffset.Now - recordingPaused;
            timer.Start();
        }
    }

    /// <summary>
    /// The mode is switched while the indicator is gone, because the Material indicator refuses to
    /// enter indeterminate mode while visible.
    /// </summary>
    private void SetProgressIndeterminate(bool indeterminate)
    {
        progressIndicator.Visibility = Android.Views.ViewStates.Gone;
        progressIndicator.Indeterminate = indeterminate;
        progressIndicator.Visibility = Android.Views.ViewStates.Visible;
    }

    private void MakeAllButtonsDisabled()
    {
        if (dialogSaveBtn != null)
        {
            dialogSaveBtn.Enabled = false;
        }

        recordBtn.Enabled = playBtn.Enabled = stopBtn.Enabled = pauseBtn.Enabled = resetBtn.Enabled = false;
    }

    private void StopBtn_Click(object sender, EventArgs e)
    {
        SetProgressIndeterminate(false);
        statusTxt.Text = MeltaRo.Tools.GetString(Resource.String.record_audio_ready);
        pauseBtn.Checked = false;

        MakeAllButtonsDisabled();
        // Stop can only be enabled by Record or Pause, which run after the dialog is shown, so
        // dialogSaveBtn is set by this point.
        playBtn.Enabled = dialogSaveBtn.Enabled = resetBtn.Enabled = true;

        isPaused = false;

        try
        {
            // If Stop throws, the UI falls back to the empty state through ResetBtn_Click, which
            // disables play and save again.
            recorder?.Stop();
        }
        catch (Java.Lang.RuntimeException)
        {
            // workaround to avoid crash in Stop() when stopping too early
            ResetBtn_Click(null, null);
        }

        timer.Stop();
        // Release runs even if Stop threw, and the field is cleared so OnDestroy does not release
        // the same recorder again.
        recorder?.Release();
        recorder = null;
    }

    private void ResetBtn_Click(object sender, EventArgs e)
    {
        MakeAllButtonsDisabled();
        recordBtn.Enabled = true;
        statusTxt.Text = string.Empty;
        recordingStarted = null;
        UpdateRecordingDuration();
    }

    private void RecordBtn_Click(object sender, EventArgs e)
    {
        SetProgressIndeterminate(true);
        MakeAllButtonsDisabled();
        stopBtn.Enabled = pauseBtn.Enabled = true;
        statusTxt.Text = MeltaRo.Tools.GetString(Resource.String.record_audio_recording);
        StartTimer();

        // API 31 and later use the constructor that takes a Context; older versions use the
        // parameterless one.
        recorder = Build.VERSION.SdkInt >= BuildVersionCodes.S ? new MediaRecorder(Context) : new MediaRecorder();
        recorder.SetAudioSource(AudioSource.Mic);
        // The format is set after the source and before the encoder, the order MediaRecorder
        // requires; together these give 44.1 kHz, 64 kbit/s mono AAC in an MPEG-4 container
        // written to the temp file.
        recorder.SetOutputFormat(OutputFormat.Mpeg4);
        recorder.SetAudioEncoder(AudioEncoder.Aac);
        recorder.SetAudioSamplingRate(44100);
        recorder.SetAudioEncodingBitRate(64000);
        recorder.SetAudioChannels(1);
        recorder.SetOutputFile(tempFilePath);

        try
        {
            // If Prepare fails, the dialog closes instead of starting, and Start is never reached.
            recorder.Prepare();
        }
        catch
        {
            DismissAllowingStateLoss();
            return;
        }
        recorder.Start();
    }

    private void StartTimer()
    {
        if (timer == null)
        {
            // The timer is created once and reused for later recordings and playbacks; each start
            // resets recordingStarted.
            timer = new Timer(40) { AutoReset = true };
            timer.Elapsed += UpdateRecordingDuration;
        }
        recordingStarted = DateTimeOffset.Now;
        timer.Start();
    }


    private async void PlayBtn_Click(object sender, EventArgs e)
    {
        if (player == null)
        {
            playBtn.SetIconResource(Resource.Drawable.ic_pause);
            resetBtn.Enabled = stopBtn.Enabled = false;
            player = new MediaPlayer();
            await player.SetDataSourceAsync(tempFilePath);
            player.Prepare();
            // Completion is wired to this same handler, so when the clip ends, the else branch
            // runs and releases the player as if Play had been pressed again.
            player.Completion += PlayBtn_Click;
            player.Start();

            // Max is the clip length in milliseconds, matching the CurrentPosition the timer ticks
            // report.
            progressIndicator.Max = player.Duration;
            StartTimer();
        }
        else
        {
            // Stopping playback resets the bar, swaps the icon back and re-enables Reset.
            timer.Stop();
            progressIndicator.SetProgressCompat(0, false);
            resetBtn.Enabled = true;
            playBtn.SetIconResource(Resource.Drawable.ic_play);
            player.Release();
            player = null;
        }
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        timer?.Dispose();
        recorder?.Release();
        player?.Release();
    }

    public override void OnStop()
    {
        base.OnStop();

        // Leaving the screen pauses an active recording; pauseBtn is enabled only while recording
        // or paused, and the version check matches where Pause exists.
        if (!recreated && pauseBtn.Enabled && !isPaused && Build.VERSION.SdkInt > BuildVersionCodes.M)
        {
            pauseBtn.CallOnClick();
        }
    }

    public override void OnResume()
    {
        base.OnResume();
        // Brings the toggle back in line with isPaused after a pause made from OnStop. A recreated
        // instance has no views.
        if (!recreated)
            pauseBtn.Checked = isPaused;
    }

    private void SaveAudio(object sender, DialogClickEventArgs e)
    {
        // The whole file is read into memory, stored, and then removed.
        byte[] audio = System.IO.File.ReadAllBytes(tempFilePath);
        DatabaseHelper.AddMedia(_entry, audio, "recording", ".m4a");
        File.Delete(tempFilePath);
    }

    /// <summary>
    /// Elapsed fires on a thread-pool thread, so all view work is posted to the UI thread; the
    /// default parameters let it also be called directly. During playback it moves the progress
    /// bar; otherwise it shows elapsed time, so 75.3 seconds reads 01:15.30.
    /// </summary>
    private void UpdateRecordingDuration(object sender = null, ElapsedEventArgs e = null)
    {
        MeltaRo.Tools.RunOnUiThread(() =>
        {
            if (player != null)
            {
                try
                {
                    // An IllegalStateException from reading the position is swallowed, so a late
                    // tick cannot crash the dialog.
                    progressIndicator.SetProgressCompat(player.CurrentPosition, true);
                }
                catch (Java.Lang.IllegalStateException) { }
            }
            else if (!recordingStarted.HasValue)
            {
                durationTxt.Text = TimeSpan.Zero.ToString(@"mm\:ss\.ff");
            }
            else
            {
                durationTxt.Text = (DateTimeOffset.Now - recordingStarted.Value).ToString(@"mm\:ss\.ff");
            }
        });
    }
}
