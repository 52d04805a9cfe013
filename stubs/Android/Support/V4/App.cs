// Stand-in of Android.Support.V4.App for the Android host stand-in: fragments and their manager
// (a committed transaction runs on the UI loop: the fragment's OnCreate, OnCreateView with the
// activity's inflater, then OnResume while its activity is resumed, and its view goes into the
// container found by id; the back stack pops on back; fragments with an options menu add to the
// activity's), FragmentActivity, the state pager adapter, ActivityCompat and NotificationCompat.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Views.Animations;

namespace Android.Support.V4.App
{
    using Animation = Android.Views.Animations.Animation;
    using View = Android.Views.View;

    public class Fragment : Java.Lang.Object
    {
        // Fragment states, as in the support library.
        internal const int Initializing = 0, Created = 1, ActivityCreated = 2, Started = 3, Resumed = 4;
        internal int State;
        internal int ContainerId;
        internal FragmentManager Manager;
        FragmentManager childManager;
        bool hasOptionsMenu;

        public Fragment() { }

        public FragmentActivity Activity => Manager?.Activity;
        public Context Context => Activity;
        public FragmentManager ChildFragmentManager => childManager ??= new FragmentManager(this);
        public Android.Content.Res.Resources Resources => Attached().Resources;
        public View View { get; private set; }
        public bool HasOptionsMenu
        {
            get => hasOptionsMenu;
            set
            {
                if (hasOptionsMenu == value)
                    return;
                hasOptionsMenu = value;
                if (IsAdded)
                    Activity?.InvalidateOptionsMenu();
            }
        }
        public bool IsAdded => Manager != null && Manager.IsAdded(this);
        public bool IsVisible => IsAdded && View != null && View.IsAttachedToWindow && View.Visibility == ViewStates.Visible;

        FragmentActivity Attached() => Activity ?? throw new Java.Lang.IllegalStateException($"Fragment {this} not attached to Activity");

        public string GetString(int resId) => Resources.GetString(resId);

        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnResume() { }
        public virtual void OnSaveInstanceState(Bundle outState) { }
        public virtual Animation OnCreateAnimation(int transit, bool enter, int nextAnim) => null;
        public virtual void OnActivityResult(int requestCode, int resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
        public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater) { }
        public virtual void OnPrepareOptionsMenu(IMenu menu) { }
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        public void StartActivity(Intent intent) => Attached().StartActivity(intent);

        /// <summary>The result comes back to this fragment's OnActivityResult.</summary>
        public void StartActivityForResult(Intent intent, int requestCode) => Attached().StartActivityFromFragment(this, intent, requestCode);

        /// <summary>The answer comes back to this fragment's OnRequestPermissionsResult.</summary>
        public void RequestPermissions(string[] permissions, int requestCode) => Attached().RequestPermissionsFromFragment(this, permissions, requestCode);

        /// <summary>Moves the fragment through its lifecycle, one state at a time, up or down.</summary>
        internal void MoveTo(int target)
        {
            // Only OnCreate, OnCreateView and OnResume are called on these steps, and the saved
            // state is always null; the support library also calls onAttach, onActivityCreated,
            // onStart, onPause, onStop, onDestroyView, onDestroy and onDetach, and passes the
            // saved state.
            if (State < Created && target >= Created)
            {
                State = Created;
                OnCreate(null);
            }
            if (State < ActivityCreated && target >= ActivityCreated)
            {
                State = ActivityCreated;
                var container = ContainerId == 0 ? null : Manager.Container(ContainerId);
                View = OnCreateView(Activity.LayoutInflater, container, null);
                if (View != null && container != null)
                    container.AddView(View);
                childManager?.DispatchState(ActivityCreated);
            }
            if (State < Started && target >= Started)
            {
                State = Started;
                childManager?.DispatchState(Started);
            }
            if (State < Resumed && target >= Resumed)
            {
                State = Resumed;
                OnResume();
                childManager?.DispatchState(Resumed);
            }
            if (State == Resumed && target < Resumed)
            {
                childManager?.DispatchState(Started);
                State = Started;
            }
            if (State == Started && target < Started)
            {
                childManager?.DispatchState(ActivityCreated);
                State = ActivityCreated;
            }
            if (State == ActivityCreated && target < ActivityCreated)
            {
                childManager?.DispatchState(Created);
                if (View?.Parent is ViewGroup parent)
                    parent.RemoveView(View);
                View = null;
                State = Created;
            }
            if (State == Created && target < Created)
            {
                childManager?.DispatchState(Initializing);
                childManager = null;
                State = Initializing;
                Manager = null;
            }
        }

