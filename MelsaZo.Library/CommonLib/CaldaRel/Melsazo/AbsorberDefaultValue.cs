/*
 * Supplies the absorber's default values and allowed ranges for every combination of mode
 * (Comfortable, Normal, Sport), wheel (front, rear) and side (extend, compress). That makes twelve
 * defaults and twelve ranges. Each value lives in a protected field with an initializer and is
 * exposed through a get-only property, so callers can only read it while a subclass can replace
 * it. Dispose clears the range references but leaves the integer defaults untouched.
 */
using System;

namespace CommonLib.CaldaRel.Melsazo
{
    /// <summary>
    /// 減震器一些不同需求的速度數值
    /// </summary>
    public class AbsorberDefaultValue : IDisposable
    {
        /// <summary>
        /// 舒適模式下的前輪拉側速度
        /// </summary>
        public int ComfortableFrontExtendDefaultValue { get { return this.mComfortableFrontExtendDefaultValue; } }

        /// <summary>
        /// 舒適模式下的前輪壓側速度
        /// </summary>
        public int ComfortableFrontCompressDefaultValue { get { return this.mComfortableFrontCompressDefaultValue; } }

        /// <summary>
        /// 舒適模式下的後輪拉側速度
        /// </summary>
        public int ComfortableRearExtendDefaultValue { get { return this.mComfortableRearExtendDefaultValue; } }

        /// <summary>
        /// 舒適模式下的後輪壓側速度
        /// </summary>
        public int ComfortableRearCompressDefaultValue { get { return this.mComfortableRearCompressDefaultValue; } }

        /// <summary>
        /// 普通模式下的前輪拉側速度
        /// </summary>
        public int NormalFrontExtendDefaultValue { get { return this.mNormalFrontExtendDefaultValue; } }

        /// <summary>
        /// 普通模式下的前輪壓側速度
        /// </summary>
        public int NormalFrontCompressDefaultValue { get { return this.mNormalFrontCompressDefaultValue; } }

        /// <summary>
        /// 普通模式下的後輪拉側速度
        /// </summary>
        public int NormalRearExtendDefaultValue { get { return this.mNormalRearExtendDefaultValue; } }

        /// <summary>
        /// 普通模式下的後輪壓側速度
        /// </summary>
        public int NormalRearCompressDefaultValue { get { return this.mNormalRearCompressDefaultValue; } }

        /// <summary>
        /// 運動模式下的前輪拉側速度
        /// </summary>
        public int SportFrontExtendDefaultValue { get { return this.mSportFrontExtendDefaultValue; } }

        /// <summary>
        /// 運動模式下的前輪壓側速度
        /// </summary>
        public int SportFrontCompressDefaultValue { get { return this.mSportFrontCompressDefaultValue; } }

        /// <summary>
        /// 運動模式下的後輪拉側速度
        /// </summary>
        public int SportRearExtendDefaultValue { get { return this.mSportRearExtendDefaultValue; } }

        /// <summary>
        /// 運動模式下的後輪壓側速度
        /// </summary>
        public int SportRearCompressDefaultValue { get { return this.mSportRearCompressDefaultValue; } }

        /// <summary>
        /// 舒適模式下的前輪拉側的數值範圍
        /// </summary>
        public AbsorberRange ComfortableFrontExtendRangeValue { get { return this.mComfortableFrontExtendRangeValue; } }

        /// <summary>
        /// 舒適模式下的前輪壓側的數值範圍
        /// </summary>
        public AbsorberRange ComfortableFrontCompressRangeValue { get { return this.mComfortableFrontCompressRangeValue; } }

        /// <summary>
        /// 舒適模式下的後輪拉側的數值範圍
        /// </summary>
        public AbsorberRange ComfortableRearExtendRangeValue { get { return this.mComfortableRearExtendRangeValue; } }

        /// <summary>
        /// 舒適模式下的後輪壓側的數值範圍
        /// </summary>
        public AbsorberRange ComfortableRearCompressRangeValue { get { return this.mComfortableRearCompressRangeValue; } }

        /// <summary>
        /// 普通模式下的前輪拉側的數值範圍
        /// </summary>
        public AbsorberRange NormalFrontExtendRangeValue { get { return this.mNormalFrontExtendRangeValue; } }

        /// <summary>
        /// 普通模式下的前輪壓側的數值範圍
        /// </summary>
        public AbsorberRange NormalFrontCompressRangeValue { get { return this.mNormalFrontCompressRangeValue; } }

        /// <summary>
        /// 普通模式下的後輪拉側的數值範圍
        /// </summary>
        public AbsorberRange NormalRearExtendRangeValue { get { return this.mNormalRearExtendRangeValue; } }

        /// <summary>
        /// 普通模式下的後輪壓側的數值範圍
        /// </summary>
        public AbsorberRange NormalRearCompressRangeValue { get { return this.mNormalRearCompressRangeValue; } }

