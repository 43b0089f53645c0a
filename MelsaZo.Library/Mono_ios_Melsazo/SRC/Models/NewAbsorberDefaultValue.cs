/*
 * Fills the twelve defaults and twelve ranges kept by AbsorberDefaultValue, one for each mode
 * (comfortable, normal, sport), each end (front, rear) and each side (extend, compress). Within a
 * mode every end and side gets the same default: 30 for comfortable, 55 for normal and 95 for
 * sport. Every range is 0 to 95, so each default lies inside its range.
 */
using CommonLib.CaldaRel.Melsazo;

namespace Mono_ios_Melsazo.SRC.Models
{
    /// <summary>
    /// 新車款 (HyundaiKona, KiaNiro, ... and vehicle types 160-168) 減震器的預設值: the demo presets
    /// 30 / 55 / 95 as defaults, the whole wheel 0-95 as range
    /// </summary>
    public class NewAbsorberDefaultValue : AbsorberDefaultValue
    {
        /// <summary>
        /// Only this constructor sets values, and it assigns every field of the twelve defaults and
        /// twelve ranges.
        /// </summary>
        public NewAbsorberDefaultValue()
        {
            mComfortableFrontExtendDefaultValue = 30;
            mComfortableFrontCompressDefaultValue = 30;
            mComfortableRearExtendDefaultValue = 30;
            mComfortableRearCompressDefaultValue = 30;
            mNormalFrontExtendDefaultValue = 55;
            mNormalFrontCompressDefaultValue = 55;
            mNormalRearExtendDefaultValue = 55;
            mNormalRearCompressDefaultValue = 55;
            // Sport's 95 equals the upper bound of every range.
            mSportFrontExtendDefaultValue = 95;
            mSportFrontCompressDefaultValue = 95;
            mSportRearExtendDefaultValue = 95;
            mSportRearCompressDefaultValue = 95;

            // All twelve ranges are equal, so a value that is valid for one mode, end and side is
            // valid for all of them.
            mComfortableFrontExtendRangeValue = new AbsorberRange(0, 95);
            mComfortableFrontCompressRangeValue = new AbsorberRange(0, 95);
            mComfortableRearExtendRangeValue = new AbsorberRange(0, 95);
            mComfortableRearCompressRangeValue = new AbsorberRange(0, 95);
            mNormalFrontExtendRangeValue = new AbsorberRange(0, 95);
            mNormalFrontCompressRangeValue = new AbsorberRange(0, 95);
            mNormalRearExtendRangeValue = new AbsorberRange(0, 95);
            mNormalRearCompressRangeValue = new AbsorberRange(0, 95);
            mSportFrontExtendRangeValue = new AbsorberRange(0, 95);
            mSportFrontCompressRangeValue = new AbsorberRange(0, 95);
            mSportRearExtendRangeValue = new AbsorberRange(0, 95);
            mSportRearCompressRangeValue = new AbsorberRange(0, 95);
        }
    }
}