        internal IEnumerable<Fragment> WithChildren() =>
            new[] { this }.Concat(childManager?.Added.SelectMany(f => f.WithChildren()) ?? Enumerable.Empty<Fragment>());
    }

    public class FragmentManager : Java.Lang.Object
    {
        public const int PopBackStackInclusive = 1;

        readonly FragmentActivity activity;
        readonly Fragment parent;
        internal readonly List<Fragment> Added = new List<Fragment>();
        readonly List<FragmentTransaction> backStack = new List<FragmentTransaction>();
        readonly List<FragmentTransaction> pending = new List<FragmentTransaction>();
        int state;

        internal FragmentManager(FragmentActivity activity) { this.activity = activity; }
        internal FragmentManager(Fragment parent) { this.parent = parent; state = parent.State; }

        internal FragmentActivity Activity => activity ?? parent.Activity;

        /// <summary>The fragments added, in the order they were added.</summary>
        public IList<Fragment> Fragments => Added.ToList();

        public int BackStackEntryCount => backStack.Count;

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        internal bool IsAdded(Fragment fragment) => Added.Contains(fragment);

        /// <summary>The container view of a fragment: in the parent fragment's view, else in the activity.</summary>
        internal ViewGroup Container(int id) =>
            (parent != null ? parent.View?.FindViewById<ViewGroup>(id) : activity.FindViewById<ViewGroup>(id))
            ?? throw new Java.Lang.IllegalArgumentException($"No view found for id 0x{id:x} for fragment");

        internal int Commit(FragmentTransaction transaction, bool now)
        {
            int id = transaction.AddToStack ? backStack.Count + pending.Count(t => t.AddToStack) : -1;
            if (now)
                Execute(transaction);
            else
            {
                pending.Add(transaction);
                Host.Post(() => ExecutePendingTransactions());
            }
            return id;
        }

        public bool ExecutePendingTransactions()
        {
            bool any = pending.Count > 0;
            while (pending.Count > 0)
            {
                var transaction = pending[0];
                pending.RemoveAt(0);
                Execute(transaction);
            }
            return any;
        }

        void Execute(FragmentTransaction transaction)
        {
            foreach (var op in transaction.Ops)
            {
                switch (op.Kind)
                {
                    case FragmentTransaction.OpKind.Replace:
                        foreach (var old in Added.Where(f => f.ContainerId == op.ContainerId && f != op.Fragment).ToList())
                        {
                            op.Removed.Add(old);
                            Remove(old, transaction.AddToStack);
                        }
                        Add(op.Fragment, op.ContainerId);
                        break;
                    case FragmentTransaction.OpKind.Add:
                        Add(op.Fragment, op.ContainerId);
                        break;
                    case FragmentTransaction.OpKind.Remove:
                        Remove(op.Fragment, transaction.AddToStack);
                        break;
                }
            }
            if (transaction.AddToStack)
                backStack.Add(transaction);
        }

        void Add(Fragment fragment, int containerId)
        {
            if (Added.Contains(fragment))
                throw new Java.Lang.IllegalStateException("Fragment already added: " + fragment);
            fragment.Manager = this;
            fragment.ContainerId = containerId;
            Added.Add(fragment);
            fragment.MoveTo(state);
            if (fragment.HasOptionsMenu)
                Activity?.InvalidateOptionsMenu();
        }

        // A fragment kept by the back stack keeps its instance (Created) and loses its view.
        void Remove(Fragment fragment, bool kept)
        {
            Added.Remove(fragment);
            if (fragment.HasOptionsMenu)
                Activity?.InvalidateOptionsMenu();
            fragment.MoveTo(kept ? Fragment.Created : Fragment.Initializing);
        }

        void Reverse(FragmentTransaction transaction)
        {
            foreach (var op in Enumerable.Reverse(transaction.Ops))
            {
                switch (op.Kind)
                {
                    case FragmentTransaction.OpKind.Replace:
                    case FragmentTransaction.OpKind.Add:
                        Remove(op.Fragment, false);
                        foreach (var old in op.Removed)
                            Add(old, old.ContainerId);
                        op.Removed.Clear();
                        break;
                    case FragmentTransaction.OpKind.Remove:
                        Add(op.Fragment, op.Fragment.ContainerId);
                        break;
                }
            }
        }

        public bool PopBackStackImmediate()
        {
            ExecutePendingTransactions();
            if (backStack.Count == 0)
                return false;
            var top = backStack[backStack.Count - 1];
            backStack.RemoveAt(backStack.Count - 1);
            Reverse(top);
            return true;
        }

