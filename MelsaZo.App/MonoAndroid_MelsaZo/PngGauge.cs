/*
 * Draws a gauge view whose fill color shifts with a progress value. Initialize reads limits,
 * colors and ring settings from layout attributes. OnMeasure and OnSizeChanged pass the view size
 * to UpdateDimensions, which caches the center, ring radius and drawing rectangle that OnDraw
 * uses. The setters clamp their input, route progress through UpdateProgress and invalidate, so
 * OnDraw repaints with a sweep gradient built from the current progress. UseBackground switches
 * OnDraw between a filled rectangle and a full circular sector.
 */
using System;
using Android.Animation;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Content.Res;
using Android.Graphics.Drawables;

namespace MonoAndroid_MelsaZo
{
    public class PngGauge : Android.Views.View
    {
        public PngGauge(Android.Content.Context context, Android.Util.IAttributeSet attrs) :
            base(context, attrs)
        {
            Initialize(context, attrs);
        }

        public PngGauge(Android.Content.Context context, Android.Util.IAttributeSet attrs, int defStyle) :
            base(context, attrs, defStyle)
        {
            Initialize(context, attrs);
        }

        /// <summary>
        /// Initialize is not called here, so no layout attributes are read and the field
        /// initializer values stay in effect.
        /// </summary>
        public PngGauge(Android.Content.Context context) : 
            base(context)
        {

        }

        protected float mSectionHeight, mRadius;
        /// <summary>
        /// mMaxProgress starts at 100, so an instance built without attributes still has a nonzero
        /// range.
        /// </summary>
        protected int mMinProgress, mProgress, mMaxProgress = 100;
        RectF mSectionRect = new RectF();
        Paint mPaint = new Paint();

        protected float mCenterX, mCenterY;
        Color mColor1 = Color.ParseColor("#ff33b5e5");
        Color mColor2 = Color.ParseColor("#ffff5900");
        Color mInactiveColor = Color.ParseColor("#ff404040");
        private Color mBackgroundColor;
        private float mRingBias = .15f;
        private float mSectionRatio = 5;
        private bool mUseBackGround;

        private void Initialize(Context context, Android.Util.IAttributeSet attrs)
        {
            mPaint.AntiAlias = true;
            mPaint.SetStyle(Paint.Style.Fill);

            // The TypedArray is recycled in the finally block, so it is released even if one of
            // the reads throws.
            TypedArray a = context.Theme.ObtainStyledAttributes(attrs, Resource.Styleable.PngGauge, 0, 0);

            try
            {
                var min = a.GetInteger(Resource.Styleable.PngGauge_gauge_minValue, 0);
                mMinProgress = Math.Max(min, 0);

                var max = a.GetInteger(Resource.Styleable.PngGauge_gauge_maxValue, 100);
                mMaxProgress = Math.Max(max, 1);

                var pos = a.GetInteger(Resource.Styleable.PngGauge_gauge_currentValue, 0);
                // Progress is clamped to [0, max] here, not to the minimum read above. With min 10
                // and a current value of 5, it stays 5 until the next UpdateProgress.
                mProgress = Math.Max(Math.Min(pos, mMaxProgress), 0);

                mColor1 = a.GetColor(Resource.Styleable.PngGauge_gauge_basicColor, (int)(Color.ParseColor("#ff33b5e5")));
                mColor2 = a.GetColor(Resource.Styleable.PngGauge_gauge_lowerBound_color, 
                                           (int)(Color.ParseColor("#ffff5900")));

                mInactiveColor = a.GetColor(Resource.Styleable.PngGauge_gauge_inActiveColor, 
                                                  (int)(Color.ParseColor("#ff404040")));
                mRingBias = a.GetFloat(Resource.Styleable.PngGauge_gauge_ringBias, .15f);

                mSectionRatio = a.GetFloat(Resource.Styleable.PngGauge_gauge_sectionRatio, 5);
            }
            finally
            {
                a.Recycle();
            }

            // The background color is captured so that UseBackground(false) can restore it. Only a
            // solid ColorDrawable supplies one.
            var background = this.Background;
            if (background is ColorDrawable)
                mBackgroundColor = ((ColorDrawable) background).Color;
        }

        private void UpdateDimensions(int width, int height)
        {
            mCenterX = width / 2f;
            mCenterY = height / 2f;

            // Example: 300x201 gives d = 201. The integer division gives r = 100, so with bias .15
            // the ring width is 15 and mRadius is 92.5.
            int d = Math.Min(width, height);
            float r = d / 2;
            float ringWidth = r * mRingBias;

            mRadius = r - ringWidth / 2f;
            mSectionHeight = ringWidth;

            mSectionRect.Set(mCenterX - d, mCenterY - d, mCenterX, mCenterY);
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            int measuredWidth = MeasureSpec.GetSize(widthMeasureSpec);
            int measuredHeight = MeasureSpec.GetSize(heightMeasureSpec);

            // When the view is wider than it is tall, the two specs are swapped. Otherwise the
            // width spec is used for both, which requests a square.
            if (measuredWidth > measuredHeight)
            {
                base.OnMeasure(heightMeasureSpec, widthMeasureSpec);
            }
            else
            {
                base.OnMeasure(widthMeasureSpec, widthMeasureSpec);
            }

            // Width and Height are the last laid-out size and can be zero before the first layout.
            // OnSizeChanged recomputes the dimensions once the real size is known.
            UpdateDimensions(Width, Height);
        }

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            base.OnSizeChanged(w, h, oldw, oldh);
            UpdateDimensions(w, h);
        }

