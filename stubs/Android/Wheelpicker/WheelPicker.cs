// Stand-in for the Xamarin binding of com.aigestudio.wheelpicker (not the real thing): a wheel holding its data
// list, the selected item and the item it was scrolled to.
using System;
using System.Collections;
using System.Text;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Com.Aigestudio.Wheelpicker
{
    public class WheelPicker : View
    {
        private IList mData = new ArrayList();
        private int mSelectedItemPosition;

        public WheelPicker(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>Setting new data keeps the position when it still fits, else moves to the last item.</summary>
        public IList Data
        {
            get { return mData; }
            set
            {
                mData = value;
                if (mSelectedItemPosition > value.Count - 1 || CurrentItemPosition > value.Count - 1)
                {
                    mSelectedItemPosition = CurrentItemPosition = value.Count - 1;
                }
                else
                {
                    mSelectedItemPosition = CurrentItemPosition;
                }
            }
        }

        public int SelectedItemPosition
        {
            get { return mSelectedItemPosition; }
            set { mSelectedItemPosition = CurrentItemPosition = Math.Max(0, Math.Min(value, mData.Count - 1)); }
        }

        /// <summary>The item the wheel stands on (after the user scrolled it).</summary>
        public int CurrentItemPosition { get; private set; }

        /// <summary>The user scrolls the wheel to an item.</summary>
        internal void ScrollTo(int position)
        {
            CurrentItemPosition = Math.Max(0, Math.Min(position, mData.Count - 1));
        }

        internal override void DescribeState(StringBuilder sb)
        {
            base.DescribeState(sb);
            if (CurrentItemPosition >= 0 && CurrentItemPosition < mData.Count)
            {
                sb.Append(" item=\"").Append(mData[CurrentItemPosition]).Append('"');
            }
        }
    }
}