        /// <summary>Pops the entries above the one with this id (the index it was committed at), and that one too when inclusive.</summary>
        public bool PopBackStackImmediate(int id, int flags)
        {
            if (id < 0)
                throw new Java.Lang.IllegalArgumentException("Bad id: " + id);
            ExecutePendingTransactions();
            int keep = (flags & PopBackStackInclusive) != 0 ? id : id + 1;
            if (backStack.Count <= keep)
                return false;
            while (backStack.Count > keep)
                PopBackStackImmediate();
            return true;
        }

        /// <summary>Moves every added fragment to the state of the activity (or parent fragment).</summary>
        internal void DispatchState(int newState)
        {
            state = newState;
            foreach (var fragment in Added.ToList())
                fragment.MoveTo(newState);
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        internal enum OpKind { Add, Replace, Remove }

        internal sealed class Op
        {
            public OpKind Kind;
            public int ContainerId;
            public Fragment Fragment;
            public readonly List<Fragment> Removed = new List<Fragment>();
        }

        readonly FragmentManager manager;
        internal readonly List<Op> Ops = new List<Op>();
        internal bool AddToStack;
        bool committed;

        internal FragmentTransaction(FragmentManager manager) { this.manager = manager; }

        public FragmentTransaction Add(int containerViewId, Fragment fragment) { Ops.Add(new Op { Kind = OpKind.Add, ContainerId = containerViewId, Fragment = fragment }); return this; }
        public FragmentTransaction Replace(int containerViewId, Fragment fragment) { Ops.Add(new Op { Kind = OpKind.Replace, ContainerId = containerViewId, Fragment = fragment }); return this; }
        public FragmentTransaction Remove(Fragment fragment) { Ops.Add(new Op { Kind = OpKind.Remove, Fragment = fragment }); return this; }
        public FragmentTransaction AddToBackStack(string name) { AddToStack = true; return this; }
        /// <summary>The animations are read from Resources/anim when set: a missing one throws as on a phone.</summary>
        public FragmentTransaction SetCustomAnimations(int enter, int exit, int popEnter, int popExit)
        {
            // The ids are only checked and then dropped: no animation is stored with the
            // transaction or played, unlike the support library, which animates the change.
            foreach (var id in new[] { enter, exit, popEnter, popExit })
                Android.Content.Res.ResourceTable.File("anim", id);
            return this;
        }

        /// <summary>
        /// No saved-state check is made, so a Commit after the activity saved its state does not
        /// throw IllegalStateException as it does in the support library.
        /// </summary>
        public int Commit() => Run(false);
        public int CommitAllowingStateLoss() => Run(false);
        public void CommitNowAllowingStateLoss() => Run(true);

        int Run(bool now)
        {
            if (committed)
                throw new Java.Lang.IllegalStateException("commit already called");
            committed = true;
            return manager.Commit(this, now);
        }
    }

    public class FragmentActivity : Activity
    {
        FragmentManager fragments;
        // Fragments that started an activity for a result or asked for permissions, by index + 1 in the upper 16 bits of the request code.
        readonly List<Fragment> requesters = new List<Fragment>();

        public FragmentActivity() { }

        public FragmentManager SupportFragmentManager => fragments ??= new FragmentManager(this);

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SupportFragmentManager.DispatchState(Fragment.Created);
        }

        protected override void OnStart()
        {
            base.OnStart();
            SupportFragmentManager.DispatchState(Fragment.ActivityCreated);
            SupportFragmentManager.ExecutePendingTransactions();
            SupportFragmentManager.DispatchState(Fragment.Started);
        }

        protected override void OnResume()
        {
            base.OnResume();
            SupportFragmentManager.DispatchState(Fragment.Resumed);
        }

        protected override void OnPause()
        {
            base.OnPause();
            SupportFragmentManager.DispatchState(Fragment.Started);
        }

        protected override void OnStop()
        {
            base.OnStop();
            SupportFragmentManager.DispatchState(Fragment.ActivityCreated);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            SupportFragmentManager.DispatchState(Fragment.Initializing);
        }

        /// <summary>Back pops the fragment back stack first; with nothing to pop the activity finishes.</summary>
        public override void OnBackPressed()
        {
            if (!SupportFragmentManager.PopBackStackImmediate())
                base.OnBackPressed();
        }

        int RequestCodeFor(Fragment fragment, int requestCode)
        {
            if ((requestCode & 0xffff0000) != 0)
                throw new Java.Lang.IllegalArgumentException("Can only use lower 16 bits for requestCode");
            if (!requesters.Contains(fragment))
                requesters.Add(fragment);
            return ((requesters.IndexOf(fragment) + 1) << 16) + requestCode;
        }

