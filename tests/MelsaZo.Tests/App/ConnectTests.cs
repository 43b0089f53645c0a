/*
 * Drives the app through HostRun in a process of its own to check device registration, connecting
 * by itself on a later start, the rescan dialog after a lost connection, settings kept across a
 * reconnect, re-picking a registered device and the three-registration limit. Each test gets a
 * fresh temporary data folder, sometimes seeded first with a registration list in shared_prefs or
 * a controller memory file. It then sends a scripted command list and checks the printed screens
 * and the saved preferences file. Home shows 95 minus each controller value, so rear compress 43
 * appearing as "52" marks home as filled.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace MelsaZo.Tests.App
{
    /// <summary>A2, A3, A9: register a device, connect, live data on the home screen, reconnect (through the host).</summary>
    public class ConnectTests
    {

        // the controller's factory memory, normal mode: front extend 40, compress 41, rear extend 42, compress 43;
        // home shows 95 minus each; the rear compress value is the last one UIModel writes
        private const string HomeValuesShown = "until #tvCompressValue \"52\" 20000";

        /// <summary>
        /// Checks only the latest home dump, from the last "#ll_bg_home" onward: front 40/41 become
        /// 55/54, rear 42/43 become 53/52, and the mode button has the normal-mode background. The
        /// newline and indentation in each expected string require the extend and compress
        /// TextViews of one absorber to be printed next to each other. If no home was printed,
        /// LastIndexOf gives -1 and Substring throws, which fails the test.
        /// </summary>
        private static void AssertFactoryHomeValues(string output)
        {
            string home = output.Substring(output.LastIndexOf("#ll_bg_home"));
            Assert.Contains("#tvExtendValue \"55\"\n                TextView #tvCompressValue \"54\"", home);
            Assert.Contains("#tvExtendValue \"53\"\n                TextView #tvCompressValue \"52\"", home);
            Assert.Contains("#btnChangeMode \"\" bg=btn_mode_change_nor", home);
        }

        /// <summary>
        /// Reads the app's shared preferences file from this run's data folder; it holds both the
        /// registration list and the current BleDeviceName.
        /// </summary>
        private static string Preferences(HostRun host)
        {
            return File.ReadAllText(Path.Combine(host.Data, "shared_prefs", "MelsaZo.xml"));
        }

        /// <summary>Stores these registrations (a JSON list) as the app keeps them, before it starts.</summary>
        private static void WriteRegistrations(HostRun host, string registrations)
        {
            // HostRun creates only the data folder itself, so shared_prefs must be made before the
            // file can be written there ahead of the first start.
            Directory.CreateDirectory(Path.Combine(host.Data, "shared_prefs"));
            // The JSON is inserted as it stands, with no XML escaping, as the
            // MelsazoSharedPreferencesDatas string entry.
            File.WriteAllText(Path.Combine(host.Data, "shared_prefs", "MelsaZo.xml"),
                              "<map><string name=\"MelsazoSharedPreferencesDatas\">" + registrations + "</string></map>");
        }

        [Fact]
        public void RegisteringAListedDeviceConnectsAndShowsItsMemoryOnHome()
        {
            using (var host = new HostRun())
            {
                // Two simulated devices are announced, and the script waits for the second so the
                // list holds both before RegisterAndConnect picks ASTronic_01.
                string output = host.Run("--grant --device ASTronic_01=00:11:22:33:44:01 --device ASTronic_02=00:11:22:33:44:02",
                                         new[] { "until ASTronic_02 20000" }.Concat(HostRun.RegisterAndConnect).Append(HomeValuesShown).ToArray());
                Assert.DoesNotContain("error:", output);
                // Both devices are listed, in this order and on consecutive lines.
                Assert.Contains("  item \"ASTronic_01\"\n  item \"ASTronic_02\"", output);
                AssertFactoryHomeValues(output);
                // The picked device is saved both in the registration list and as the current
                // BleDeviceName.
                Assert.Contains("\"RegisterBleDeviceName\":\"ASTronic_01\"", Preferences(host));
                Assert.Contains("<string name=\"BleDeviceName\">ASTronic_01</string>", Preferences(host));
            }
        }

        [Fact]
        public void TheRegisteredDeviceConnectsByItselfOnTheNextStart()
        {
            using (var host = new HostRun())
            {
                // The first run registers ASTronic_01; the second run, on the same data folder,
                // only waits for home values.
                Assert.DoesNotContain("error:", host.Run("--grant", HostRun.RegisterAndConnect.Append(HomeValuesShown).ToArray()));

                string again = host.Run("--grant", HomeValuesShown);
                Assert.DoesNotContain("error:", again);
                // No device search in the second run shows that the stored registration was
                // connected without going through the device list.
                Assert.DoesNotContain("Searching for devices", again);
                AssertFactoryHomeValues(again);
            }
        }

        [Fact]
        public void ALostDeviceBringsTheRescanDialogAndConnectsAgainWhenBack()
        {
            using (var host = new HostRun())
            {
                // After home is filled, the device is switched off, the script waits for the
                // Rescan dialog, switches it back on, taps OK and waits for communication to start
                // again.
                string output = host.Run("--grant", HostRun.RegisterAndConnect.Concat(new[]
                {
                    HomeValuesShown, "device off ASTronic_01", "until Rescan", "device on ASTronic_01", "tap OK",
                    "until Initializing communication 20000"
                }).ToArray());
                Assert.DoesNotContain("error:", output);
                Assert.Contains("message \"The connection to the device was lost.\"", output);
            }
        }

        [Fact]
        public void AnAssignmentChangedInSettingsStaysAfterAReconnect()
        {
            using (var host = new HostRun())
            {
                // rear extend unsupported: the rear shows the side its assignment picks (registered: extend)
                File.WriteAllText(host.Controller, "supported 1 1 1 0\n");
                // ASTronic_01 is registered before the start with rear individual mode 1, so the
                // app connects to it without the registration screens.
                WriteRegistrations(host, "[{\"RegisterVehicle\":13,\"RearAbsorberIndividualMode\":1,\"RegisterBleDeviceName\":\"ASTronic_01\"," +
                                         "\"RegisterMacAddress\":\"00:11:22:33:44:01\"}]");
                // The rear's last value first shows in the extend slot; choosing rear compress in
                // settings moves it to the compress slot, and a reconnect follows before the final
                // screen.
                string output = host.Run("--grant", new[]
                {
                    "until #tvExtendValue \"52\" 20000", "wait 3000", "tap imgSettings", "until #rb_front_assign", "tap rb_rear_compress_assign",
                    "back", "until #tvCompressValue \"52\"",
                    "device off ASTronic_01", "until Rescan", "device on ASTronic_01", "tap OK", "until Initializing communication 20000",
                    "wait 6000", "screen"
                });
                Assert.DoesNotContain("error:", output);
                // After the reconnect the extend slot is empty and compress shows 52, so the
                // compress choice made in settings survived.
                Assert.Contains("#tvExtendValue \"\"\n                TextView #tvCompressValue \"52\"", HostRun.After(output, "screen"));
            }
        }

        [Fact]
        public void ARegisteredDevicePickedAgainKeepsTheNewVehicle()
        {
            using (var host = new HostRun())
            {
                // The device is registered with vehicle 12 before the start.
                WriteRegistrations(host, "[{\"RegisterVehicle\":12,\"RegisterBleDeviceName\":\"ASTronic_01\",\"RegisterMacAddress\":\"00:11:22:33:44:01\"}]");

                // away at the start: after the connect timeout the device list comes, with the device once it is back
                string output = host.Run("--grant", new[] { "device off ASTronic_01", "until Searching 30000", "device on ASTronic_01" }
                                         .Concat(HostRun.RegisterAndConnect).Append(HomeValuesShown).ToArray());
                // Picking the already registered device through T-Max saves vehicle 13 in place of
                // 12, together with a manufacture year field of 3.
                Assert.DoesNotContain("error:", output);
                Assert.Contains("\"AbsorberManufactureYear\":3,", Preferences(host));
                Assert.Contains("\"RegisterVehicle\":13,", Preferences(host));
            }
        }

        [Fact]
        public void AFourthDeviceAsksToClearTheThreeRegisteredAndThenConnects()
        {
            using (var host = new HostRun())
            {
                // Builds three registrations, ASTronic_01 to ASTronic_03, with MAC addresses
                // ending in 01 to 03.
                string registered = string.Join(",", new[] { 1, 2, 3 }.Select(n =>
                    "{\"RegisterVehicle\":13,\"RegisterBleDeviceName\":\"ASTronic_0" + n + "\",\"RegisterMacAddress\":\"00:11:22:33:44:0" + n + "\"}"));
                WriteRegistrations(host, "[" + registered + "]");

                // none of the three is around: after the connect timeout the device list comes
                string output = host.Run("--grant --device ASTronic_04=00:11:22:33:44:04", "until ASTronic_04 30000", "tap ASTronic_04",
                                         "until imgBtnTmax", "tap imgBtnTmax", "until 是", "tap 是", "until 已達儲存之上限(3筆",
                                         "tap 是", HomeValuesShown);
                // Registering a fourth device brings the clear-and-add confirmation; tapping yes
                // there completes the registration.
                Assert.DoesNotContain("error:", output);
                Assert.Contains("message \"是否清除並新增?\"", output);
                string preferences = Preferences(host);
                // After the clear, the new device is stored and ASTronic_01 no longer appears in
                // the preferences.
                Assert.Contains("\"RegisterBleDeviceName\":\"ASTronic_04\"", preferences);
                Assert.DoesNotContain("ASTronic_01", preferences);
            }
        }
    }
}
