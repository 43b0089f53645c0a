// Stand-in for the Android OS around the app (not the real thing): the simulated phone the host program drives.
// It holds the phone's settings (granted permissions, location, SDK level, folders), the showing dialogs and new
// toasts, runs the activity on the UI looper thread, and prints / taps what is on the screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Com.Aigestudio.Wheelpicker;

namespace Android.Sim
{
    public static class Phone
    {
        private const string RequestEnableBluetooth = "android.bluetooth.adapter.action.REQUEST_ENABLE";

        private static readonly object sLock = new object();
        private static readonly List<Dialog> sDialogs = new List<Dialog>();
        private static readonly List<string> sToasts = new List<string>();
        private static readonly HashSet<string> sGranted = new HashSet<string>();
        private static Activity sActivity;

        internal static ResourceTable Res { get; private set; }

        internal static Assembly AppAssembly { get; private set; }

        internal static string AssetsDir { get; private set; }

        internal static string DataDir { get; private set; }

        internal static string SdcardDir { get; private set; }

        internal static string Language { get; } = "en-US";

        public static int SdkLevel { get; private set; }

        /// <summary>Location (GPS) on or off.</summary>
        public static bool GpsOn { get; set; }

        /// <summary>The app ended (how: Process.KillProcess, JavaSystem.Exit(n), Activity.Finish, crash).</summary>
        public static event Action<string> Exited;

        /// <summary>Sets the phone up: the app's Resource class and folders, the data and sdcard folders, the
        /// permissions already granted, location on or off and the SDK level.</summary>
        public static void Configure(Type resourceType, string resourcesDir, string assetsDir, string dataDir, string sdcardDir,
                                     IEnumerable<string> grantedPermissions, bool gpsOn, int sdkLevel)
        {
            Res = new ResourceTable(resourceType, resourcesDir);
            AppAssembly = resourceType.Assembly;
            AssetsDir = assetsDir;
            DataDir = dataDir;
            SdcardDir = sdcardDir;
            GpsOn = gpsOn;
            SdkLevel = sdkLevel;
            Directory.CreateDirectory(dataDir);
            Directory.CreateDirectory(Path.Combine(sdcardDir, Android.OS.Environment.DirectoryDcim));
            sGranted.UnionWith(grantedPermissions);
            if (File.Exists(GrantedFile))
            {
                sGranted.UnionWith(File.ReadAllLines(GrantedFile));
            }
            AppDomain.CurrentDomain.UnhandledException += (s, e) => Crash((System.Exception)e.ExceptionObject);
        }

        private static string GrantedFile
        {
            get { return Path.Combine(DataDir, "granted_permissions"); }
        }

        /// <summary>Creates the activity on the UI thread and calls OnCreate(null), then OnResume().</summary>
        public static void Start(Type activityType)
        {
            Run(() =>
            {
                sActivity = (Activity)Activator.CreateInstance(activityType);
                sActivity.PerformCreate();
                sActivity.PerformResume();
                return 0;
            });
        }

        public static void Post(Action action)
        {
            Looper.MainLooper.Post(action);
        }

        /// <summary>Runs the function on the UI thread and waits for its answer.</summary>
        public static T Run<T>(Func<T> func)
        {
            var answer = new TaskCompletionSource<T>();
            Looper.MainLooper.Post(() =>
            {
                try
                {
                    answer.SetResult(func());
                }
                catch (System.Exception e)
                {
                    answer.SetException(e);
                    throw;
                }
            });
            return answer.Task.GetAwaiter().GetResult();
        }

        /// <summary>The screen: the activity's visible views, the showing dialogs, then the toasts shown since the
        /// last dump (takeToasts: this dump takes them).</summary>
        public static string Screen(bool takeToasts)
        {
            return Run(() =>
            {
                var sb = new StringBuilder();
                sb.Append("activity ").Append(sActivity?.GetType().Name).AppendLine();
                if (sActivity != null)
                {
                    for (int i = 0; i < sActivity.Content.ChildCount; i++)
                    {
                        DumpView(sActivity.Content.GetChildAt(i), 1, sb);
                    }
                }
                lock (sLock)
                {
                    sDialogs.ForEach(d => d.Describe(sb));
                    sToasts.ForEach(t => sb.Append("toast \"").Append(t).Append('"').AppendLine());
                    if (takeToasts)
                    {
                        sToasts.Clear();
                    }
                }
                return sb.ToString();
            });
        }

        internal static void DumpView(View view, int depth, StringBuilder sb)
        {
            if (view.Visibility != ViewStates.Visible)
            {
                return;
            }
            sb.Append(' ', depth * 2);
            view.Describe(sb);
            sb.AppendLine();
            if (view is ViewGroup group)
            {
                for (int i = 0; i < group.ChildCount; i++)
                {
                    DumpView(group.GetChildAt(i), depth + 1, sb);
                }
            }
        }

        /// <summary>Taps a showing dialog's button or list item with that text, else (no dialog showing) the visible
        /// view with that id name or `parent/child` id path. Returns null, or what went wrong.</summary>
        public static string Tap(string target)
        {
            return Run(() =>
            {
                List<Dialog> dialogs;
                lock (sLock)
                {
                    dialogs = sDialogs.AsEnumerable().Reverse().ToList();
                }
                if (dialogs.Any(d => d.Tap(target)))
                {
                    return null;
                }
                if (dialogs.Count > 0)
                {
                    return "no button or item \"" + target + "\" on the showing dialogs";
                }
                View view = FindView(target, out string error);
                if (view == null)
                {
                    return error;
                }
                if (!view.Enabled)
                {
                    return target + " is disabled";
                }
                view.PerformClick();
                return null;
            });
        }

