// Stand-in for Mono.Android's Android.Widget layouts, images, progress bars and toasts (not the real thing).
using System.Text;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }

        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    /// <summary>
    /// AddView works here. Android's GridView is an AdapterView: it takes its items from an adapter
    /// and throws on AddView.
    /// </summary>
    public class GridView : ViewGroup
    {
        public GridView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class ProgressBar : View
    {
        /// <summary>
        /// Fixed at 100 here; 100 is also Android's default, but Android lets Max be changed.
        /// </summary>
        private const int Max = 100;
        private int mProgress;

        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>Kept within 0..100 (the bar's maximum).</summary>
        public int Progress
        {
            get { return mProgress; }
            set { mProgress = System.Math.Max(0, System.Math.Min(Max, value)); }
        }

        public Drawable ProgressDrawable { get; set; }

        internal override void DescribeState(StringBuilder sb)
        {
            base.DescribeState(sb);
            sb.Append(" progress=").Append(Progress);
        }
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }

    /// <summary>A toast: the screen dump lists it once after Show; its view is shown for the toast's time.</summary>
    public class Toast : Java.Lang.Object
    {
        private readonly string mText;
        private readonly ToastLength mDuration;

        private Toast(Context context, string text, ToastLength duration)
        {
            mText = text;
            mDuration = duration;
            View = new TextView(context) { Text = text, Visibility = ViewStates.Gone };
        }

        public View View { get; }

        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            return new Toast(context, text, duration);
        }

        public void Show()
        {
            // Shows at once, even over another toast; Android queues toasts and shows one at a
            // time.
            Sim.Phone.AddToast(mText);
            View.Visibility = ViewStates.Visible;
            Android.OS.Looper.MainLooper.PostDelayed(Cancel, mDuration == ToastLength.Long ? 3500 : 2000);
        }

        public void Cancel()
        {
            View.Visibility = ViewStates.Gone;
        }
    }
}
