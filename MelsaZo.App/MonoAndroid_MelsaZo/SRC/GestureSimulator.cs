/*
 * Runs on MonitorModel's background thread. Each loop sleeps the given interval, then flips the
 * gesture position between its two values on the current unpacker, so the position alternates
 * without a sensor.
 */
using System.Threading;

using Android.App;

using CaldaRel;
using CaldaRel.Data.Unpacker;

namespace MonoAndroid_MelsaZo.SRC
{
    /// <summary>
    /// Simulates the hand gesture without the sensor: every interval the gesture position flips.
    /// </summary>
    public class GestureSimulator : MonitorModel
    {
        private readonly long mChangePageTimeInMillisecs;

        public GestureSimulator(Activity activity, long changePageTimeInMillisecs) : base(activity)
        {
            mChangePageTimeInMillisecs = changePageTimeInMillisecs;
        }

        public override void DoSomething()
        {
            Thread.Sleep((int)mChangePageTimeInMillisecs);

            BleVdiDataUnpacker unpacker = StateMachine.DataModel?.VdiUnpacker;
            // With no data model or unpacker yet, this round does nothing, and the loop tries
            // again.
            if (unpacker == null)
            {
                return;
            }

            unpacker.GesturePosValue = (unpacker.GesturePosValue == GesturePos.浪教) ? GesturePos.疏淡 : GesturePos.浪教;
        }
    }
}
