using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Sim;
using CommonLib.CaldaRel.Data;
using CommonLib.CaldaRel.Melsazo;
using IcmCommLib.SyviTec.Utils;
using MonoAndroid_MelsaZo;
using MonoAndroid_MelsaZo.SRC;
using SyviTec.Utils.AndroidOS;
using tw.com.icm.melsazo.enums;
using Xunit;

namespace MelsaZo.Tests.App
{
    /// <summary>A6-A8: mode change, the settings screen, back navigation and the exit dialog.</summary>
    public class ModeSettingsTests
    {
        [Fact]
        public void ModeChangeSwitchesTheControllerAndHomeFollowsCancelChangesNothing()
        {
            using (var host = new HostRun())
            {
                // The mode dialog is opened twice: first Comfortable is picked and cancelled, then
                // Sport is picked and set; home must then show the Sport background and new
                // values.
                string output = host.Run("--grant", HostRun.RegisterAndConnect.Concat(HostRun.HomeReady).Concat(new[]
                {
                    "tap btnChangeMode", "until #rb_comfortable", "tap rb_comfortable", "tap btn_mode_change_cancel", "until #ll_bg_home",
                    "tap btnChangeMode", "until #rb_sport", "tap rb_sport", "tap btn_mode_change_set", "until bg=btn_mode_change_sport",
                    "until #tvCompressValue \"42\"", "screen"
                }).ToArray());
                Assert.DoesNotContain("error:", output);
                // Both dialog openings tick Normal, so the cancelled Comfortable choice was not
                // applied.
                Assert.Contains("#rb_normal \"\" checked", HostRun.After(output, "until #rb_comfortable"));
                Assert.Contains("#rb_normal \"\" checked", HostRun.After(output, "until #rb_sport"));
                // After the cancel, home still has the normal-mode button background.
                Assert.Contains("#btnChangeMode \"\" bg=btn_mode_change_nor", HostRun.After(output, "until #ll_bg_home"));
                string home = HostRun.After(output, "screen");
                // The Sport values 45, 44, 43, 42 are 95 minus 50, 51, 52, 53, so the controller
                // answered with a different memory than the normal-mode 40 to 43.
                Assert.Contains("#tvExtendValue \"45\"\n                TextView #tvCompressValue \"44\"", home);
                Assert.Contains("#tvExtendValue \"43\"\n                TextView #tvCompressValue \"42\"", home);
                // The controller file records mode 3, the number ModeCommandCarriesTheModeNumber
                // gives for Sport.
                Assert.Contains("mode 3", File.ReadAllText(host.Controller));
            }
        }

        [Fact]
        public void SetWithTheShownModeTickedKeepsItAndGoesHome()
        {
            // Set is tapped with no radio touched, so the mode shown as ticked must be the one
            // sent.
            using (var host = new HostRun())
            {
                // the screen ticks the current mode; Set with no radio tapped must keep that mode, not Unknown
                string output = host.Run("--demo --grant", "until #tvExtendValue \"55\"", "tap btnChangeMode", "until #rb_normal",
                                         "tap btn_mode_change_set", "until #ll_bg_home 3000", "screen");
                Assert.DoesNotContain("error:", output);
                // Home still has the normal-mode background after Set, so the kept mode is Normal.
                Assert.Contains("#btnChangeMode \"\" bg=btn_mode_change_nor", HostRun.After(output, "screen"));
            }
        }

