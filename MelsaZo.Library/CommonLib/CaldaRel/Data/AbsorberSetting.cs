/*
 * Holds an extend value, a compress value and a fixed mode for an absorber, and every accessor is
 * marked Synchronized. On instance members that attribute locks the whole object, so concurrent
 * reads and writes of one property never interleave.
 */
using System.Runtime.CompilerServices;

namespace CommonLib.CaldaRel.Data
{
    /// <summary>
    /// 用於傳遞給與工具型減振器溝通的 class，記錄拉側與壓側的要控制的數值
    /// </summary>
    public class AbsorberSetting
    {
        /// <summary>
        /// 拉側數值
        /// </summary>
        public int ExtendValue
        {
            // The lock covers one accessor call at a time, so reading ExtendValue and then
            // CompressValue is not atomic as a pair; a writer can run between the two calls.
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                return this.mExtendValue;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                this.mExtendValue = value;
            }
        }

        /// <summary>
        /// 壓側數值
        /// </summary>
        public int CompressValue
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                return this.mCompressValue;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                this.mCompressValue = value;
            }
        }

        /// <summary>
        /// 模式
        /// </summary>
        public AbsorberMode Mode
        {
            // Mode has no setter, so only the constructor decides it. With the parameterless
            // constructor it keeps the enum's default value of zero.
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                return this.mMode;
            }
        }

        private int mExtendValue;
        private int mCompressValue;
        private AbsorberMode mMode;
        private AbsorberPosition mPos;

        public AbsorberSetting()
        {
        }

        public AbsorberSetting(AbsorberMode mode)
        {
            this.mMode = mode;
        }
    }
}
