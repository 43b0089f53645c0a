// Stand-in for Mono.Android's Android.App.Fragment, FragmentManager and FragmentTransaction (not the real thing):
// a transaction takes effect when its commit runs on the UI thread. Add calls OnCreate, then OnCreateView and puts
// the view in the container; Hide / Show change the view's visibility and call OnHiddenChanged.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content.Res;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public class Fragment : Java.Lang.Object
    {
        public Activity Activity { get; internal set; }

        public bool IsAdded { get; internal set; }

        public bool IsHidden { get; internal set; }

        /// <summary>Hidden state changed since the view last followed it (as Android's mHiddenChanged).</summary>
        internal bool HiddenChanged { get; set; }

        internal View View { get; set; }

        public FragmentManager FragmentManager
        {
            get { return Activity?.FragmentManager; }
        }

        public Resources Resources
        {
            // With no Activity this throws NullReferenceException in this stub; Android throws
            // IllegalStateException for a fragment not attached to an activity.
            get { return Activity.Resources; }
        }

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return null;
        }

        public virtual void OnResume()
        {
        }

        public virtual void OnHiddenChanged(bool hidden)
        {
        }
    }

    public class FragmentManager : Java.Lang.Object
    {
        private readonly Activity mActivity;

        internal FragmentManager(Activity activity)
        {
            mActivity = activity;
        }

        public FragmentTransaction BeginTransaction()
        {
            return new FragmentTransaction(mActivity);
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        private readonly Activity mActivity;
        private readonly List<Action> mOps = new List<Action>();
        private readonly List<Fragment> mFragments = new List<Fragment>();
        private readonly List<Action> mCreate = new List<Action>();

        internal FragmentTransaction(Activity activity)
        {
            mActivity = activity;
        }

        /// <summary>
        /// The tag is ignored in this stub, so no fragment can later be found by it, as Android's
        /// FindFragmentByTag allows.
        /// </summary>
        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag)
        {
            mFragments.Add(fragment);
            mOps.Add(() =>
            {
                if (fragment.IsAdded)
                {
                    throw new Java.Lang.RuntimeException("Fragment already added: " + fragment);
                }
                fragment.Activity = mActivity;
                fragment.IsAdded = true;
                mCreate.Add(() => Create(fragment, containerViewId));
            });
            return this;
        }

        /// <summary>After the ops, as Android moves added fragments to their state: OnCreate, OnCreateView, the
        /// view into its container (gone while the fragment is hidden), OnResume.</summary>
        private void Create(Fragment fragment, int containerViewId)
        {
            var container = mActivity.Content.FindViewById<ViewGroup>(containerViewId)
                            ?? throw new Java.Lang.RuntimeException("No view found for id 0x" + containerViewId.ToString("x") + " for fragment " + fragment);
            // No lifecycle callbacks besides these three run here, so overrides of callbacks such
            // as OnAttach or OnStart are never called, unlike on Android.
            fragment.OnCreate(null);
            fragment.View = fragment.OnCreateView(mActivity.LayoutInflater, container, null);
            if (fragment.View != null)
            {
                if (fragment.IsHidden)
                {
                    fragment.View.Visibility = ViewStates.Gone;
                }
                container.AddView(fragment.View);
            }
            fragment.OnResume();
        }

        public FragmentTransaction Hide(Fragment fragment)
        {
            mFragments.Add(fragment);
            mOps.Add(() =>
            {
                if (!fragment.IsHidden)
                {
                    fragment.IsHidden = true;
                    fragment.HiddenChanged = !fragment.HiddenChanged;
                }
            });
            return this;
        }

        public FragmentTransaction Show(Fragment fragment)
        {
            mFragments.Add(fragment);
            mOps.Add(() =>
            {
                if (fragment.IsHidden)
                {
                    fragment.IsHidden = false;
                    fragment.HiddenChanged = !fragment.HiddenChanged;
                }
            });
            return this;
        }

        /// <summary>Posts the transaction to the UI thread.</summary>
        public int CommitAllowingStateLoss()
        {
            Looper.MainLooper.Post(Execute);
            return -1;
        }

        private void Execute()
        {
            mOps.ForEach(op => op());
            mCreate.ForEach(create => create());
            foreach (Fragment fragment in mFragments.Distinct().Where(f => f.IsAdded && f.HiddenChanged))
            {
                fragment.HiddenChanged = false;
                if (fragment.View != null)
                {
                    fragment.View.Visibility = fragment.IsHidden ? ViewStates.Gone : ViewStates.Visible;
                }
                fragment.OnHiddenChanged(fragment.IsHidden);
            }
        }
    }
}