        [Fact]
        public void SettingsAreKeptForTheDeviceAndTheYearReachesTheController()
        {
            using (var host = new HostRun())
            {
                // The controller starts with year 1 so that a year write can be seen in its file
                // afterwards.
                File.WriteAllText(host.Controller, "year 1\n");
                string output = host.Run("--grant", HostRun.RegisterAndConnect.Concat(HostRun.HomeReady).Concat(new[]
                {
                    "tap imgSettings", "until #rb_front_assign", "tap rb_rear_assign", "tap rb_front_extend_assign", "tap rb_rear_extend_assign",
                    "back", "until #ll_bg_home", "wait 1000"
                }).ToArray());
                Assert.DoesNotContain("error:", output);
                // The first settings screen shows the defaults: front assign, front compress and
                // rear compress ticked.
                string registered = HostRun.After(output, "until #rb_front_assign");
                Assert.Contains("#rb_front_assign \"\" checked", registered);
                Assert.Contains("#rb_front_compress_assign \"\" checked", registered);
                Assert.Contains("#rb_rear_compress_assign \"\" checked", registered);
                // The three choices tapped are saved for the registration as 1, 1, 1.
                Assert.Contains("\"SingleAbsorberSidePos\":1,\"FrontAbsorberIndividualMode\":1,\"RearAbsorberIndividualMode\":1",
                                File.ReadAllText(Path.Combine(host.Data, "shared_prefs", "MelsaZo.xml")));
                // The controller now holds year 0 instead of the seeded 1, so leaving settings
                // sent a year command.
                Assert.Contains("year 0", File.ReadAllText(host.Controller));

                // A second start on the same data folder opens settings again; the choices from
                // the first run must be ticked.
                string again = host.Run("--grant", HostRun.HomeReady.Concat(new[] { "tap imgSettings", "until #rb_front_assign" }).ToArray());
                Assert.DoesNotContain("error:", again);
                string kept = HostRun.After(again, "until #rb_front_assign");
                Assert.Contains("#rb_rear_assign \"\" checked", kept);
                Assert.Contains("#rb_front_extend_assign \"\" checked", kept);
                Assert.Contains("#rb_rear_extend_assign \"\" checked", kept);
            }
        }

        [Fact]
        public void BackGoesSettingStatusHomeThenTheExitDialog()
        {
            using (var host = new HostRun())
            {
                // Back is pressed from the wheel, the setting status screen and home; the exit
                // dialog is cancelled once and then confirmed.
                string output = host.Run("--grant", HostRun.RegisterAndConnect.Concat(HostRun.HomeReady).Concat(new[]
                {
                    "tap absorber_front_setting/btnGoSetting", "until #viewExtend", "tap viewExtend", "until #main_wheel",
                    "back", "until #viewExtend", "back", "until #ll_bg_home", "back", "until Do you want to exit", "tap Cancel", "screen",
                    "back", "until Do you want to exit", "tap OK"
                }).ToArray());
                Assert.DoesNotContain("error:", output);
                // The screen after the first back has no wheel, so back left the wheel for the
                // status screen.
                string status = HostRun.After(output, "until #viewExtend");
                Assert.DoesNotContain("#main_wheel", status);
                // Cancelling the exit dialog leaves home with no dialog open.
                string kept = HostRun.After(output, "screen");
                Assert.Contains("#ll_bg_home", kept);
                Assert.DoesNotContain("dialog", kept);
                // Confirming exit ends the app through Process.KillProcess right after the tap.
                Assert.Contains("> tap OK\napp exited: Process.KillProcess", output);
            }
        }

        [Theory]
        [InlineData(AbsorberMode.Comfortable, 0x01)]
        [InlineData(AbsorberMode.Normal, 0x02)]
        [InlineData(AbsorberMode.Sport, 0x03)]
        public void ModeCommandCarriesTheModeNumber(AbsorberMode mode, byte number)
        {
            // as CommunicationModel.ComProcess(CommMode.SetAbsorberMode) fills it from DataModel.CurrentAbsorberMode
            byte[] command = (byte[])VdiCommand.ActAbsorberModeCmd.Clone();
            // Byte 2 holds the mode's enum value; for Sport that gives { 0x2F, 0x02, 0x03 }. Clone
            // keeps the shared command array unchanged.
            command[2] = (byte)(int)mode;
            Assert.Equal(new byte[] { 0x2F, 0x02, number }, command);
        }

