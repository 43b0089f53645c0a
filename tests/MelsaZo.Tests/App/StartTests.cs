/*
 * Starts the app through the host as a phone would, checking the permission prompts, location off,
 * a denied permission and the files read from the sdcard folder. Tests without --grant must answer
 * the storage and then the location prompt, and each test reads the last printed screen.
 */
using System.IO;
using Xunit;

namespace MelsaZo.Tests.App
{
    /// <summary>A1: MainActivity's start through the host, as a phone starts the app.</summary>
    public class StartTests
    {
        /// <summary>
        /// Cuts the output at the last screen command; it throws if no screen was printed.
        /// </summary>
        private static string LastScreen(string output)
        {
            return output.Substring(output.LastIndexOf("> screen"));
        }

        [Fact]
        public void FirstStartAsksStorageThenLocationThenShowsHomeAndDeviceList()
        {
            using (var host = new HostRun())
            {
                // Without --grant, storage is asked first and location second; only then does home
                // with the device list appear.
                string output = host.Run("", "until WRITE_EXTERNAL_STORAGE", "tap Allow",
                                         "until ACCESS_FINE_LOCATION", "tap Allow", "until ASTronic_01 20000", "screen");
                string home = LastScreen(output);
                Assert.Contains("FrameLayout #container", home);
                Assert.Contains("TextView #tvExtendValue", home);
                Assert.Contains("Button #btnChangeMode", home);
                Assert.Contains("item \"ASTronic_01\"", home);
            }
        }

        [Fact]
        public void StorageAllowedWhenLocationWasAlreadyAllowedStartsTheApp()
        {
            using (var host = new HostRun())
            {
                // Location permissions are granted before the start, so only the storage prompt
                // should appear.
                File.WriteAllLines(Path.Combine(host.Data, "granted_permissions"),
                                   new[] { "android.permission.ACCESS_FINE_LOCATION", "android.permission.ACCESS_COARSE_LOCATION" });
                string output = host.Run("", "until WRITE_EXTERNAL_STORAGE", "tap Allow", "until ASTronic_01 20000");
                Assert.DoesNotContain("error:", output);
            }
        }

        [Fact]
        public void DeniedPermissionLeavesTheAppWithoutItsStateMachine()
        {
            using (var host = new HostRun())
            {
                // Location is denied, then the screen is taken after a wait.
                string output = host.Run("", "until WRITE_EXTERNAL_STORAGE", "tap Allow",
                                         "until ACCESS_FINE_LOCATION", "tap Deny", "wait 1500", "screen");
                string screen = LastScreen(output);
                // Neither home nor the device list appears once location is denied.
                Assert.DoesNotContain("#ll_bg_home", screen);
                Assert.DoesNotContain("ASTronic_01", screen);
            }
        }

        [Fact]
        public void LocationOffShowsTheGpsDialogAndStartsOnceLocationIsOn()
        {
            using (var host = new HostRun())
            {
                // With location off, the Settings prompt comes first; turning location on lets the
                // app start and list the device.
                string output = host.Run("--grant --gps-off", "until Settings", "screen", "tap Settings", "tap Turn on",
                                         "until ASTronic_01 20000", "screen");
                string gps = output.Substring(output.IndexOf("> screen"));
                // The first screen, up to the following tap, has no home yet.
                Assert.DoesNotContain("#ll_bg_home", gps.Substring(0, gps.IndexOf("> tap")));
                Assert.Contains("TextView #tvExtendValue", LastScreen(output));
            }
        }

        [Fact]
        public void SdcardFilesSetTheNameFilterAndTheHomeBackground()
        {
            using (var host = new HostRun())
            {
                // BleName.txt sets "Other_" as the device name filter.
                File.WriteAllText(Path.Combine(host.Sdcard, "BleName.txt"), "Other_\n");
                Directory.CreateDirectory(Path.Combine(host.Sdcard, "DCIM"));
                // An app drawable copied to DCIM/bg_home.png serves as the home background.
                File.Copy(Path.Combine(HostRun.Root, "MelsaZo.App", "Resources", "drawable", "RPM0x1000.png"),
                          Path.Combine(host.Sdcard, "DCIM", "bg_home.png"));
                string output = host.Run("--grant --device ASTronic_01=00:11:22:33:44:01 --device Other_7=00:11:22:33:44:07",
                                         "until Other_7 20000", "wait 1000", "screen");
                string screen = LastScreen(output);
                // Only the device matching the filter is listed, and home uses the sdcard
                // background.
                Assert.Contains("item \"Other_7\"", screen);
                Assert.DoesNotContain("ASTronic_01", screen);
                Assert.Contains("#ll_bg_home bg=bg_home.png", screen);
            }
        }
    }
}
