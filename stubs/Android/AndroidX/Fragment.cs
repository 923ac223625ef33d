// Stand-in for AndroidX Activity, Fragment and AppCompat: activities with a fragment manager, fragment
// transactions that run the fragment lifecycle and OnCreateView, dialog fragments, and AppCompat's
// alert dialog and toolbar.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Content
{
    /// <summary>A tap on an item of a dialog's multi-choice list.</summary>
    public class DialogMultiChoiceClickEventArgs : EventArgs
    {
        public DialogMultiChoiceClickEventArgs(int which, bool isChecked)
        {
            Which = which;
            IsChecked = isChecked;
        }

        public int Which { get; }
        public bool IsChecked { get; }
    }
}

namespace AndroidX.Activity
{
    public class ComponentActivity : Android.App.Activity
    {
    }
}

namespace AndroidX.Fragment.App
{
    public class FragmentActivity : AndroidX.Activity.ComponentActivity
    {
        private FragmentManager fragmentManager;

        public FragmentManager SupportFragmentManager => fragmentManager ??= new FragmentManager(this, null);

        protected override void OnResume()
        {
            base.OnResume();
            SupportFragmentManager.MoveAllTo(FragmentManager.State.Resumed);
        }

        protected override void OnPause()
        {
            // When the activity pauses, fragments go back only to Started. In this stub a
            // fragment's OnStop runs only when it is removed, unlike AndroidX, where fragments are
            // stopped along with their host activity.
            SupportFragmentManager.MoveAllTo(FragmentManager.State.Started);
            base.OnPause();
        }

        protected override void OnDestroy()
        {
            SupportFragmentManager.RemoveAll();
            base.OnDestroy();
        }

