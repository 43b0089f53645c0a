/*
 * Bundles the numeric timing parameters of an ECU session into one mutable value type. Each
 * constructor fills its own subset of fields and sets the rest to 0 or false. Neither constructor
 * ever sets p2Min, so it is 0 after either one.
 */
namespace CaldaRel
{
    /// <summary>
    /// A ATP instance for ECU communication
    /// </summary>
    public struct ATP
    {
        /// <summary>
        /// Uses the w-group, p3Max, p4 and byTimer fields and sets tester and fcTime to 0.
        /// </summary>
        public ATP(ushort w1, ushort w2, ushort w3, ushort w4Max, ushort w4Min, ushort p2Max, ushort p3Max, ushort p3Min, byte p4, bool byTimer, ushort timeOut) : this()
        {
            this.w1 = w1;
            this.w2 = w2;
            this.w3 = w3;
            this.w4Max = w4Max;
            this.w4Min = w4Min;
            this.p2Max = p2Max;
            this.p2Min = 0;
            this.p3Max = p3Max;
            this.p3Min = p3Min;
            this.p4 = p4;
            this.byTimer = byTimer;
            this.timeOut = timeOut;
            this.tester = 0;
            this.fcTime = 0;
        }

        /// <summary>
        /// Takes only p2Max, p3Min, timeOut, tester and fcTime; every w field, p3Max and p4 become
        /// 0 and byTimer becomes false.
        /// </summary>
        public ATP(ushort p2Max, ushort p3Min, ushort timeOut, ushort tester, ushort fcTime) : this()
        {
            this.w1 = 0;
            this.w2 = 0;
            this.w3 = 0;
            this.w4Max = 0;
            this.w4Min = 0;
            this.p2Max = p2Max;
            this.p2Min = 0;
            this.p3Max = 0;
            this.p3Min = p3Min;
            this.p4 = 0;
            this.byTimer = false;
            this.timeOut = timeOut;
            this.tester = tester;
            this.fcTime = fcTime;
        }

        public ushort w1;
        public ushort w2;
        public ushort w3;
        public ushort w4Max;
        public ushort w4Min;
        public ushort p2Max;
        public ushort p2Min;
        public ushort p3Max;
        public ushort p3Min;
        public ushort timeOut;
        public ushort tester;
        public ushort fcTime;
        public byte p4;

        public bool byTimer;
    }
}