        Fragment Requester(int requestCode)
        {
            int index = (requestCode >> 16) & 0xffff;
            return index > 0 && index <= requesters.Count ? requesters[index - 1] : null;
        }

        internal void StartActivityFromFragment(Fragment fragment, Intent intent, int requestCode) =>
            StartActivityForResult(intent, requestCode == -1 ? -1 : RequestCodeFor(fragment, requestCode));

        internal void RequestPermissionsFromFragment(Fragment fragment, string[] permissions, int requestCode) =>
            RequestPermissions(permissions, RequestCodeFor(fragment, requestCode));

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            if (Requester(requestCode) is Fragment fragment)
                fragment.OnActivityResult(requestCode & 0xffff, (int)resultCode, data);
            else
                base.OnActivityResult(requestCode, resultCode, data);
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            if (Requester(requestCode) is Fragment fragment)
                fragment.OnRequestPermissionsResult(requestCode & 0xffff, permissions, grantResults);
            else
                base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        // The options menu: the activity's items, then those of its fragments (and their children) that have a menu.
        IEnumerable<Fragment> MenuFragments() => SupportFragmentManager.Added.SelectMany(f => f.WithChildren()).Where(f => f.HasOptionsMenu && f.IsAdded).ToList();

        internal override bool DispatchCreateOptionsMenu(IMenu menu)
        {
            bool show = base.DispatchCreateOptionsMenu(menu);
            foreach (var fragment in MenuFragments())
            {
                fragment.OnCreateOptionsMenu(menu, MenuInflater);
                show = true;
            }
            return show;
        }

        internal override bool DispatchPrepareOptionsMenu(IMenu menu)
        {
            bool show = base.DispatchPrepareOptionsMenu(menu);
            foreach (var fragment in MenuFragments())
                fragment.OnPrepareOptionsMenu(menu);
            return show;
        }

        internal override bool DispatchOptionsItemSelected(IMenuItem item) =>
            base.DispatchOptionsItemSelected(item) || MenuFragments().Any(f => f.OnOptionsItemSelected(item));
    }

    /// <summary>Shows one page fragment at a time in a ViewPager: the current page is added, the one left is removed.</summary>
    public abstract class FragmentStatePagerAdapter : Android.Support.V4.View.PagerAdapter
    {
        readonly FragmentManager manager;
        FragmentTransaction current;

        protected FragmentStatePagerAdapter(FragmentManager fm) { manager = fm; }

        public abstract Fragment GetItem(int position);

        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            if (container.Id == -1)
                throw new Java.Lang.IllegalStateException("ViewPager with adapter " + this + " requires a view id");
            // A new fragment is asked of GetItem every time; the support adapter keeps the
            // fragments it made, saves the state of a removed one and restores it when the page
            // comes back.
            var fragment = GetItem(position);
            (current ??= manager.BeginTransaction()).Add(container.Id, fragment);
            return fragment;
        }

        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object) =>
            (current ??= manager.BeginTransaction()).Remove((Fragment)@object);

        public override void FinishUpdate(ViewGroup container)
        {
            current?.CommitNowAllowingStateLoss();
            current = null;
        }
    }

    public static class ActivityCompat
    {
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) => activity.RequestPermissions(permissions, requestCode);
    }

    public class NotificationCompat : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            readonly Notification notification = new Notification();

            public Builder(Context context, string channelId) { notification.ChannelId = channelId; }

            public Builder SetContentTitle(string title) { notification.ContentTitle = title; return this; }
            public Builder SetContentText(string text) { notification.ContentText = text; return this; }
            public Builder SetSmallIcon(int icon) { notification.SmallIcon = icon; return this; }
            public Builder SetOngoing(bool ongoing) { notification.Ongoing = ongoing; return this; }

            public Builder SetProgress(int max, int progress, bool indeterminate)
            {
                notification.ProgressMax = max;
                notification.Progress = progress;
                notification.ProgressIndeterminate = indeterminate;
                return this;
            }

            /// <summary>A new notification with what was set so far.</summary>
            public Notification Build() => new Notification
            {
                ChannelId = notification.ChannelId, ContentTitle = notification.ContentTitle, ContentText = notification.ContentText,
                SmallIcon = notification.SmallIcon, Ongoing = notification.Ongoing, ProgressMax = notification.ProgressMax,
                Progress = notification.Progress, ProgressIndeterminate = notification.ProgressIndeterminate,
            };
        }
    }
}