        /// <summary>Scrolls the wheel picker with that id name to an item. Returns null, or what went wrong.</summary>
        public static string Wheel(string target, int index)
        {
            return Run(() =>
            {
                if (!(FindView(target, out string error) is WheelPicker wheel))
                {
                    return error ?? target + " is no wheel picker";
                }
                wheel.ScrollTo(index);
                return null;
            });
        }

        /// <summary>The back key: cancels the front dialog when it is cancelable, else goes to OnBackPressed.</summary>
        public static void Back()
        {
            Run(() =>
            {
                Dialog front;
                lock (sLock)
                {
                    front = sDialogs.LastOrDefault();
                }
                if (front == null)
                {
                    sActivity.OnBackPressed();
                }
                else if (front.Cancelable)
                {
                    front.Cancel();
                }
                return 0;
            });
        }

        private static View FindView(string path, out string error)
        {
            error = null;
            var found = new List<View> { sActivity.Content };
            foreach (string name in path.Split('/'))
            {
                found = found.SelectMany(v => Named(v, name, false)).Distinct().ToList();
            }
            if (found.Count == 1)
            {
                return found[0];
            }
            error = found.Count == 0 ? "no visible view " + path : "several visible views " + path + "; name the parent: parent/child";
            return null;
        }

        private static IEnumerable<View> Named(View view, string name, bool self)
        {
            if (view.Visibility != ViewStates.Visible)
            {
                yield break;
            }
            if (self && view.Id != View.NoId && Res.Name(view.Id) == name)
            {
                yield return view;
            }
            if (view is ViewGroup group)
            {
                for (int i = 0; i < group.ChildCount; i++)
                {
                    foreach (View v in Named(group.GetChildAt(i), name, true))
                    {
                        yield return v;
                    }
                }
            }
        }

        internal static void ShowDialog(Dialog dialog)
        {
            lock (sLock)
            {
                if (!sDialogs.Contains(dialog))
                {
                    sDialogs.Add(dialog);
                }
            }
        }

        internal static void HideDialog(Dialog dialog)
        {
            lock (sLock)
            {
                sDialogs.Remove(dialog);
            }
        }

        internal static void AddToast(string text)
        {
            lock (sLock)
            {
                sToasts.Add(text);
            }
        }

        internal static bool IsGranted(string permission)
        {
            lock (sLock)
            {
                return SdkLevel < (int)Android.OS.BuildVersionCodes.M || sGranted.Contains(permission);
            }
        }

        /// <summary>The system's permission dialog (Allow / Deny); the answer goes to OnRequestPermissionsResult,
        /// then the activity resumes. Granted permissions are remembered in the data folder.</summary>
        internal static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            Action<bool> answer = allow =>
            {
                if (allow)
                {
                    lock (sLock)
                    {
                        sGranted.UnionWith(permissions);
                        File.WriteAllLines(GrantedFile, sGranted);
                    }
                }
                activity.OnRequestPermissionsResult(requestCode, permissions,
                    permissions.Select(p => IsGranted(p) ? Permission.Granted : Permission.Denied).ToArray());
                activity.PerformResume();
            };
            if (permissions.All(IsGranted))
            {
                Post(() => answer(true));
                return;
            }
            string label = Res.ResolveText(activity.GetType().GetCustomAttribute<ActivityAttribute>()?.Label);
            SystemDialog(activity, "Permission request",
                         "Allow " + label + " to use " + string.Join(", ", permissions.Select(p => p.Substring(p.LastIndexOf('.') + 1))) + "?",
                         "Allow", "Deny", answer);
        }

        /// <summary>The location settings screen: turning location on (or not), then back to the activity.</summary>
        internal static void StartActivity(Activity activity, Intent intent)
        {
            if (intent.Action != Android.Provider.Settings.ActionLocationSourceSettings)
            {
                throw new ActivityNotFoundException("No Activity found to handle Intent { act=" + intent.Action + " }");
            }
            SystemDialog(activity, "Location settings", "Use location", "Turn on", "Back", turnOn =>
            {
                GpsOn |= turnOn;
                activity.PerformResume();
            });
        }

        /// <summary>The Bluetooth enable request: the system's Allow / Deny dialog, then OnActivityResult.</summary>
        internal static void StartActivityForResult(Activity activity, Intent intent, int requestCode)
        {
            if (intent.Action != RequestEnableBluetooth)
            {
                throw new ActivityNotFoundException("No Activity found to handle Intent { act=" + intent.Action + " }");
            }
            SystemDialog(activity, "Bluetooth permission request", "An app wants to turn on Bluetooth.", "Allow", "Deny", allow =>
            {
                if (allow)
                {
                    Android.Bluetooth.BluetoothManager.Instance.Adapter.Enable();
                }
                activity.PerformActivityResult(requestCode, allow ? Result.Ok : Result.Canceled);
                activity.PerformResume();
            });
        }

        private static void SystemDialog(Activity activity, string title, string message, string yes, string no, Action<bool> answer)
        {
            activity.RunOnUiThread(() =>
                new AlertDialog.Builder(activity).SetTitle(title).SetMessage(message).SetCancelable(false)
                                                 .SetPositiveButton(yes, (s, e) => answer(true))
                                                 .SetNegativeButton(no, (s, e) => answer(false))
                                                 .Create().Show());
        }

        /// <summary>Tells the host the app ended.</summary>
        internal static void Exit(string how)
        {
            Exited?.Invoke(how);
        }

        /// <summary>An exception nothing caught: the app crashes, as on a phone.</summary>
        internal static void Crash(System.Exception e)
        {
            Console.Error.WriteLine("FATAL EXCEPTION: " + System.Threading.Thread.CurrentThread.Name);
            Console.Error.WriteLine(e);
            Exit("crash (" + e.GetType().Name + ": " + e.Message + ")");
        }
    }
}
