/*
 * Lists scanned BLE devices in an AlertDialog and hands a tapped one to StateMachine. Two parallel
 * lists, names and MAC addresses, share one index and are guarded by mLocker, so Add and Clear can
 * be called from any thread. Each change is then copied into the adapter on the UI thread. The
 * adapter mirrors only the names, while a click reads both lists at the tapped position.
 */
using System.Collections.Generic;

using Android.App;
using Android.Widget;

namespace MonoAndroid_MelsaZo.SRC
{
    /// <summary>
    /// Dialog listing the BLE devices found while scanning; tapping one hands it to StateMachine.
    /// </summary>
    public class BleDeviceListDialog
    {
        private readonly Activity mActivity;
        private readonly AlertDialog mDialog;
        private readonly ArrayAdapter<string> mAdapter;
        private readonly List<string> mDeviceNames = new List<string>();
        private readonly List<string> mMacAddresses = new List<string>();
        private readonly object mLocker = new object();
        /// <summary>
        /// Kept apart from the dialog so GetCurrentTitle can answer without the UI thread; SetTitle
        /// updates it at once, while the dialog follows later.
        /// </summary>
        private string mTitle;

        public BleDeviceListDialog(Activity activity)
        {
            mActivity = activity;
            mTitle = activity.Resources.GetString(Resource.String.str_scan);
            mAdapter = new ArrayAdapter<string>(activity, Android.Resource.Layout.SimpleListItem1);
            mDialog = new AlertDialog.Builder(activity)
                .SetTitle(mTitle)
                .SetAdapter(mAdapter, (sender, args) => OnDeviceClick(args.Which))
                .Create();
        }

        public bool IsShowing
        {
            get
            {
                return mDialog.IsShowing;
            }
        }

        public void Show()
        {
            mDialog.Show();
        }

        public void SetTitle(string title)
        {
            mTitle = title;
            mActivity.RunOnUiThread(() =>
            {
                mDialog.SetTitle(title);
            });
        }

        public string GetCurrentTitle()
        {
            return mTitle;
        }

        public void Add(string deviceName, string macAddress)
        {
            lock (mLocker)
            {
                // A device is keyed by MAC address, so a second report of the same address is
                // dropped even if its name changed, and nothing is redrawn.
                if (mMacAddresses.Contains(macAddress))
                {
                    return;
                }
                // Both lists grow together, which keeps index i of each on the same device;
                // OnDeviceClick relies on that.
                mDeviceNames.Add(deviceName);
                mMacAddresses.Add(macAddress);
            }
            ShowList();
        }

        public void Clear()
        {
            lock (mLocker)
            {
                mDeviceNames.Clear();
                mMacAddresses.Clear();
            }
            ShowList();
        }

        /// <summary>
        /// Shows the names as they stand when the UI thread gets to it, whatever order adds and clears came in.
        /// </summary>
        private void ShowList()
        {
            mActivity.RunOnUiThread(() =>
            {
                lock (mLocker)
                {
                    mAdapter.Clear();
                    foreach (string deviceName in mDeviceNames)
                    {
                        mAdapter.Add(deviceName);
                    }
                }
            });
        }

        public List<string> GetListName()
        {
            lock (mLocker)
            {
                // Returns a copy, so callers can enumerate it while scans keep adding.
                return new List<string>(mDeviceNames);
            }
        }

        private void OnDeviceClick(int which)
        {
            string deviceName;
            string macAddress;
            lock (mLocker)
            {
                // The adapter position matches the list index because ShowList rebuilds the
                // adapter from mDeviceNames in order.
                deviceName = mDeviceNames[which];
                macAddress = mMacAddresses[which];
            }
            StateMachine.Instance.PassBleDeviceToFragment(deviceName, macAddress);
        }
    }
}
