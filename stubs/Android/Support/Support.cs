// Stand-in for Xamarin's Android Support Library bindings (not the real thing): ContextCompat, ActivityCompat,
// AppCompatActivity and PercentRelativeLayout.
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Util;
using Android.Widget;

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        /// <summary>Answers from the simulated phone's granted permissions (all granted below SDK 23).</summary>
        public static Permission CheckSelfPermission(Context context, string permission)
        {
            return Sim.Phone.IsGranted(permission) ? Permission.Granted : Permission.Denied;
        }
    }
}

namespace Android.Support.V4.App
{
    public static class ActivityCompat
    {
        /// <summary>Shows the system's Allow / Deny dialog; the answer reaches the activity's OnRequestPermissionsResult.</summary>
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            Sim.Phone.RequestPermissions(activity, permissions, requestCode);
        }
    }
}

namespace Android.Support.V7.App
{
    public class AppCompatActivity : Activity
    {
    }
}

namespace Android.Support.Percent
{
    public class PercentRelativeLayout : RelativeLayout
    {
        public PercentRelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}
