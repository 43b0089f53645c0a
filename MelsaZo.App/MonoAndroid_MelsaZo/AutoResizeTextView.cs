using Android.Content;
using Android.Util;
using Android.Widget;

namespace MonoAndroid_MelsaZo
{
    /// <summary>
    /// The digits text view of the absorber status panels (inflated from absorber_status_panel).
    /// </summary>
    public class AutoResizeTextView : TextView
    {
        public AutoResizeTextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}