        /// <summary>The fragments hear of the configuration change too.</summary>
        public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            SupportFragmentManager.DispatchConfigurationChanged(newConfig);
        }
    }

    public class Fragment : Java.Lang.Object
    {
        internal FragmentManager.State state;
        internal FragmentManager manager;
        internal int containerId;
        internal int fragmentId;
        internal bool fromLayout;
        private FragmentManager childManager;

        public Bundle Arguments { get; set; }
        public Fragment TargetFragment { get; private set; }
        public int TargetRequestCode { get; private set; }

        public void SetTargetFragment(Fragment fragment, int requestCode)
        {
            TargetFragment = fragment;
            TargetRequestCode = requestCode;
        }
        public string Tag { get; internal set; }
        public FragmentActivity Activity => manager?.Host;
        public Context Context => manager?.Host;
        /// <summary>
        /// Without an attached host this throws NullReferenceException in this stub, unlike
        /// AndroidX, where Resources goes through RequireContext and throws IllegalStateException.
        /// </summary>
        public Android.Content.Res.Resources Resources => Context.Resources;
        public View View { get; private set; }
        public bool IsAdded => manager != null && state > FragmentManager.State.None;
        /// <summary>
        /// This stub only checks that the fragment is added and has a view, unlike AndroidX, where
        /// IsVisible also needs the fragment not hidden and its view attached to a window and set
        /// to visible.
        /// </summary>
        public bool IsVisible => IsAdded && View != null;
        public bool IsResumed => state == FragmentManager.State.Resumed;
        public FragmentManager ParentFragmentManager => manager;
        public FragmentManager FragmentManager => manager;
        public FragmentManager ChildFragmentManager => childManager ??= new FragmentManager(Activity, this);

        public Context RequireContext() => Context ?? throw new Java.Lang.IllegalStateException("Fragment " + this + " not attached to a context.");
        public FragmentActivity RequireActivity() => Activity ?? throw new Java.Lang.IllegalStateException("Fragment " + this + " not attached to an activity.");

        public string GetString(int resId) => RequireContext().GetString(resId);

        public void StartActivity(Intent intent) => RequireContext().StartActivity(intent);
        public void StartActivityForResult(Intent intent, int requestCode) => RequireActivity().StartActivityForResult(intent, requestCode);

        /// <summary>A launcher whose results come back to this fragment (its host activity starts the request).</summary>
        public AndroidX.Activity.Result.ActivityResultLauncher RegisterForActivityResult(AndroidX.Activity.Result.Contract.ActivityResultContract contract, AndroidX.Activity.Result.IActivityResultCallback callback) =>
            new AndroidX.Activity.Result.ActivityResultLauncher(() => Activity, contract, callback);

        public bool ShouldShowRequestPermissionRationale(string permission) => Activity?.ShouldShowRequestPermissionRationale(permission) ?? false;

        public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig) { }

        public virtual void OnAttach(Context context) { }
        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }
        public virtual void OnStart() { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnStop() { }
        public virtual void OnDestroyView() { }
        public virtual void OnDestroy() { }
        public virtual void OnDetach() { }

        internal virtual void PerformCreate()
        {
            OnAttach(Context);
            // OnCreate, OnCreateView and OnViewCreated always get a null savedInstanceState in
            // this stub, so no saved state is handed back, unlike AndroidX, which passes the state
            // saved before the fragment was recreated.
            OnCreate(null);
        }

        internal virtual void PerformCreateView()
        {
            var container = containerId != 0 ? (manager.Parent?.View?.FindViewById(containerId) ?? Activity.FindViewById(containerId)) as ViewGroup : null;
            View = OnCreateView(Inflater(), container, null);
            if (View != null)
            {
                container?.AddView(View);
                OnViewCreated(View, null);
            }
        }

        /// <summary>The inflater the fragment's views are made with: fragments in its layouts become its children.</summary>
        internal LayoutInflater Inflater()
        {
            var inflater = LayoutInflater.From(Context);
            inflater.FragmentManager = ChildFragmentManager;
            return inflater;
        }

        /// <summary>A fragment declared in a layout: its view goes where the element was.</summary>
        internal void PerformCreateViewFromLayout(ViewGroup parent)
        {
            View = OnCreateView(Inflater(), parent, null);
            if (View != null)
            {
                OnViewCreated(View, null);
            }
        }

        internal virtual void PerformDestroyView()
        {
            childManager?.RemoveAll();
            OnDestroyView();
            if (View?.Parent is ViewGroup parent)
            {
                parent.RemoveView(View);
            }
            View = null;
        }
    }

    public class DialogFragment : Fragment, IDialogInterface
    {
        private bool dismissed;

        public Android.App.Dialog Dialog { get; private set; }
        /// <summary>
        /// This is read only when the dialog is made in PerformCreateView, so a later change does
        /// not reach a dialog already showing, unlike AndroidX, where setting Cancelable also sets
        /// it on the existing dialog.
        /// </summary>
        public bool Cancelable { get; set; } = true;
        public bool ShowsDialog { get; set; } = true;

        public virtual Android.App.Dialog OnCreateDialog(Bundle savedInstanceState) => new Android.App.Dialog(Context);

        public virtual void SetupDialog(Android.App.Dialog dialog, int style) { }

        public virtual void OnDismiss(IDialogInterface dialog)
        {
            if (!dismissed)
            {
                dismissed = true;
                manager?.BeginTransaction().Remove(this).CommitAllowingStateLoss();
            }
        }

        public virtual void OnCancel(IDialogInterface dialog) { }

        public void Show(FragmentManager manager, string tag) => manager.BeginTransaction().Add(this, tag).Commit();

        public void Dismiss() => DismissInternal();
        public virtual void DismissAllowingStateLoss() => DismissInternal();

        private void DismissInternal()
        {
            if (Dialog != null && Dialog.IsShowing)
            {
                Dialog.Dismiss();
            }
            else
            {
                OnDismiss(Dialog);
            }
        }

        void IDialogInterface.Dismiss() => Dismiss();
        void IDialogInterface.Cancel() => Dialog?.Cancel();

        internal override void PerformCreateView()
        {
            if (!ShowsDialog)
            {
                base.PerformCreateView();
                return;
            }
            Dialog = OnCreateDialog(null);
            SetupDialog(Dialog, 0);
            if (dismissed || Dialog == null)
            {
                return;
            }
            var view = OnCreateView(Inflater(), null, null);
            if (view != null)
            {
                Dialog.SetContentView(view);
                OnViewCreated(view, null);
            }
            Dialog.SetCancelable(Cancelable);
            Dialog.CancelEvent += (s, e) => OnCancel(Dialog);
            Dialog.DismissEvent += (s, e) => OnDismiss(Dialog);
            Dialog.Show();
        }

        internal override void PerformDestroyView()
        {
            if (Dialog != null && Dialog.IsShowing)
            {
                dismissed = true;
                Dialog.Dismiss();
            }
            base.PerformDestroyView();
        }
    }

    public class FragmentManager : Java.Lang.Object
    {
        internal enum State { None, Created, Started, Resumed }

        private readonly List<Fragment> fragments = new List<Fragment>();

        internal FragmentManager(FragmentActivity host, Fragment parent)
        {
            Host = host;
            Parent = parent;
        }

        internal FragmentActivity Host { get; }
        internal Fragment Parent { get; }

        public IList<Fragment> Fragments => fragments.ToList();

        public Fragment FindFragmentById(int id) => fragments.LastOrDefault(f => f.fragmentId == id) ?? fragments.LastOrDefault(f => f.containerId == id);
        public Fragment FindFragmentByTag(string tag) => fragments.LastOrDefault(f => f.Tag == tag);

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);



        private State Target => Parent != null ? Parent.state : (Host.IsResumed ? State.Resumed : Host.IsDestroyed ? State.None : State.Started);

        internal void Add(Fragment f, int containerId, string tag)
        {
            f.manager = this;
            f.containerId = containerId;
            f.Tag = tag;
            fragments.Add(f);
            f.state = State.Created;
            f.PerformCreate();
            f.PerformCreateView();
            MoveTo(f, Target);
        }

        /// <summary>
        /// A &lt;fragment&gt; of a layout being inflated: it is added under the element's id, made up to
        /// its view (which the inflater puts in the layout), then brought to the host's state.
        /// </summary>
        internal View AddFromLayout(Fragment f, int id, int containerId, string tag, ViewGroup parent)
        {
            f.manager = this;
            f.fromLayout = true;
            f.fragmentId = id == View.NoId ? 0 : id;
            f.containerId = containerId == View.NoId ? 0 : containerId;
            f.Tag = tag;
            fragments.Add(f);
            f.state = State.Created;
            f.PerformCreate();
            f.PerformCreateViewFromLayout(parent);
            new Handler(Looper.MainLooper).Post(() =>
            {
                if (fragments.Contains(f))
                {
                    MoveTo(f, Target);
                }
            });
            return f.View;
        }

        internal void Remove(Fragment f)
        {
            if (!fragments.Remove(f))
            {
                return;
            }
            if (f.state == State.Resumed)
            {
                f.OnPause();
            }
            if (f.state >= State.Started)
            {
                f.OnStop();
            }
            f.PerformDestroyView();
            f.OnDestroy();
            f.OnDetach();
            f.state = State.None;
        }

        private void MoveTo(Fragment f, State target)
        {
            if (f.state < State.Started && target >= State.Started)
            {
                f.state = State.Started;
                f.OnStart();
            }
            if (f.state < State.Resumed && target == State.Resumed)
            {
                f.state = State.Resumed;
                f.OnResume();
            }
            if (f.state == State.Resumed && target < State.Resumed)
            {
                f.state = State.Started;
                f.OnPause();
            }
            f.ChildFragmentManager.MoveAllTo(f.state);
        }

        internal void DispatchConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            foreach (var f in fragments.ToArray())
            {
                f.OnConfigurationChanged(newConfig);
                f.ChildFragmentManager.DispatchConfigurationChanged(newConfig);
            }
        }

        internal void MoveAllTo(State target)
        {
            foreach (var f in fragments.ToArray())
            {
                MoveTo(f, target);
            }
        }

        internal void RemoveAll()
        {
            foreach (var f in fragments.ToArray())
            {
                Remove(f);
            }
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        private readonly FragmentManager manager;
        private readonly List<Action> operations = new List<Action>();

        internal FragmentTransaction(FragmentManager manager) { this.manager = manager; }

        public FragmentTransaction Add(Fragment fragment, string tag) { operations.Add(() => manager.Add(fragment, 0, tag)); return this; }
        public FragmentTransaction Add(int containerViewId, Fragment fragment) => Add(containerViewId, fragment, null);
        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag) { operations.Add(() => manager.Add(fragment, containerViewId, tag)); return this; }
        public FragmentTransaction Replace(int containerViewId, Fragment fragment) => Replace(containerViewId, fragment, null);

        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag)
        {
            operations.Add(() =>
            {
                foreach (var old in manager.Fragments.Where(f => f.containerId == containerViewId))
                {
                    manager.Remove(old);
                }
                manager.Add(fragment, containerViewId, tag);
            });
            return this;
        }

        public FragmentTransaction Remove(Fragment fragment) { operations.Add(() => manager.Remove(fragment)); return this; }

        private void Run()
        {
            foreach (var op in operations)
            {
                op();
            }
        }

        public int Commit()
        {
            new Handler(Looper.MainLooper).Post(Run);
            // This stub always returns 0, unlike AndroidX, where Commit returns a negative number
            // for a transaction not added to the back stack. It also posts the operations whatever
            // the activity's saved state, where AndroidX's Commit throws IllegalStateException
            // after the state has been saved.
            return 0;
        }

        public int CommitAllowingStateLoss() => Commit();
        public void CommitNow() => Looper.Run(Run);
        public void CommitNowAllowingStateLoss() => CommitNow();
    }
}

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity
    {
        public ActionBar SupportActionBar { get; private set; }

        public void SetSupportActionBar(AndroidX.AppCompat.Widget.Toolbar toolbar) => SupportActionBar = new ActionBar(toolbar);
    }

    /// <summary>AppCompat's night mode setting for the whole app.</summary>
    public static class AppCompatDelegate
    {
        public const int ModeNightFollowSystem = -1;
        public const int ModeNightUnspecified = -100;
        public const int ModeNightNo = 1;
        public const int ModeNightYes = 2;

        /// <summary>
        /// Setting this only stores the value in this stub, unlike AndroidX, where setting the
        /// default night mode also applies it to activities already running.
        /// </summary>
        public static int DefaultNightMode { get; set; } = ModeNightUnspecified;
    }

    public class ActionBar : Java.Lang.Object
    {
        private readonly AndroidX.AppCompat.Widget.Toolbar toolbar;
        internal ActionBar(AndroidX.AppCompat.Widget.Toolbar toolbar) { this.toolbar = toolbar; }
        public string Title { get => toolbar.Title; set => toolbar.Title = value; }
        /// <summary>
        /// This is an empty body, so no up arrow is ever shown, unlike AndroidX, where it shows the
        /// home button as an up affordance.
        /// </summary>
        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) { }
    }

    public class AppCompatDialog : Android.App.Dialog
    {
        public AppCompatDialog(Context context) : base(context) { }
    }

    /// <summary>
    /// A dialog with a title, a message or list, an optional view and up to three buttons. A button
    /// runs its handler, then closes the dialog (unless the app put its own click listener on it).
    /// </summary>
    public class AlertDialog : AppCompatDialog
    {
        private readonly Dictionary<int, Android.Widget.Button> buttons = new Dictionary<int, Android.Widget.Button>();

        internal AlertDialog(Context context) : base(context) { }

        public string Message { get; private set; }
        public int IconResource { get; private set; }

        /// <summary>The texts of the list's items, if the dialog has a list.</summary>
        public IReadOnlyList<string> Items { get; internal set; }

        /// <summary>The checked item of a single-choice list (-1 for none).</summary>
        public int CheckedItem { get; internal set; } = -1;

        /// <summary>The checked items of a multi-choice list (null for other lists).</summary>
        public bool[] CheckedItems { get; internal set; }

        internal Action<int> itemClick;
        internal bool dismissOnItemClick = true;

        public void SetMessage(string message) => Message = message;

        public Android.Widget.Button GetButton(int whichButton) => buttons.TryGetValue(whichButton, out var b) ? b : null;

        /// <summary>The buttons that are set, by which (-1 positive, -2 negative, -3 neutral).</summary>
        public IReadOnlyDictionary<int, Android.Widget.Button> Buttons => buttons;

        internal void AddButton(int which, string text, EventHandler<DialogClickEventArgs> handler, IDialogInterfaceOnClickListener listener)
        {
            var button = new Android.Widget.Button(Context) { Text = text };
            button.SetOnClickListener(new ButtonHandler(this, which, handler, listener));
            buttons[which] = button;
        }

        private sealed class ButtonHandler : Java.Lang.Object, Android.Views.View.IOnClickListener
        {
            private readonly AlertDialog dialog;
            private readonly int which;
            private readonly EventHandler<DialogClickEventArgs> handler;
            private readonly IDialogInterfaceOnClickListener listener;

            public ButtonHandler(AlertDialog dialog, int which, EventHandler<DialogClickEventArgs> handler, IDialogInterfaceOnClickListener listener)
            {
                this.dialog = dialog;
                this.which = which;
                this.handler = handler;
                this.listener = listener;
            }

            public void OnClick(Android.Views.View v)
            {
                handler?.Invoke(dialog, new DialogClickEventArgs(which));
                listener?.OnClick(dialog, which);
                dialog.Dismiss();
            }
        }

        /// <summary>A tap on list item i: the handler runs; a plain list then closes, a single-choice list marks the item.</summary>
        public void ClickItem(int index)
        {
            if (Items == null || index < 0 || index >= Items.Count)
            {
                return;
            }
            if (!dismissOnItemClick && CheckedItems == null)
            {
                CheckedItem = index;
            }
            itemClick?.Invoke(index);
            if (dismissOnItemClick)
            {
                Dismiss();
            }
        }

        public class Builder : Java.Lang.Object
        {
            private readonly Context context;
            private string title;
            private string message;
            private int icon;
            private Android.Views.View view;
            private bool cancelable = true;
            private string[] items;
            private int checkedItem = -1;
            private bool singleChoice;
            private bool[] multiChecked;
            private Action<AlertDialog, int> itemClick;
            private readonly List<(int Which, string Text, EventHandler<DialogClickEventArgs> Handler, IDialogInterfaceOnClickListener Listener)> buttons =
                new List<(int, string, EventHandler<DialogClickEventArgs>, IDialogInterfaceOnClickListener)>();
            private EventHandler dismiss;
            private EventHandler cancel;

            public Builder(Context context) { this.context = context; }

            public Context Context => context;

            public virtual Builder SetTitle(string title) { this.title = title; return this; }
            public virtual Builder SetTitle(int titleId) => SetTitle(context.GetString(titleId));
            public virtual Builder SetMessage(string message) { this.message = message; return this; }
            public virtual Builder SetMessage(int messageId) => SetMessage(context.GetString(messageId));
            public virtual Builder SetIcon(int iconId) { icon = iconId; return this; }
            public virtual Builder SetView(Android.Views.View view) { this.view = view; return this; }
            public virtual Builder SetView(int layoutResId) => SetView(Android.Views.LayoutInflater.From(context).Inflate(layoutResId, null));
            public virtual Builder SetCancelable(bool cancelable) { this.cancelable = cancelable; return this; }

            public virtual Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler)
            {
                this.items = items;
                singleChoice = false;
                itemClick = (d, i) => handler?.Invoke(d, new DialogClickEventArgs(i));
                return this;
            }

            public virtual Builder SetItems(int itemsId, EventHandler<DialogClickEventArgs> handler) => SetItems(context.Resources.GetStringArray(itemsId), handler);

            /// <summary>A list of check boxes: a tap flips the item in checkedItems and tells the handler; the dialog stays open.</summary>
            public virtual Builder SetMultiChoiceItems(string[] items, bool[] checkedItems, EventHandler<DialogMultiChoiceClickEventArgs> handler)
            {
                this.items = items;
                multiChecked = checkedItems ?? new bool[items.Length];
                singleChoice = true;
                itemClick = (d, i) =>
                {
                    multiChecked[i] = !multiChecked[i];
                    d.CheckedItems = multiChecked;
                    handler?.Invoke(d, new DialogMultiChoiceClickEventArgs(i, multiChecked[i]));
                };
                return this;
            }

            public virtual Builder SetSingleChoiceItems(string[] items, int checkedItem, EventHandler<DialogClickEventArgs> handler)
            {
                this.items = items;
                this.checkedItem = checkedItem;
                singleChoice = true;
                itemClick = (d, i) => handler?.Invoke(d, new DialogClickEventArgs(i));
                return this;
            }

            /// <summary>A single-choice list whose rows come from the adapter (the item texts are its items).</summary>
            public virtual Builder SetSingleChoiceItems(Android.Widget.IListAdapter adapter, int checkedItem, IDialogInterfaceOnClickListener listener)
            {
                items = Enumerable.Range(0, adapter.Count).Select(i => adapter.GetView(i, null, null) is Android.Widget.TextView t ? t.Text : adapter.GetItem(i)?.ToString()).ToArray();
                this.checkedItem = checkedItem;
                singleChoice = true;
                itemClick = (d, i) => listener?.OnClick(d, i);
                return this;
            }

            private Builder Button(int which, string text, EventHandler<DialogClickEventArgs> handler, IDialogInterfaceOnClickListener listener)
            {
                buttons.RemoveAll(b => b.Which == which);
                if (text != null)
                {
                    buttons.Add((which, text, handler, listener));
                }
                return this;
            }

            public virtual Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(-1, text, handler, null);
            public virtual Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => Button(-1, context.GetString(textId), handler, null);
            public virtual Builder SetPositiveButton(string text, IDialogInterfaceOnClickListener listener) => Button(-1, text, null, listener);
            public virtual Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(-2, text, handler, null);
            public virtual Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => Button(-2, context.GetString(textId), handler, null);
            public virtual Builder SetNegativeButton(string text, IDialogInterfaceOnClickListener listener) => Button(-2, text, null, listener);
            public virtual Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(-3, text, handler, null);
            public virtual Builder SetNeutralButton(int textId, EventHandler<DialogClickEventArgs> handler) => Button(-3, context.GetString(textId), handler, null);
            public virtual Builder SetNeutralButton(string text, IDialogInterfaceOnClickListener listener) => Button(-3, text, null, listener);

            public AlertDialog Create()
            {
                var dialog = new AlertDialog(context);
                if (title != null)
                {
                    dialog.SetTitle(title);
                }
                dialog.SetMessage(message);
                dialog.IconResource = icon;
                dialog.SetCancelable(cancelable);
                if (view != null)
                {
                    dialog.SetContentView(view);
                }
                dialog.Items = items;
                dialog.CheckedItem = checkedItem;
                dialog.CheckedItems = multiChecked;
                dialog.dismissOnItemClick = !singleChoice;
                if (itemClick != null)
                {
                    var click = itemClick;
                    dialog.itemClick = i => click(dialog, i);
                }
                foreach (var b in buttons)
                {
                    dialog.AddButton(b.Which, b.Text, b.Handler, b.Listener);
                }
                if (dismiss != null)
                {
                    dialog.DismissEvent += dismiss;
                }
                if (cancel != null)
                {
                    dialog.CancelEvent += cancel;
                }
                return dialog;
            }

            public AlertDialog Show()
            {
                var dialog = Create();
                dialog.Show();
                return dialog;
            }
        }
    }
}
