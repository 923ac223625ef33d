// The device console: the host's part of the Android stand-in. It starts the app as Android would
// (the Application class, then the activity marked MainLauncher), shows the current screen as text and
// takes a user's input as lines, from a terminal or a file. `help` lists the commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Device
{
    /// <summary>
    /// Main first makes sure the process runs with the clock library. If DEVICE_CLOCK is unset and
    /// libdeviceclock.so exists or can be built with cc, it starts itself again with the same
    /// arguments, LD_PRELOAD and DEVICE_CLOCK set, and returns the child's exit code. The child
    /// sees the variable and does not start itself again. That run clears the data folder on
    /// --fresh, boots DeviceConsole, prints the screen, and then reads commands from the terminal
    /// or a script, skipping blank and # lines. A DeviceException is printed after "!" and any
    /// other exception after "crash:". DeviceConsole.Execute hands UI actions to Looper.Run, then
    /// settles and prints the screen again, except for help. Show keeps counters, so toasts,
    /// intents, store flows and crashes are each printed only once.
    /// </summary>
    public static class Program
    {
        /// <summary>Names the file that holds the device clock's offset from the real time, in seconds.</summary>
        public const string ClockVariable = "DEVICE_CLOCK";

        private static bool BuildClock(string shim)
        {
            try
            {
                var built = shim + "." + Environment.ProcessId;
                using var cc = System.Diagnostics.Process.Start("cc", new[] { "-shared", "-fPIC", "-O2", "-o", built, Path.Combine(AppContext.BaseDirectory, "clock.c"), "-ldl" });
                cc.WaitForExit();
                if (cc.ExitCode == 0)
                {
                    File.Move(built, shim, true);
                }
                return cc.ExitCode == 0;
            }
            catch (System.ComponentModel.Win32Exception)
            {
                return false;
            }
        }

        public static int Main(string[] args)
        {
            string data = "device-data";
            string script = null;
            bool fresh = false;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--data": data = args[++i]; break;
                    case "--fresh": fresh = true; break;
                    case "--cloud": Cloud.Servers.Folder = Path.GetFullPath(args[++i]); break;
                    default: script = args[i]; break;
                }
            }
            // The device's clock: the console runs with clock.c preloaded (built with the machine's C compiler
            // on the first start), which adds the seconds that the clock command writes to DATA/clock to the
            // wall clock that the app reads.
            var shim = Path.Combine(AppContext.BaseDirectory, "libdeviceclock.so");
            if (Environment.GetEnvironmentVariable(ClockVariable) == null && (File.Exists(shim) || BuildClock(shim)))
            {
                var self = new System.Diagnostics.ProcessStartInfo(Environment.ProcessPath);
                if (Path.GetFileNameWithoutExtension(Environment.ProcessPath) == "dotnet")
                {
                    self.ArgumentList.Add(typeof(Program).Assembly.Location);
                }
                args.ToList().ForEach(self.ArgumentList.Add);
                self.Environment["LD_PRELOAD"] = shim;
                self.Environment[ClockVariable] = Path.GetFullPath(Path.Combine(data, "clock"));
                using var device = System.Diagnostics.Process.Start(self);
                device.WaitForExit();
                return device.ExitCode;
            }
            if (fresh && Directory.Exists(data))
            {
                Directory.Delete(data, true);
            }
            var console = new DeviceConsole(Console.Out);
            console.Boot(data);
            console.Show();
            var input = script == null ? Console.In : new StringReader(File.ReadAllText(script));
            string line;
            while (true)
            {
                if (script == null)
                {
                    Console.Write("> ");
                }
                if ((line = input.ReadLine()) == null)
                {
                    break;
                }
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                if (script != null)
                {
                    Console.WriteLine("> " + line);
                }
                if (line == "quit" || line == "exit")
                {
                    break;
                }
                try
                {
                    console.Execute(line);
                }
                catch (DeviceException e)
                {
                    Console.WriteLine("! " + e.Message);
                }
                catch (Exception e)
                {
                    Console.WriteLine("crash: " + e);
                }
            }
            // The user leaves the app: its activities pause and stop, as with home.
            ActivityStack.MoveTaskToBack();
            console.Settle();
            return 0;
        }
    }

    /// <summary>A command the device could not carry out (not an error of the app).</summary>
    public class DeviceException : Exception
    {
        public DeviceException(string message) : base(message) { }
    }

    /// <summary>Runs the app on the stand-in, and is what a user (or a test) acts through.</summary>
    public class DeviceConsole
    {
        private readonly TextWriter output;
        private readonly HashSet<Intent> answeredPages = new HashSet<Intent>();
        private int toastsShown;
        private int intentsShown;
        private int crashesShown;
        private int flowsShown;
        private Assembly appAssembly;

        public DeviceConsole(TextWriter output) { this.output = output; }

        /// <summary>Starts the app on a data folder: Application.OnCreate, then the launcher activity.</summary>
        public void Boot(string dataDirectory)
        {
            Android.Host.DataDirectory = dataDirectory;
            // The cloud services' web hosts answer on the device's network from the start.
            Cloud.Servers.Register();
            var app = Assembly.Load("Diarium");
            var appType = app.GetTypes().First(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
            appAssembly = app;
            var launcher = app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Looper.Run(() =>
            {
                var application = (Application)Activator.CreateInstance(appType, IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer);
                application.OnCreate();
                application.StartActivity(new Intent(application, launcher).SetAction(Intent.ActionMain).AddCategory(Intent.CategoryLauncher).AddFlags(ActivityFlags.NewTask));
            });
            Settle();
        }

        /// <summary>Waits until the app has nothing left to do on its UI thread.</summary>
        public void Settle()
        {
            Looper.WaitIdle(150, 15000);
            // The alarms that the device's clock reached go off.
            if (AlarmManager.FireDue(DateTimeOffset.Now))
            {
                Looper.WaitIdle(150, 15000);
            }
        }

        public void Execute(string line)
        {
            var parts = line.Split(' ', 2);
            var arg = parts.Length > 1 ? parts[1].Trim() : string.Empty;
            switch (parts[0])
            {
                case "show": break;
                case "wait": System.Threading.Thread.Sleep(arg.Length > 0 ? int.Parse(arg) : 0); break;
                case "tap": Looper.Run(() => Tap(arg, false)); break;
                case "longtap": Looper.Run(() => Tap(arg, true)); break;
                case "type":
                    {
                        var typed = arg.Split(' ', 2);
                        Looper.Run(() =>
                        {
                            var field = (TextView)Find(typed[0]);
                            if (field.RequestFocus())
                            {
                                new Android.Views.InputMethods.InputMethodManager().ShowSoftInput(field, Android.Views.InputMethods.ShowFlags.Implicit);
                            }
                            field.TypeText(typed.Length > 1 ? typed[1] : string.Empty);
                        });
                        break;
                    }
                case "select":
                    {
                        var sel = arg.Split(' ');
                        Looper.Run(() =>
                        {
                            var field = (EditText)Find(sel[0]);
                            int Offset(string o) => o == "end" ? field.Length() : int.Parse(o);
                            field.RequestFocus();
                            field.SetSelection(Offset(sel[1]), Offset(sel[sel.Length > 2 ? 2 : 1]));
                        });
                        break;
                    }
                case "enter":
                    Looper.Run(() =>
                    {
                        // In a multi-line field the keyboard's Enter key types a new line.
                        var field = (TextView)Find(arg);
                        if (field.InputType.HasFlag(Android.Text.InputTypes.TextFlagMultiLine))
                            field.DispatchKeyEvent(new KeyEvent(KeyEventActions.Down, Keycode.Enter));
                        else
                            field.OnEditorAction(Android.Views.InputMethods.ImeAction.Done, null);
                    });
                    break;
                case "button": Looper.Run(() => PressButton(arg)); break;
                case "slide":
                    {
                        var sl = arg.Split(' ');
                        Looper.Run(() => ((Google.Android.Material.Slider.Slider)Find(sl[0])).Drag(float.Parse(sl[1], CultureInfo.InvariantCulture)));
                        break;
                    }
                case "item":
                    Looper.Run(() =>
                    {
                        if (DropDown() is AutoCompleteTextView dropDown)
                            dropDown.ClickDropDownItem(int.Parse(arg));
                        else
                            TopAlert().ClickItem(int.Parse(arg));
                    });
                    break;
                case "drag":
                    {
                        var dr = arg.Split(' ');
                        Looper.Run(() =>
                        {
                            var list = (AndroidX.RecyclerView.Widget.RecyclerView)Find(dr[0]);
                            var helper = Enumerable.Range(0, list.ItemDecorationCount).Select(list.GetItemDecorationAt).OfType<AndroidX.RecyclerView.Widget.ItemTouchHelper>().FirstOrDefault()
                                ?? throw new DeviceException("the rows of '" + dr[0] + "' cannot be dragged");
                            if (!helper.Drag(int.Parse(dr[1]), int.Parse(dr[2])))
                                throw new DeviceException("row " + dr[1] + " of '" + dr[0] + "' does not move that way");
                        });
                        break;
                    }
                case "back": Looper.Run(Back); break;
                case "signin": SignIn(arg != "refuse"); break;
                case "install": File.AppendAllLines(Android.Content.PM.PackageManager.InstalledAppsFile, new[] { arg }); break;
                case "home": ActivityStack.MoveTaskToBack(); break;
                case "return": ActivityStack.BringToFront(); break;
                case "marker":
                    Looper.Run(() =>
                    {
                        var map = (Roots().SelectMany(Walk).OfType<Android.Gms.Maps.MapView>().FirstOrDefault() ?? throw new DeviceException("no map on screen")).Map;
                        var markers = map.Markers;
                        int n = int.Parse(arg);
                        map.ClickMarker(n >= 1 && n <= markers.Count ? markers[n - 1] : throw new DeviceException("the map has no marker " + n));
                    });
                    break;
                case "nav": Looper.Run(() => Toolbar().PerformNavigationClick()); break;
                case "scroll":
                    {
                        var sc = arg.Split(' ');
                        Looper.Run(() => ((AndroidX.RecyclerView.Widget.RecyclerView)Find(sc[0])).ScrollBy(0, int.Parse(sc[1]) * AndroidX.RecyclerView.Widget.RecyclerView.ItemHeight));
                        break;
                    }
                case "swipe":
                    {
                        var sw = arg.Split(' ');
                        Looper.Run(() =>
                        {
                            var view = Find(sw[0]);
                            int by = sw[1] == "left" ? 1 : -1;
                            if (view is AndroidX.ViewPager2.Widget.ViewPager2 pager2)
                                pager2.SwipeTo(pager2.CurrentItem + by);
                            else if (view is AndroidX.ViewPager.Widget.ViewPager pager)
                                pager.SwipeTo(pager.CurrentItem + by);
                            else
                                throw new DeviceException("'" + sw[0] + "' is not a pager");
                        });
                        break;
                    }
                case "date":
                    {
                        var days = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(d => DateTime.ParseExact(d, "yyyy-MM-dd", CultureInfo.InvariantCulture)).ToArray();
                        var picker = Google.Android.Material.DatePicker.MaterialDatePicker.Showing ?? throw new DeviceException("no date picker on screen");
                        Looper.Run(() => _ = days.Length == 2 ? picker.SelectRange(days[0], days[1]) : picker.Select(days[0]));
                        break;
                    }
                case "time":
                    {
                        var hm = TimeSpan.ParseExact(arg, "h\\:mm", CultureInfo.InvariantCulture);
                        var picker = Google.Android.Material.TimePicker.MaterialTimePicker.Showing ?? throw new DeviceException("no time picker on screen");
                        Looper.Run(() => picker.SetTime(hm.Hours, hm.Minutes));
                        break;
                    }
                case "pick": Looper.Run(() => Pending().Answer(arg.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(Path.GetFullPath).ToArray())); break;
                case "cancelpick": Looper.Run(() => Pending().Cancel()); break;
                case "grant": Looper.Run(() => Pending().Grant(arg != "no")); break;
                case "biometric":
                    {
                        var prompt = AndroidX.Biometric.BiometricPrompt.Showing ?? throw new DeviceException("no biometric prompt on screen");
                        Looper.Run(() =>
                        {
                            if (arg == "fail") prompt.Fail();
                            else prompt.Succeed();
                        });
                        break;
                    }
                case "notification": Looper.Run(() => NotificationManager.Tap(NotificationManager.Active.Any(n => n.Id == int.Parse(arg)) ? int.Parse(arg) : throw new DeviceException("no notification " + arg + " on the status bar"))); break;
                case "runjob": Android.App.Job.JobScheduler.Run(int.Parse(arg)); break;
                case "location":
                    {
                        var ll = arg.Split(' ');
                        Android.Locations.LocationManager.SetLocation(double.Parse(ll[0], CultureInfo.InvariantCulture), double.Parse(ll[1], CultureInfo.InvariantCulture));
                        break;
                    }
                // Other apps, the launcher, the home screen and the device's clock.
                case "share":
                    {
                        var files = arg.StartsWith("text ") ? null : arg.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(Path.GetFullPath).ToArray();
                        var share = new Intent(files?.Length > 1 ? Intent.ActionSendMultiple : Intent.ActionSend);
                        if (files == null)
                            share.SetType("text/plain").PutExtra(Intent.ExtraText, arg.Substring(5));
                        else if (files.FirstOrDefault(f => !File.Exists(f)) is string missing)
                            throw new DeviceException("no file " + missing);
                        else
                        {
                            var uris = files.Select(f => Android.Net.Uri.FromFile(new Java.IO.File(f))).ToList<IParcelable>();
                            var types = files.Select(f => Android.Webkit.MimeTypeMap.Singleton.GetMimeTypeFromExtension(Path.GetExtension(f).TrimStart('.')) ?? "*/*").Distinct().ToList();
                            share.SetType(types.Count == 1 ? types[0] : "*/*");
                            _ = uris.Count == 1 ? share.PutExtra(Intent.ExtraStream, uris[0]) : share.PutParcelableArrayListExtra(Intent.ExtraStream, uris);
                        }
                        Looper.Run(() => ActivityStack.StartFromOutside(share));
                        break;
                    }
                case "shortcut":
                    {
                        var shortcuts = System.Xml.Linq.XElement.Load(ResourceTable.FileOf(ResourceTable.IdOf("xml", "shortcuts"))).Elements("shortcut").ToList();
                        System.Xml.Linq.XNamespace a = "http://schemas.android.com/apk/res/android";
                        var target = shortcuts.FirstOrDefault(x => (string)x.Attribute(a + "shortcutId") == arg)?.Element("intent")
                            ?? throw new DeviceException("no shortcut '" + arg + "'; the app's: " + string.Join(", ", shortcuts.Select(x => (string)x.Attribute(a + "shortcutId"))));
                        var intent = new Intent((string)target.Attribute(a + "action")) { Component = new ComponentName((string)target.Attribute(a + "targetPackage"), (string)target.Attribute(a + "targetClass")) };
                        Looper.Run(() => ActivityStack.StartFromOutside(intent.AddFlags(ActivityFlags.ClearTask)));
                        break;
                    }
                case "open": Looper.Run(() => ActivityStack.StartFromOutside(new Intent(Intent.ActionView, Android.Net.Uri.Parse(arg)).AddCategory(Intent.CategoryBrowsable))); break;
                case "broadcast":
                    {
                        var words = System.Text.RegularExpressions.Regex.Split(arg, @" (?=[\w.]+=)");
                        var broadcast = new Intent(words[0]);
                        foreach (var extra in words.Skip(1).Select(w => w.Split('=', 2)))
                            broadcast.PutExtra(extra[0], extra[1]);
                        Looper.Run(() => Application.Context.SendBroadcast(broadcast));
                        break;
                    }
                case "widget":
                    {
                        var providers = appAssembly.GetTypes().Where(t => typeof(Android.Appwidget.AppWidgetProvider).IsAssignableFrom(t) && !t.IsAbstract).ToList();
                        Android.Appwidget.AppWidgetManager.Place(providers.FirstOrDefault(t => t.Name.Equals(arg, StringComparison.OrdinalIgnoreCase))
                            ?? throw new DeviceException("no widget '" + arg + "'; the app's: " + string.Join(", ", providers.Select(t => t.Name))));
                        break;
                    }
                case "tapwidget":
                    {
                        var tw = arg.Split(' ').Select(int.Parse).ToArray();
                        var items = Android.Appwidget.AppWidgetManager.Widgets.Any(w => w.Id == tw[0]) ? Android.Appwidget.AppWidgetManager.Items(tw[0]) : throw new DeviceException("no widget " + tw[0] + " on the home screen");
                        int item = tw.Length > 1 ? tw[1] : 1;
                        if (item < 1 || item > items.Count || !Android.Appwidget.AppWidgetManager.TapItem(tw[0], items[item - 1]))
                            throw new DeviceException("widget " + tw[0] + " has no item " + item + " that reacts to a tap");
                        break;
                    }
                case "clock":
                    {
                        var file = Environment.GetEnvironmentVariable(Program.ClockVariable) ?? throw new DeviceException("the clock cannot be set: the console runs without its clock library (no C compiler)");
                        var to = DateTime.ParseExact(arg, new[] { "yyyy-MM-dd HH:mm", "HH:mm" }, CultureInfo.InvariantCulture, DateTimeStyles.None);
                        // Forward only: a clock turned back would stretch the trial.
                        if (to < DateTime.Now)
                            throw new DeviceException("the device's clock only goes forward");
                        // Written aside and moved in place, so that no read of the clock finds the file half written.
                        File.WriteAllText(file + ".new", (long.Parse(File.Exists(file) ? File.ReadAllText(file) : "0") + (long)Math.Ceiling((to - DateTime.Now).TotalSeconds)).ToString("+0;-0"));
                        File.Move(file + ".new", file, true);
                        output.WriteLine("device clock: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture));
                        break;
                    }
                case "help": output.WriteLine(Help); return;
                default: throw new DeviceException("unknown command '" + parts[0] + "' (help lists them)");
            }
            Settle();
            Show();
        }

        public const string Help = @"show                      print the screen again
tap ID[#N][=TEXT]         tap the view or menu item with this id (the N-th of that id, from 1;
                          with =TEXT, of those showing TEXT); tap =TEXT taps a view without an
                          id (a button the code made) by its text
longtap ID[#N]            long-press the view
type ID TEXT              type TEXT into the text field at its cursor (replacing the selection)
select ID FROM [TO]       put the cursor at FROM, or select FROM..TO (offsets or 'end')
enter ID                  press the keyboard's action key in the text field (a new line in a
                          multi-line field)
button positive|negative|neutral   press the dialog's button
slide ID VALUE            drag the slider to VALUE
item N                    tap row N (from 0) of the open drop-down list, else of the dialog's list
drag ID FROM TO           long-press row FROM (from 0) of the list and drag it to the place of row TO
back                      press back (in a pending picker or share sheet: cancel it; in another app: return)
marker N                  tap the map's marker N (as the screen numbers them)
signin [refuse]           sign in on the sign-in page the app opened (or refuse)
install PACKAGE           install another app (one whose broadcasts the app asks for)
home                      leave the app for the home screen (it goes to the background)
return                    come back to the app
nav                       tap the toolbar's navigation button (opens the drawer)
scroll ID ROWS            scroll the list by ROWS rows (negative: up)
swipe ID left|right       swipe the pager to the next (left) or previous (right) page
date YYYY-MM-DD [YYYY-MM-DD]   choose a day (or a range) in the date picker; then: button positive
time HH:MM                set the time picker; then: button positive
pick PATH...              answer the pending file picker or save-as request with local files
cancelpick                cancel the pending picker
grant yes|no              answer the pending permission request
biometric ok|fail         answer the fingerprint prompt
notification ID           tap the notification
runjob ID                 let the system run the scheduled job now
clock [YYYY-MM-DD] HH:MM  move the device's clock forward (alarms that it reaches go off)
share text TEXT | share PATH...   another app shares a text, or files (pictures), with the app
shortcut ID               start the launcher shortcut of the app (newEntry, today, onthisday)
open URL                  open a link (in the app if one of its activities takes it)
broadcast ACTION [KEY=VALUE]...   another app sends a broadcast with these extras
widget NAME               place the app's widget on the home screen (FlashbackWidget, OnThisDayWidget)
tapwidget N [ITEM]        tap item ITEM (from 1) of widget N
location LAT LON          set the device's location
wait MS                   let MS milliseconds pass
quit                      leave the app (as home does) and end";

        private static Dialog TopDialog()
        {
            return Dialogs().LastOrDefault();
        }

        /// <summary>The dialogs on screen: those of the top activity (a dialog of an activity below is hidden by the one on top).</summary>
        private static List<Dialog> Dialogs()
        {
            lock (Dialog.Showing)
            {
                return Dialog.Showing.Where(d => ActivityOf(d.Context) is not Activity a || a == ActivityStack.Top).ToList();
            }
        }

        private static Activity ActivityOf(Context c)
        {
            while (c is not Activity && c is ContextWrapper w)
            {
                c = w.BaseContext;
            }
            return c as Activity;
        }

        private static AndroidX.AppCompat.App.AlertDialog TopAlert() =>
            TopDialog() as AndroidX.AppCompat.App.AlertDialog ?? throw new DeviceException("no dialog with buttons or items on screen");

        private static AndroidX.AppCompat.Widget.Toolbar Toolbar() =>
            Roots().SelectMany(Walk).OfType<AndroidX.AppCompat.Widget.Toolbar>().FirstOrDefault() ?? throw new DeviceException("no toolbar on screen");

        private static AutoCompleteTextView DropDown() => Roots().SelectMany(Walk).OfType<AutoCompleteTextView>().FirstOrDefault(a => a.IsPopupShowing);

        private static PendingRequest Pending() => PendingRequests.Latest ?? throw new DeviceException("nothing is waiting for an answer");

        private static void PressButton(string which)
        {
            int code = which switch { "positive" => -1, "negative" => -2, "neutral" => -3, _ => throw new DeviceException("positive, negative or neutral") };
            var dialog = TopAlert();
            if (!dialog.Buttons.TryGetValue(code, out var button))
            {
                throw new DeviceException("the dialog has no " + which + " button");
            }
            if (!button.Enabled)
            {
                throw new DeviceException("the " + which + " button is disabled");
            }
            button.PerformClick();
        }

        /// <summary>The user signs in (or refuses) on the sign-in page that the app opened in the browser.</summary>
        private void SignIn(bool approve)
        {
            var request = PendingRequests.Requests.LastOrDefault(r => Xamarin.Android.Net.SignIn.IsPage(r.Intent.Data));
            if (request != null)
            {
                var redirect = Xamarin.Android.Net.SignIn.Answer(request.Intent.Data, approve);
                Looper.Run(() => request.Return(new Intent(Intent.ActionView, redirect)));
                return;
            }
            Intent page;
            lock (Android.Host.ExternalIntents)
            {
                page = Android.Host.ExternalIntents.LastOrDefault(i => Xamarin.Android.Net.SignIn.IsPage(i.Data) && !answeredPages.Contains(i)) ?? throw new DeviceException("no sign-in page is open");
            }
            answeredPages.Add(page);
            ActivityStack.StartFromOutside(new Intent(Intent.ActionView, Xamarin.Android.Net.SignIn.Answer(page.Data, approve)));
        }

        private static void Back()
        {
            var dialog = TopDialog();
            if (PendingRequests.Latest is PendingRequest pending)
            {
                // Back in the picker, share sheet or permission dialog that the app opened.
                if (pending.IsPermissionRequest)
                    pending.Grant(false);
                else
                    pending.Cancel();
            }
            else if (ActivityStack.InBackground)
            {
                // While the app is in the background and nothing is waiting for an answer, back
                // brings it to the front here, whether it went there through home or another app;
                // on Android, back on the home screen leaves apps where they are.
                ActivityStack.BringToFront();
            }
            else if (dialog != null)
            {
                dialog.PressBack();
            }
            else if (AndroidX.AppCompat.Widget.PopupMenu.Showing is AndroidX.AppCompat.Widget.PopupMenu popup)
            {
                popup.Dismiss();
            }
            else
            {
                ActivityStack.Top?.OnBackPressed();
            }
        }

        /// <summary>The views on screen that the user can reach: the top dialog's, else the top activity's.</summary>
        private static IEnumerable<View> Roots()
        {
            var dialog = TopDialog();
            if (dialog != null)
            {
                if (dialog.ContentView != null)
                {
                    yield return dialog.ContentView;
                }
                yield break;
            }
            if (ActivityStack.Top?.ContentView is View content)
            {
                yield return content;
            }
        }

        /// <summary>Whether the view takes room on screen: visible, and not squeezed to no height or width.</summary>
        private static bool IsShown(View v)
        {
            var lp = v.LayoutParameters;
            bool weighted = lp is LinearLayout.LayoutParams l && l.Weight > 0;
            return v.Visibility == ViewStates.Visible && (lp == null || weighted || (lp.Height != 0 && lp.Width != 0));
        }

        private static IEnumerable<View> Walk(View v)
        {
            if (!IsShown(v))
            {
                yield break;
            }
            yield return v;
            if (v is ViewGroup g)
            {
                foreach (var c in g.Children.ToArray())
                {
                    foreach (var d in Walk(c))
                    {
                        yield return d;
                    }
                }
            }
        }

        private static (int Id, int Index) Parse(string idText)
        {
            var eq = idText.IndexOf('=');
            if (eq >= 0)
            {
                idText = idText.Substring(0, eq);
            }
            var hash = idText.IndexOf('#');
            var name = hash < 0 ? idText : idText.Substring(0, hash);
            var index = hash < 0 ? 1 : int.Parse(idText.Substring(hash + 1));
            var id = FrameworkIds.TryGetValue(name, out var framework) ? framework : ResourceTable.IdOf("id", name);
            if (id == 0 && !int.TryParse(name, out id))
            {
                throw new DeviceException("no view id named '" + name + "'");
            }
            return (id, index);
        }

        private static View Find(string idText)
        {
            var eq = idText.IndexOf('=');
            var (id, index) = eq == 0 ? (0, 1) : Parse(idText);
            var text = eq < 0 ? null : idText.Substring(eq + 1);
            var matches = Roots().SelectMany(Walk).Where(v => (eq == 0 || v.Id == id) && (text == null || (v as TextView)?.Text == text)).ToList();
            if (matches.Count < index)
            {
                throw new DeviceException("'" + idText + "' is not on screen");
            }
            return matches[index - 1];
        }

        private static void Tap(string idText, bool longPress)
        {
            var (id, _) = idText.StartsWith('=') ? (0, 1) : Parse(idText);
            if (!longPress && AndroidX.AppCompat.Widget.PopupMenu.Showing is AndroidX.AppCompat.Widget.PopupMenu popup && popup.Menu.FindItem(id) != null)
            {
                popup.PerformItemClick(id);
                return;
            }
            if (!longPress && Roots().SelectMany(Walk).OfType<Google.Android.Material.Navigation.NavigationView>().FirstOrDefault(n => n.Menu.FindItem(id) != null) is var nav && nav != null)
            {
                nav.PerformItemClick(id);
                return;
            }
            var view = Find(idText);
            if (!(longPress ? view.LongTap() : view.Tap()))
            {
                throw new DeviceException("'" + idText + "' does not react to a " + (longPress ? "long press" : "tap"));
            }
        }

        /// <summary>Framework and library ids of the views that the stand-in's lists, preference screens and search view build.</summary>
        private static readonly Dictionary<string, int> FrameworkIds = new Dictionary<string, int>
        {
            ["android:title"] = 0x01020016, ["android:summary"] = 0x01020010, ["android:widget_frame"] = 0x01020018, ["android:list"] = 0x0102000a, ["search_src_text"] = AndroidX.AppCompat.Widget.SearchView.SearchSrcTextId,
        };

        private static string IdName(int id)
        {
            if (id == -1)
            {
                return null;
            }
            try
            {
                return ResourceTable.NameOf(id).Name;
            }
            catch (ResourcesNotFoundException)
            {
                return FrameworkIds.FirstOrDefault(f => f.Value == id).Key ?? id.ToString();
            }
        }

        private static string Describe(View v)
        {
            var parts = new List<string> { v.GetType().Name };
            var id = IdName(v.Id);
            if (id != null)
            {
                parts[0] += "#" + id;
            }
            if (v is CompoundButton cb)
            {
                parts.Add(cb.Checked ? "[x]" : "[ ]");
            }
            else if (v is Google.Android.Material.Button.MaterialButton { Checkable: true } toggle)
            {
                parts.Add(toggle.Checked ? "[x]" : "[ ]");
            }
            if (v is TextView tv)
            {
                if (!string.IsNullOrEmpty(tv.Text))
                {
                    parts.Add("\"" + tv.Text.Replace("\n", "\\n") + "\"");
                }
                else if (!string.IsNullOrEmpty(tv.Hint))
                {
                    parts.Add("(hint: " + tv.Hint + ")");
                }
            }
            if (v.Parent is AndroidX.AppCompat.Widget.Toolbar bar && bar.Menu.FindItem(v.Id) is Android.Views.MenuItem { IconRes: not 0 } item)
            {
                parts.Add("(" + new Android.Graphics.Drawables.Drawable(item.IconRes) + ")");
            }
            if (v is ImageView image && (image.Bitmap != null || image.Drawable != null))
            {
                parts.Add(image.Bitmap != null ? "(picture " + image.Bitmap.Width + "x" + image.Bitmap.Height + ")" : "(" + image.Drawable + ")");
            }
            if (v is AndroidX.AppCompat.Widget.Toolbar tb && tb.Title != null)
            {
                parts.Add("title \"" + tb.Title + "\"");
            }
            if (v is Google.Android.Material.Slider.Slider slider)
            {
                parts.Add("value " + slider.Value.ToString(CultureInfo.InvariantCulture));
            }
            if (v.Selected)
            {
                parts.Add("(selected)");
            }
            if (!v.Enabled)
            {
                parts.Add("(disabled)");
            }
            return string.Join(" ", parts);
        }

        private void PrintTree(View v, int depth)
        {
            if (!IsShown(v))
            {
                return;
            }
            bool plainContainer = v is ViewGroup && v.GetType().Namespace == "Android.Widget" && IdName(v.Id) == null;
            bool bare = v.GetType() == typeof(View) && !v.HasOnClickListeners && !v.HasOnLongClickListeners;
            if (!plainContainer && !bare)
            {
                output.WriteLine(new string(' ', 2 * depth) + Describe(v));
            }
            if (v is Android.Gms.Maps.MapView map)
            {
                var markers = map.Map.Markers;
                for (int i = 0; i < markers.Count; i++)
                {
                    var m = markers[i];
                    output.WriteLine(new string(' ', 2 * depth + 2) + "marker " + (i + 1) + " at " + m.Position.Latitude.ToString("0.#####", CultureInfo.InvariantCulture) + "," + m.Position.Longitude.ToString("0.#####", CultureInfo.InvariantCulture)
                        + (m.Icon?.Bitmap?.Texts.Count > 0 ? " \"" + string.Join(" ", m.Icon.Bitmap.Texts) + "\"" : string.Empty) + (m.Alpha == 0 ? " (hidden)" : string.Empty));
                }
            }
            if (v is ViewGroup g)
            {
                foreach (var c in g.Children.ToArray())
                {
                    PrintTree(c, plainContainer ? depth : depth + 1);
                }
            }
        }

        /// <summary>Prints the screen: the activity and its views, a dialog or popup on top, and what the app told the user since.</summary>
        public void Show() => Looper.Run(() =>
        {
            var top = ActivityStack.Top;
            output.WriteLine("== " + (top == null ? "(no activity: the app is closed)" : top.GetType().Name + (top.Title != null ? " \"" + top.Title + "\"" : string.Empty) + (ActivityStack.InBackground ? " (in the background)" : string.Empty)) + " ==");
            if (top?.ContentView != null)
            {
                PrintTree(top.ContentView, 1);
            }
            foreach (var dialog in Dialogs())
            {
                output.WriteLine("-- dialog" + (dialog.TitleText != null ? " \"" + dialog.TitleText + "\"" : string.Empty) + " --");
                if (dialog is AndroidX.AppCompat.App.AlertDialog alert)
                {
                    if (alert.Message != null)
                    {
                        output.WriteLine("  " + alert.Message.Replace("\n", "\n  "));
                    }
                    for (int i = 0; i < (alert.Items?.Count ?? 0); i++)
                    {
                        output.WriteLine("  item " + i + ": " + alert.Items[i]);
                    }
                }
                if (dialog.ContentView != null)
                {
                    PrintTree(dialog.ContentView, 1);
                }
                if (dialog is AndroidX.AppCompat.App.AlertDialog withButtons && withButtons.Buttons.Count > 0)
                {
                    var names = new Dictionary<int, string> { [-1] = "positive", [-2] = "negative", [-3] = "neutral" };
                    output.WriteLine("  buttons: " + string.Join("  ", withButtons.Buttons.OrderBy(b => b.Key).Select(b => "[" + names[b.Key] + ": " + b.Value.Text + (b.Value.Enabled ? string.Empty : " (disabled)") + "]")));
                }
            }
            if (DropDown() is AutoCompleteTextView dropDown)
            {
                output.WriteLine("-- drop-down of " + IdName(dropDown.Id) + " --");
                for (int i = 0; i < dropDown.DropDownViews.Count; i++)
                {
                    var row = dropDown.DropDownViews[i];
                    output.WriteLine("  item " + i + ": " + (row as TextView ?? Walk(row).OfType<TextView>().FirstOrDefault())?.Text);
                }
            }
            if (AndroidX.AppCompat.Widget.PopupMenu.Showing is AndroidX.AppCompat.Widget.PopupMenu popup)
            {
                output.WriteLine("-- menu --");
                foreach (var item in ((Menu)popup.Menu).AllItems.Where(i => i.IsVisible))
                {
                    output.WriteLine("  " + (IdName(item.ItemId) ?? item.ItemId.ToString()) + ": " + item.TitleFormatted);
                }
            }
            foreach (var nav in (top?.ContentView == null ? Enumerable.Empty<View>() : Walk(top.ContentView)).OfType<Google.Android.Material.Navigation.NavigationView>())
            {
                output.WriteLine("-- drawer menu --");
                foreach (var item in ((Menu)nav.Menu).AllItems.Where(i => i.IsVisible && !i.HasSubMenu))
                {
                    output.WriteLine("  " + (IdName(item.ItemId) ?? item.ItemId.ToString()) + ": " + item.TitleFormatted + (item.IsChecked ? " (checked)" : string.Empty));
                }
            }
            if (Google.Android.Material.DatePicker.MaterialDatePicker.Showing is var datePicker && datePicker != null)
            {
                output.WriteLine("date picker: " + datePicker.HeaderText);
            }
            if (AndroidX.Biometric.BiometricPrompt.Showing != null)
            {
                output.WriteLine("fingerprint prompt (biometric ok|fail)");
            }
            foreach (var request in PendingRequests.Requests)
            {
                output.WriteLine("waiting for an answer: " + request);
            }
            foreach (var job in Android.App.Job.JobScheduler.Jobs)
            {
                output.WriteLine("scheduled job " + job.Id + ": " + job.Service.ClassName + (job.IsPeriodic ? " every " + job.IntervalMillis / 60000 + " min" : string.Empty));
            }
            foreach (var alarm in AlarmManager.Alarms)
            {
                output.WriteLine("alarm " + alarm);
            }
            foreach (var widget in Android.Appwidget.AppWidgetManager.Widgets)
            {
                static string Views(RemoteViews v) => v == null ? "(empty)" : string.Join(" | ", v.TextViewIds.Where(id => v.VisibilityOf(id) == ViewStates.Visible).Select(id => v.TextOf(id)?.Replace("\n", "\\n")))
                    + string.Concat(v.Bitmaps.Select(b => " (picture " + b.Width + "x" + b.Height + ")"));
                output.WriteLine("widget " + widget.Id + " " + widget.Provider.Name + ": " + Views(widget.Views));
                var items = Android.Appwidget.AppWidgetManager.Items(widget.Id);
                for (int i = 0; i < items.Count; i++)
                {
                    output.WriteLine("  item " + (i + 1) + ": " + Views(items[i]));
                }
            }
            lock (Android.BillingClient.Api.PlayStore.LaunchedFlows)
            {
                foreach (var flow in Android.BillingClient.Api.PlayStore.LaunchedFlows.Skip(flowsShown))
                {
                    output.WriteLine("store: purchase of " + flow);
                }
                flowsShown = Android.BillingClient.Api.PlayStore.LaunchedFlows.Count;
            }
            foreach (var n in NotificationManager.Active)
            {
                output.WriteLine("notification " + n.Id + ": " + n.Notification.Title + " - " + n.Notification.Text);
            }
            lock (Android.Host.Toasts)
            {
                foreach (var toast in Android.Host.Toasts.Skip(toastsShown))
                {
                    output.WriteLine("toast: " + toast);
                }
                toastsShown = Android.Host.Toasts.Count;
            }
            lock (Android.Host.ExternalIntents)
            {
                foreach (var intent in Android.Host.ExternalIntents.Skip(intentsShown))
                {
                    output.WriteLine("sent to another app: " + intent);
                }
                intentsShown = Android.Host.ExternalIntents.Count;
            }
            lock (Looper.Crashes)
            {
                foreach (var crash in Looper.Crashes.Skip(crashesShown))
                {
                    output.WriteLine("crash: " + crash.GetType().Name + ": " + crash.Message + "\n" + crash.StackTrace);
                }
                crashesShown = Looper.Crashes.Count;
            }
        });
    }
}