        /// <summary>
        /// 運動模式下的前輪拉側的數值範圍
        /// </summary>
        public AbsorberRange SportFrontExtendRangeValue { get { return this.mSportFrontExtendRangeValue; } }

        /// <summary>
        /// 運動模式下的前輪壓側的數值範圍
        /// </summary>
        public AbsorberRange SportFrontCompressRangeValue { get { return this.mSportFrontCompressRangeValue; } }

        /// <summary>
        /// 運動模式下的後輪拉側的數值範圍
        /// </summary>
        public AbsorberRange SportRearExtendRangeValue { get { return this.mSportRearExtendRangeValue; } }

        /// <summary>
        /// 運動模式下的後輪壓側的數值範圍
        /// </summary>
        public AbsorberRange SportRearCompressRangeValue { get { return this.mSportRearCompressRangeValue; } }

        /// <summary>
        /// Initializers run before any constructor body, so a subclass can overwrite these in its
        /// constructor. For example, setting mSportRearExtendDefaultValue = 70 there makes
        /// SportRearExtendDefaultValue return 70.
        /// </summary>
        protected int mComfortableFrontExtendDefaultValue = 50;
        protected int mComfortableFrontCompressDefaultValue = 15;
        protected int mComfortableRearExtendDefaultValue = 5;
        /// <summary>
        /// This field has no initializer, so it stays at int's default of 0 unless a subclass
        /// assigns it.
        /// </summary>
        protected int mComfortableRearCompressDefaultValue;
        /// <summary>
        /// Normal and Comfortable share the front values 50 and 15. They differ only at the rear,
        /// where Normal uses 65 and 40 and Comfortable uses 5 and 0.
        /// </summary>
        protected int mNormalFrontExtendDefaultValue = 50;
        protected int mNormalFrontCompressDefaultValue = 15;
        protected int mNormalRearExtendDefaultValue = 65;
        protected int mNormalRearCompressDefaultValue = 40;
        /// <summary>
        /// For every wheel and side, the Sport defaults are higher than the matching Comfortable
        /// and Normal defaults.
        /// </summary>
        protected int mSportFrontExtendDefaultValue = 85;
        protected int mSportFrontCompressDefaultValue = 80;
        protected int mSportRearExtendDefaultValue = 85;
        protected int mSportRearCompressDefaultValue = 80;

        /// <summary>
        /// Each range is built as AbsorberRange(Min, Max), so here Min is 60 and Max is 95. All
        /// four ranges of a mode share the same bounds: every Normal range is 20 to 80 and every
        /// Sport range is 0 to 30.
        /// </summary>
        protected AbsorberRange mComfortableFrontExtendRangeValue = new AbsorberRange(60, 95);
        protected AbsorberRange mComfortableFrontCompressRangeValue = new AbsorberRange(60, 95);
        protected AbsorberRange mComfortableRearExtendRangeValue = new AbsorberRange(60, 95);
        protected AbsorberRange mComfortableRearCompressRangeValue = new AbsorberRange(60, 95);
        protected AbsorberRange mNormalFrontExtendRangeValue = new AbsorberRange(20, 80);
        protected AbsorberRange mNormalFrontCompressRangeValue = new AbsorberRange(20, 80);
        protected AbsorberRange mNormalRearExtendRangeValue = new AbsorberRange(20, 80);
        protected AbsorberRange mNormalRearCompressRangeValue = new AbsorberRange(20, 80);
        /// <summary>
        /// Each range field gets its own instance, so a subclass replacing one range leaves the
        /// other ranges of the same mode as they are.
        /// </summary>
        protected AbsorberRange mSportFrontExtendRangeValue = new AbsorberRange(0, 30);
        protected AbsorberRange mSportFrontCompressRangeValue = new AbsorberRange(0, 30);
        protected AbsorberRange mSportRearExtendRangeValue = new AbsorberRange(0, 30);
        protected AbsorberRange mSportRearCompressRangeValue = new AbsorberRange(0, 30);

        /// <summary>
        /// After Dispose every RangeValue property returns null, so callers must not read ranges
        /// from a disposed instance. The twelve integer defaults keep their values. A second call
        /// only assigns null again.
        /// </summary>
        public void Dispose()
        {
            this.mComfortableFrontExtendRangeValue = null;
            this.mComfortableFrontCompressRangeValue = null;
            this.mComfortableRearExtendRangeValue = null;
            this.mComfortableRearCompressRangeValue = null;
            this.mNormalFrontExtendRangeValue = null;
            this.mNormalFrontCompressRangeValue = null;
            this.mNormalRearExtendRangeValue = null;
            this.mNormalRearCompressRangeValue = null;
            this.mSportFrontExtendRangeValue = null;
            this.mSportFrontCompressRangeValue = null;
            this.mSportRearExtendRangeValue = null;
            this.mSportRearCompressRangeValue = null;
        }
    }
}
