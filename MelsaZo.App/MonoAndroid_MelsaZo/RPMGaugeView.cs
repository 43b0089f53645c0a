using System;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace MonoAndroid_MelsaZo
{
    /// <summary>
    /// Round RPM gauge: a dial drawn in view pixels, and a needle drawn in the unit square
    /// (after the subclass scales the canvas to the gauge size) at the value set.
    /// The scale runs clockwise from 135 degrees (down left, 0) over the top to 45 degrees (down right, the maximum).
    /// </summary>
    public class RPMGaugeView : View
    {
        protected const string TAG = "RPMGaugeView";

        private const float START_ANGLE = 135f;
        private const float SWEEP_ANGLE = 270f;

        protected bool mShowNeedle = true;
        protected float mCurrentValue;
        protected float mMaxValue = 8000f;

        private Paint mDialPaint;
        private Paint mNeedlePaint;
        private RectF mDialRect = new RectF();
        private RectF mNeedleRect = new RectF();

        public RPMGaugeView(Context context) : base(context)
        {
            Init();
        }

        public RPMGaugeView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init();
        }

        public RPMGaugeView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Init();
        }

        private void Init()
        {
            mDialPaint = new Paint(PaintFlags.AntiAlias);
            mDialPaint.Color = Color.ParseColor("#ff404040");
            mDialPaint.SetStyle(Paint.Style.Fill);

            mNeedlePaint = new Paint(PaintFlags.AntiAlias);
            mNeedlePaint.Color = Color.White;
            mNeedlePaint.SetStyle(Paint.Style.Fill);

            mNeedleRect.Set(0.1f, 0.1f, 0.9f, 0.9f);
        }

        protected void DrawBackground(Canvas canvas)
        {
            float radius = Math.Min(Width, Height) / 2f;
            mDialRect.Set(Width / 2f - radius, Height / 2f - radius, Width / 2f + radius, Height / 2f + radius);
            canvas.DrawArc(mDialRect, START_ANGLE, SWEEP_ANGLE, true, mDialPaint);
        }

        /// <summary>
        /// The needle: a thin slice of the unit circle at the current value.
        /// </summary>
        protected void DrawNeedle(Canvas canvas)
        {
            float angle = START_ANGLE + SWEEP_ANGLE * Math.Min(mCurrentValue, mMaxValue) / mMaxValue;
            canvas.DrawArc(mNeedleRect, angle - 1f, 2f, true, mNeedlePaint);
        }

        /// <summary>
        /// The value the needle shows.
        /// </summary>
        public void SetValue(float value)
        {
            mCurrentValue = value;
            Invalidate();
        }

        /// <summary>
        /// The needle shows the value as it is set: there is nothing to move between frames.
        /// </summary>
        protected void ComputeCurrentValue()
        {
        }
    }
}
