/*
 * Receives Android messages and picks an action from each message's What code, matched against the
 * IcmMessage numbers. Only the home and log codes do anything: each shows a short toast through
 * the context given at construction, while every other code, listed or not, is dropped.
 */
using Android.Content;
using Android.OS;
using Android.Widget;
using IcmMsg = MonoAndroid_MelsaZo.IcmHandler.IcmMessage;

namespace MonoAndroid_MelsaZo
{
    public class IcmHandler : Handler
    {
        #region IcmMessage

        /// <summary>
        /// Senders must set Message.What to these numbers, since the cases cast them to int; for
        /// example, 101 selects the home toast.
        /// </summary>
        public enum IcmMessage
        {
            MSG1 = 2,
            MSG2 = 3,
            MSG3 = 4,

            MSG_CHANGE_FRAGMENT_HOME = 101,
            MSG_CHANGE_FRAGMENT_LOG = 102,

            MSG_CREATE_UI_THREAD = 201,
            MSG_CREATE_COMM_THREAD = 202,

            MSG_BLE_INIT = 301,
        };

        #endregion
        /// <summary>
        /// Set once in the constructor and used only to show toasts.
        /// </summary>
        private Context mContext;

        public IcmHandler(Context context)
        {
            mContext = context;
        }

        public override void HandleMessage(Message message)
        {
            switch (message.What)
            {
                case (int)IcmMsg.MSG1:
                    {
                        break;
                    }
                // MSG1, MSG2 and MSG3 are matched but take no action.
                case (int)IcmMsg.MSG2:
                case (int)IcmMsg.MSG3:
                    {
                        break;
                    }
                case (int)IcmMsg.MSG_CHANGE_FRAGMENT_HOME:
                    {
                        Toast.MakeText(mContext, "HOME Pressed.", ToastLength.Short).Show();
                        break;
                    }
                case (int)IcmMsg.MSG_CHANGE_FRAGMENT_LOG:
                    {
                        Toast.MakeText(mContext, "LOG Pressed.", ToastLength.Short).Show();
                        break;
                    }
                // Thread-creation codes and unknown codes share the default path and do nothing.
                case (int)IcmMsg.MSG_CREATE_UI_THREAD:
                case (int)IcmMsg.MSG_CREATE_COMM_THREAD:
                default:
                    break;
            }

        }
    }
}
