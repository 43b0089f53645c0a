// Stand-in for Mono.Android's Android.App.Activity and Application (not the real thing): the host creates the
// activity on the UI looper thread and drives its lifecycle; its content view is inflated from layout XML.
using System;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public class Activity : Context
    {
        private readonly FrameLayout mContent;

        public Activity()
        {
            mContent = new FrameLayout(this);
            FragmentManager = new FragmentManager(this);
        }

        public Window Window { get; } = new Window();

        public FragmentManager FragmentManager { get; }

        public LayoutInflater LayoutInflater
        {
            get { return LayoutInflater.From(this); }
        }

        internal FrameLayout Content
        {
            get { return mContent; }
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }

        /// <summary>The back key: finishes the activity unless overridden.</summary>
        public virtual void OnBackPressed()
        {
            Finish();
        }

        internal void PerformCreate()
        {
            OnCreate(null);
        }

        internal void PerformResume()
        {
            OnResume();
        }

        internal void PerformActivityResult(int requestCode, Result resultCode)
        {
            OnActivityResult(requestCode, resultCode, null);
        }

        public void SetContentView(int layoutResID)
        {
            mContent.RemoveAllViews();
            LayoutInflater.Inflate(layoutResID, mContent, true);
        }

        /// <summary>Runs the action now when called on the UI thread, else posts it to the UI thread.</summary>
        public void RunOnUiThread(Action action)
        {
            if (Looper.MainLooper.IsCurrentThread)
            {
                action();
            }
            else
            {
                Looper.MainLooper.Post(action);
            }
        }

        /// <summary>Destroys the activity; the app has no other, so the host is told it ended.</summary>
        public void Finish()
        {
            Looper.MainLooper.Post(() =>
            {
                OnDestroy();
                Sim.Phone.Exit("Activity.Finish");
            });
        }

        /// <summary>The location settings screen: the system's dialog to turn location on.</summary>
        public void StartActivity(Intent intent)
        {
            Sim.Phone.StartActivity(this, intent);
        }

        /// <summary>The Bluetooth enable request shows the system's Allow / Deny dialog.</summary>
        public void StartActivityForResult(Intent intent, int requestCode)
        {
            Sim.Phone.StartActivityForResult(this, intent, requestCode);
        }
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1,
    }

    public class Application : Context
    {
        internal static readonly Application Instance = new Application();

        public static Context Context
        {
            get { return Instance; }
        }

        public override Context ApplicationContext
        {
            get { return this; }
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }

        public string Icon { get; set; }

        public string Theme { get; set; }

        public bool MainLauncher { get; set; }

        public ScreenOrientation ScreenOrientation { get; set; }

        public ConfigChanges ConfigurationChanges { get; set; }
    }

    /// <summary>Named by a `using static`; nothing of it is called.</summary>
    public abstract class ActionBar : Java.Lang.Object
    {
    }
}
