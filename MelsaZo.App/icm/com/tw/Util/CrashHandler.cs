/*
 * Writes every exception that reaches the AppDomain's unhandled-exception event to the Android log
 * under the tag "CrashHandler". A single instance is created on first use, and its Init attaches
 * the handler.
 */
using System;

using Android.Content;
using Android.Util;

namespace icm.com.tw.Util
{
    /// <summary>
    /// Catches the exceptions nothing else caught and logs them before the app ends.
    /// </summary>
    public class CrashHandler
    {
        private const string TAG = "CrashHandler";

        private static CrashHandler mInstance;

        public static CrashHandler Instance
        {
            get
            {
                // The instance is created lazily on the first read of Instance.
                if (mInstance == null)
                {
                    mInstance = new CrashHandler();
                }
                return mInstance;
            }
        }

        public void Init(Context context)
        {
            // The handler only logs; it cannot keep the process from ending after an unhandled
            // exception.
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
        }

        private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // For an Exception, ToString gives the type, the message and the stack trace.
            Log.Error(TAG, e.ExceptionObject.ToString());
        }
    }
}