        protected override void OnDraw(Canvas canvas)
        {
            canvas.Translate(mCenterX, mCenterY); // set 0,0 to centerx, centery

            int c1 = (int)Color.ParseColor("#ffff00ff");
            int c2 = (int)Color.ParseColor("#ff00ffff");

            int c3 = 0, c4 = 0;
            // Colors blend from c2 to c1 over two fixed halves of 0–100, ignoring min and max. At
            // progress 25, c3 is halfway between c2 and c1 and c4 is c2. At 75, c3 is c1 and c4 is
            // halfway between them.
            if (mProgress <= 50)
            {
                c3 = (int)(new ArgbEvaluator().Evaluate((float)mProgress / 50.0f, c2, c1));
                c4 = c2;
            }
            else
            {
                c3 = c1;
                c4 = (int)(new ArgbEvaluator().Evaluate((float)(mProgress - 50) / 50.0f, c2, c1));
            }

            // c3 sits at both ends of the sweep, so the colors meet without a seam at 0/360
            // degrees, with c4 opposite at 180.
            int[] colors = new int[3] { c3, c4, c3 };
            float[] offsets = new float[3] { 0, 0.5f, 1 };

            Android.Graphics.Shader shader = new SweepGradient(0, 0, colors, offsets);
            mPaint.SetShader(shader);

            if (mUseBackGround)
            {
                canvas.DrawRect(mSectionRect, mPaint);
            }
            else
            {
                // With useCenter true, a 360-degree sweep fills the whole oval inscribed in
                // mSectionRect.
                canvas.DrawArc(mSectionRect, 0, 360, true, mPaint);
            }
        }

        float interpolate(float a, float b, float bias)
        {
            return a + (b - a) * bias;
        }

        Color InterpolateColor(Color colorA, Color colorB, float bias)
        {
            float[] hsvA = new float[3];
            Color.ColorToHSV(colorA, hsvA);

            float[] hsvB = new float[3];
            Color.ColorToHSV(colorB, hsvB);

            // Each HSV component is interpolated linearly. Hue does not wrap, so hues 0 and 240 at
            // bias 0.5 give 120, not 300.
            hsvB[0] = interpolate(hsvA[0], hsvB[0], bias);
            hsvB[1] = interpolate(hsvA[1], hsvB[1], bias);
            hsvB[2] = interpolate(hsvA[2], hsvB[2], bias);

            // In the layout designer, colorA is returned unchanged.
            if (IsInEditMode)
                return colorA;

            return Color.HSVToColor(hsvB);
        }

        public float GetMin()
        {
            return mMinProgress;
        }

        public void SetMin(int min)
        {
            var m = Math.Max(0, min);
            if (m != mMinProgress)
            {
                mMinProgress = m;
            }

            // Progress is re-clamped after each change. If min exceeds max, UpdateProgress returns
            // min, because the outer Math.Max wins.
            UpdateProgress(mProgress);
            Invalidate();
        }

        public float GetMax()
        {
            return mMaxProgress;
        }

        public void SetMax(int max)
        {
            var m = Math.Max(max, 1);
            if (m != mMaxProgress)
            {
                mMaxProgress = m;
            }

            UpdateProgress(mProgress);
            Invalidate();
        }

        public int GetProgress()
        {
            return mProgress;
        }

        public void SetProgress(int progress)
        {
            UpdateProgress(progress);
        }

        public float GetRatio()
        {
            int range = mMaxProgress - mMinProgress;
            float r = mProgress - mMinProgress;
            // Example: min 20, max 120 and progress 70 give 50/100 = 0.5. When min equals max,
            // this is a float division by zero and gives NaN.
            return r / range;
        }

        protected bool UpdateProgress(int progress)
        {
            // The result is clamped to [min, max] and only a real change triggers a redraw. The
            // return value reports whether progress changed.
            progress = Math.Max(mMinProgress, Math.Min(mMaxProgress, progress));

            if (progress != mProgress)
            {
                mProgress = progress;
                Invalidate();
                return true;
            }

            return false;
        }

        public void UseBackground(bool sw)
        {
            if (mUseBackGround != sw)
            {
                // Turning the background off restores the color captured in Initialize before the
                // next draw.
                if (!sw)
                    SetBackgroundColor(mBackgroundColor);
                mUseBackGround = sw;
                Invalidate();
            }
        }
    }
}
