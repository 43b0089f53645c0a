/*
 * Draws an RPM gauge on top of RPMGaugeView, adding two white slanted text paints and a bitmap
 * taken from a drawable resource. Each constructor builds the paints. OnDraw sizes the paints from
 * the view's smaller side, then draws the background and the bitmap in pixel coordinates. It then
 * scales the canvas to a unit square before drawing the needle and calling ComputeCurrentValue.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Util;

namespace MonoAndroid_MelsaZo
{
    public class LiveDataRPMGaugeView : RPMGaugeView
    {
        public LiveDataRPMGaugeView(Context context) : base(context)
        {
            DisplayMetrics dm = new DisplayMetrics();
            int nWidth = dm.WidthPixels;
            int nHeight = dm.HeightPixels;
            Log.Debug(TAG, nWidth + "," + nHeight);
            mMutilply1000 = GetText1000Paint(25);
            mTextRPM = GetTextRPMPaint(15);
        }

        public LiveDataRPMGaugeView(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs)
        {
            mMutilply1000 = GetText1000Paint(25);
            mTextRPM = GetTextRPMPaint(15);
        }

        public LiveDataRPMGaugeView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            mMutilply1000 = GetText1000Paint(25);
            mTextRPM = GetTextRPMPaint(15);
        }

        /// <summary>
        /// Each constructor sets both paints, but OnDraw overwrites their TextSize on every frame,
        /// so the constructor sizes only last until the first draw.
        /// </summary>
        protected Paint mMutilply1000 = null;
        protected Paint mTextRPM = null;

        /// <summary>
        /// Builds an anti-aliased, filled-and-stroked sans-serif paint with a -0.25 skew, which
        /// slants the text; GetTextRPMPaint builds the same paint with a smaller default size.
        /// </summary>
        private Paint GetText1000Paint(int fontSize = 25)
        {
            Paint paint = new Paint(PaintFlags.AntiAlias);
            paint.TextSize = fontSize;
            paint.Color = Color.White;
            paint.SetTypeface(Typeface.SansSerif);
            paint.TextSkewX = -0.25f;
            paint.SetStyle(Paint.Style.FillAndStroke);
            paint.StrokeWidth = 2.5f;
            return paint;
        }

        private Paint GetTextRPMPaint(int fontSize = 15)
        {
            Paint paint = new Paint(PaintFlags.AntiAlias);
            paint.TextSize = fontSize;
            paint.Color = Color.White;
            paint.SetTypeface(Typeface.SansSerif);
            paint.TextSkewX = -0.25f;
            paint.SetStyle(Paint.Style.FillAndStroke);
            paint.StrokeWidth = 2.5f;
            return paint;
        }

        /// <summary>
        /// Decoded and scaled on the first draw only, so its size follows the view's smaller side
        /// at that moment and later resizes keep it.
        /// </summary>
        Android.Graphics.Bitmap bitmap_rpm0x1000 = null;
        protected override void OnDraw(Canvas canvas)
        {
            DrawBackground(canvas);
            float nSizeMin = Math.Min(Width, Height);
            // Views whose smaller side is over 400 px get sizes 25 and 15; smaller views get 13
            // and 8.
            if (nSizeMin > 400)
            {
                mMutilply1000.TextSize = 25;
                mTextRPM.TextSize = 15;
            }
            else
            {
                mMutilply1000.TextSize = 13;
                mTextRPM.TextSize = 8;
            }
            float nCenterX = Width / 2;
            float nCenterY = Height / 2;
            if (bitmap_rpm0x1000 == null)
            {
                bitmap_rpm0x1000 = Android.Graphics.BitmapFactory.DecodeResource(this.Resources, Resource.Drawable.RPM0x1000);
                // With nSizeMin 480 the bitmap becomes 90 by 80 px.
                bitmap_rpm0x1000 = Android.Graphics.Bitmap.CreateScaledBitmap(bitmap_rpm0x1000, (int)(nSizeMin * 3 / 16), (int)(nSizeMin / 6), false);
            }
            // Drawn before scaling, so the offsets are pixels: right of and below the center by
            // 1/12 and 1/16 of the smaller side.
            canvas.DrawBitmap(bitmap_rpm0x1000, nCenterX + nSizeMin / 12, nCenterY + nSizeMin / 16, null);
            canvas.Scale(nSizeMin, nSizeMin);
            // After scaling, one unit equals the smaller side, so this shift centers the square;
            // for 800 by 400 the x shift is 0.5 units, which is 200 px.
            canvas.Translate((nSizeMin == Height) ? ((Width - nSizeMin) / 2) / nSizeMin : 0, (nSizeMin == Width) ? ((Height - nSizeMin) / 2) / nSizeMin : 0);
            if (mShowNeedle)
            {
                DrawNeedle(canvas);
            }
            ComputeCurrentValue();
        }
    }
}