        [Fact]
        public void YearMessagesAreTheYearSettingCases()
        {
            // The short year statuses must equal the full year-setting statuses.
            Assert.Equal(StateMachineStatus.SettingMelsazoAbsorberYearBefore2014, StateMachineStatus.send2014Before);
            Assert.Equal(StateMachineStatus.SettingMelsazoAbsorberYearAfter2015, StateMachineStatus.send2015After);
            // The year commands differ only in the second byte: 0x00 for before 2014, 0x01 for
            // after 2015.
            Assert.Equal(new byte[] { 0x20, 0x00 }, VdiCommand.SettingMelsazoAbsorberYearBefore2014);
            Assert.Equal(new byte[] { 0x20, 0x01 }, VdiCommand.SettingMelsazoAbsorberYearAfter2015);
        }

        [Fact]
        public void ARegistrationsChoicesComeBackFromSharedPreferences()
        {
            // The activity is created once for the test process, so the saved preferences stay for
            // any later test that reads them.
            Activity context = InProcessPhone.Activity;
            var registrations = new List<MelsazoSharedPreferencesData>
            {
                new MelsazoSharedPreferencesData { RegisterBleDeviceName = "ASTronic_01", RegisterVehicle = MelsazoVehicleType.KV21_R1200GS },
                new MelsazoSharedPreferencesData { RegisterBleDeviceName = "ASTronic_02", RegisterVehicle = MelsazoVehicleType.KV11_R1250RS,
                    AbsorberManufactureYear = MelsazoAbsorberManufactureYear.BEFORE_2014, SingleAbsorberSidePos = MelsazoSingleAbsorberSidePos.Rear,
                    FrontAbsorberIndividualMode = MelsazoAbsorberIndividualMode.EXTEND, RearAbsorberIndividualMode = MelsazoAbsorberIndividualMode.COMPRESSION },
            };
            // The first entry sets only name and vehicle, so its other fields show what reading
            // back gives when they are left unset.
            Utility.SaveMelsazoSharedPreferencesData(context, registrations);
            // ASTronic_02 is marked as the current device through SharedPreferencesExtractor.
            new SharedPreferencesExtractor(context).SetBleDeviceName("ASTronic_02");

            List<MelsazoSharedPreferencesData> read = Utility.GetMelsazoSharedPreferencesDatas(context);
            Assert.Equal(new[] { "ASTronic_01", "ASTronic_02" }, Utility.GetSharedPreferences_BLEs(context));
            // Unset fields of the first entry read back as After2015, FrontSide and CompressSide.
            Assert.Equal(MelsazoAbsorberManufactureYear.After2015, read[0].AbsorberManufactureYear);
            Assert.Equal(MelsazoSingleAbsorberSidePos.FrontSide, read[0].SingleAbsorberSidePos);
            Assert.Equal(MelsazoAbsorberIndividualMode.CompressSide, read[0].FrontAbsorberIndividualMode);
            Assert.Equal(MelsazoAbsorberManufactureYear.BEFORE_2014, read[1].AbsorberManufactureYear);
            Assert.Equal(MelsazoSingleAbsorberSidePos.Rear, read[1].SingleAbsorberSidePos);
            Assert.Equal(MelsazoAbsorberIndividualMode.EXTEND, read[1].FrontAbsorberIndividualMode);
            Assert.Equal(MelsazoAbsorberIndividualMode.COMPRESSION, read[1].RearAbsorberIndividualMode);
            // CurrentVehicle looks the vehicle up by device name, here KV11_R1250RS for
            // ASTronic_02.
            Assert.Equal((int)MelsazoVehicleType.KV11_R1250RS, Utility.CurrentVehicle(context, "ASTronic_02"));
            // MelsazoSharedPreferencesExtractor reads the same current name that
            // SharedPreferencesExtractor wrote.
            Assert.Equal("ASTronic_02", new MelsazoSharedPreferencesExtractor(context).GetBleDeviceName());
        }
    }
}
