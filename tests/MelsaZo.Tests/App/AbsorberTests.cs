/*
 * Checks how absorber damping values pass between the screens, DataModel and the controller. Two
 * tests drive the host program with scripted commands, then read its printed screens and the
 * simulated controller's file. The other tests call DataModel, VdiCommand and BLEWrapper directly.
 * Underneath all of them is one rule: a shown value v is stored and written as 95 - v, so a picked
 * 30 becomes 65 and a stored 43 shows as 52. The Parts table pairs each of the twelve mode,
 * front/rear and extend/compress combinations with the status and memory address it must use, and
 * both theories run over every row.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using CommonLib.CaldaRel.Data;
using MonoAndroid_MelsaZo.SRC;
using SyviTec.Communication.BLE.AndroidBLE;
using Xunit;

namespace MelsaZo.Tests.App
{
    /// <summary>A4/A5: the absorber status and setting screens through the host, and the rules they rest on
    /// (DataModel, VdiCommand, BLEWrapper's read-back).</summary>
    public class AbsorberTests
    {
        /// <summary>
        /// Non-public instance members, used for the reflection calls into DataModel and BLEWrapper
        /// (InitAbsorberSetting, mReadRWMemoryValue and SetRWMemoryValueForMelsazo); renaming any
        /// of these makes those tests throw instead of assert.
        /// </summary>
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        [Fact]
        public void FrontDoneWritesThePickedValueAndDefaultTheDefault()
        {
            using (var host = new HostRun())
            {
                // The script opens the front setting and picks wheel index 30 for extension, then
                // saves. It reopens the setting to see 30 in the digits. It then restores
                // compression with Default, which the status shows as 15.
                string output = host.Run("--grant", HostRun.RegisterAndConnect.Concat(HostRun.HomeReady).Concat(new[]
                {
                    "tap absorber_front_setting/btnGoSetting", "until #viewExtend", "tap viewExtend", "until #set_part",
                    "wheel main_wheel 30", "tap setting_done", "until #tvExtendValue \"30\"",
                    "tap absorber_front_setting/btnGoSetting", "until #tvDigits \"30\"",
                    "tap viewCompress", "until #set_part", "tap setting_default", "until #tvCompressValue \"15\""
                }).ToArray());

                Assert.DoesNotContain("error:", output);
                // The status shows 95 minus each stored value, both as digits and as the bar's
                // progress, so 55 and 54 stand for stored values 40 and 41.
                string status = HostRun.After(output, "until #viewExtend");
                Assert.Contains("#tvDigits \"55\"\n              ProgressBar #gbar progress=55", status);
                Assert.Contains("#tvDigits \"54\"\n              ProgressBar #gbar progress=54", status);
                string setting = HostRun.After(output, "until #set_part");
                // Each wheel opens on the part's current shown value: 54 for compression and 55
                // for extension. The extension check searches the output from the first echoed ">
                // until #set_part" onward.
                Assert.Contains("#set_part \"Compression damping\"\n            WheelPicker #main_wheel item=\"54\"", setting);
                Assert.Contains("#set_part \"Extension damping\"\n            WheelPicker #main_wheel item=\"55\"",
                                output.Substring(output.IndexOf("> until #set_part")));
                // normal front extend 95 - 30, front compress 95 - 15 (AbsorberDefaultValue)
                Assert.Contains("settings 30 31 32 33 65 80 42 43 50 51 52 53", File.ReadAllText(host.Controller));
            }
        }

        [Fact]
        public void RearUnsupportedPartIsGreyedDoneAndDefaultWriteTheRearCompress()
        {
            using (var host = new HostRun())
            {
                // Seeds the simulated controller before start. The 0 in the supported line marks
                // the part expected to be greyed out. The eighth setting, 43, is what the rear
                // compression wheel later shows as 52 (95 - 43).
                File.WriteAllText(host.Controller, "settings 30 31 32 33 40 41 42 43 50 51 52 53\nmode 2\nsupported 1 1 1 0\nyear 0\n");
                // Tapping the greyed extension opens no setting screen, so the script waits 500 ms
                // and prints the screen instead of waiting for #tvPart. Picking 20 for compression
                // then writes 75.
                string first = host.Run("--grant", HostRun.RegisterAndConnect.Concat(HostRun.HomeReady).Concat(new[]
                {
                    "tap absorber_rear_setting/btnGoSetting", "until #viewExtend", "tap viewExtend", "wait 500", "screen",
                    "tap viewCompress", "until #tvPart", "wheel main_wheel 20", "tap btnDone", "until #tvCompressValue \"20\""
                }).ToArray());

                Assert.DoesNotContain("error:", first);
                // The greyed part's pad has the dark grey background and empty digits, and no
                // #tvPart appeared after its tap.
                Assert.Contains("#pad_main bg=darkgraycolor\n              AutoResizeTextView #tvDigits \"\"", HostRun.After(first, "screen"));
                Assert.DoesNotContain("#tvPart", HostRun.After(first, "screen"));
                Assert.Contains("#tvPart \"Rear compression damping\"\n            WheelPicker #main_wheel item=\"52\"", HostRun.After(first, "until #tvPart"));
                // The eighth slot now holds 95 - 20 = 75, and the seven slots before it are
                // unchanged.
                Assert.Contains("settings 30 31 32 33 40 41 42 75", File.ReadAllText(host.Controller));

                // the next start reads the written value back from the controller
                string second = host.Run("--grant", "until #tvCompressValue \"20\" 20000", "wait 3000",
                                         "tap absorber_rear_setting/btnGoSetting", "until #tvDigits \"20\"",
                                         "tap viewCompress", "until #tvPart", "tap btnDefault", "until #tvCompressValue \"40\"");
                Assert.DoesNotContain("error:", second);
                // In the second run the start-up read turned the stored 75 back into a shown 20.
                // Default then showed 40 for the rear compression and so wrote 95 - 40 = 55.
                Assert.Contains("settings 30 31 32 33 40 41 42 55", File.ReadAllText(host.Controller));
            }
        }

        /// <summary>Each mode and part: the status the setting screens send, and the controller address it writes.</summary>
        public static readonly TheoryData<AbsorberMode, bool, bool, StateMachineStatus, ReadWriteMemoryID> Parts = new TheoryData<AbsorberMode, bool, bool, StateMachineStatus, ReadWriteMemoryID>
        {
            { AbsorberMode.Comfortable, true, true, StateMachineStatus.WriteMemory_FrontComfortExtend, ReadWriteMemoryID.ReadWriteMemory_FrontComfortableExtend },
            { AbsorberMode.Comfortable, true, false, StateMachineStatus.WriteMemory_FrontComfortCompress, ReadWriteMemoryID.ReadWriteMemory_FrontComfortableCompress },
            { AbsorberMode.Normal, true, true, StateMachineStatus.WriteMemory_FrontNormalExtend, ReadWriteMemoryID.ReadWriteMemory_FrontNormalExtend },
            { AbsorberMode.Normal, true, false, StateMachineStatus.WriteMemory_FrontNormalCompress, ReadWriteMemoryID.ReadWriteMemory_FrontNormalCompress },
            { AbsorberMode.Sport, true, true, StateMachineStatus.WriteMemory_FrontSportExtend, ReadWriteMemoryID.ReadWriteMemory_FrontSportExtend },
            { AbsorberMode.Sport, true, false, StateMachineStatus.WriteMemory_FrontSportCompress, ReadWriteMemoryID.ReadWriteMemory_FrontSportCompress },
            { AbsorberMode.Comfortable, false, true, StateMachineStatus.WriteMemory_RearComfortExtend, ReadWriteMemoryID.ReadWriteMemory_RearComfortableExtend },
            { AbsorberMode.Comfortable, false, false, StateMachineStatus.WriteMemory_RearComfortCompress, ReadWriteMemoryID.ReadWriteMemory_RearComfortableCompress },
            { AbsorberMode.Normal, false, true, StateMachineStatus.WriteMemory_RearNormalExtend, ReadWriteMemoryID.ReadWriteMemory_RearNormalExtend },
            { AbsorberMode.Normal, false, false, StateMachineStatus.WriteMemory_RearNormalCompress, ReadWriteMemoryID.ReadWriteMemory_RearNormalCompress },
            { AbsorberMode.Sport, false, true, StateMachineStatus.WriteMemory_RearSportExtend, ReadWriteMemoryID.ReadWriteMemory_RearSportExtend },
            { AbsorberMode.Sport, false, false, StateMachineStatus.WriteMemory_RearSportCompress, ReadWriteMemoryID.ReadWriteMemory_RearSportCompress },
        };

        /// <summary>A DataModel with its absorber settings only (the DM/VIN/DTC databases are not needed here).</summary>
        private static DataModel NewDataModel()
        {
            // GetUninitializedObject skips the constructor, so every field starts as zero or null.
            // Only the private InitAbsorberSetting then runs, building the absorber settings;
            // nothing else the constructor does takes place.
            var model = (DataModel)RuntimeHelpers.GetUninitializedObject(typeof(DataModel));
            typeof(DataModel).GetMethod("InitAbsorberSetting", Private).Invoke(model, null);
            return model;
        }

        private static AbsorberSetting Stored(DataModel model, AbsorberMode mode, bool front)
        {
            // Returns the stored setting of one mode, which holds 95 minus the shown values; the
            // Mode1 getters give the shown values themselves.
            return front ? model.GetFrontAbsorberSetting(mode) : model.GetRearAbsorberSetting(mode);
        }

        [Theory]
        [MemberData(nameof(Parts))]
        public void PickedValueIsWrittenAs95MinusItToThePartsAddress(AbsorberMode mode, bool front, bool extend, StateMachineStatus status, ReadWriteMemoryID address)
        {
            DataModel model = NewDataModel();
            // The current mode must be the mode under test, because GetEcuSettingCmd takes no mode
            // argument and still returns a mode-specific status.
            model.CurrentAbsorberMode = mode;
            if (front)
            {
                // Puts 30 on the part under test and 0 on the other part, so only one part carries
                // the value that must come out as 65.
                model.SetFrontAbsorberMode1(mode, extend ? 30 : 0, extend ? 0 : 30);
            }
            else
            {
                model.SetRearAbsorberMode1(mode, extend ? 30 : 0, extend ? 0 : 30);
            }

            Assert.Equal(status, model.GetEcuSettingCmd(front, extend));
            AbsorberSetting stored = Stored(model, mode, front);
            int written = extend ? stored.ExtendValue : stored.CompressValue;
            // Trace for Normal, front, extend: the shown 30 is stored as 95 - 30 = 65, and the
            // status is WriteMemory_FrontNormalExtend.
            Assert.Equal(65, written);
            // One address-to-value entry gives one write command: 0x3B, the address as one byte,
            // then 65 as a big-endian IEEE 754 single (0x42 0x82 0x00 0x00).
            var values = new LinkedHashMap<int, float>();
            values.Add((int)address, written);
            Assert.Equal(new byte[] { 0x3B, (byte)address, 0x42, 0x82, 0x00, 0x00 }, VdiCommand.SettingWriteMemoryCommand(values));
        }

        [Theory]
        [MemberData(nameof(Parts))]
        public void ReadBackLandsInThePartsSettingAndShowsAs95MinusIt(AbsorberMode mode, bool front, bool extend, StateMachineStatus status, ReadWriteMemoryID address)
        {
            DataModel model = NewDataModel();
            // BLEWrapper is also built without its constructor. BindAbsorberSettings hands it the
            // model's six stored settings (front, then rear, each as Comfortable, Normal, Sport),
            // and the read-back fills them.
            var wrapper = (BLEWrapper)RuntimeHelpers.GetUninitializedObject(typeof(BLEWrapper));
            wrapper.BindAbsorberSettings(model.GetFrontAbsorberSetting(AbsorberMode.Comfortable), model.GetFrontAbsorberSetting(AbsorberMode.Normal),
                                         model.GetFrontAbsorberSetting(AbsorberMode.Sport), model.GetRearAbsorberSetting(AbsorberMode.Comfortable),
                                         model.GetRearAbsorberSetting(AbsorberMode.Normal), model.GetRearAbsorberSetting(AbsorberMode.Sport));
            // Finds the read command by name: for example, ReadWriteMemory_RearSportCompress maps
            // to the VdiCommand field ReadMemory_RearSportCompress. The test then checks that the
            // command is 0x22 followed by the part's address.
            byte[] read = (byte[])typeof(VdiCommand).GetField("ReadMemory_" + address.ToString().Substring("ReadWriteMemory_".Length)).GetValue(null);
            Assert.Equal(new byte[] { 0x22, (byte)address }, read);

            // Every row feeds the same reply bytes, carrying the same four value bytes as the
            // write (65). The reply still lands in a different part per row, so the read command
            // passed in is what picks the part.
            typeof(BLEWrapper).GetField("mReadRWMemoryValue", Private).SetValue(wrapper, new byte[] { 0x62, 0x42, 0x82, 0x00, 0x00 });
            typeof(BLEWrapper).GetMethod("SetRWMemoryValueForMelsazo", Private).Invoke(wrapper, new object[] { read });

            AbsorberSetting stored = Stored(model, mode, front);
            Assert.Equal(65, extend ? stored.ExtendValue : stored.CompressValue);
            // The other part of the same setting is still 0, so the reply changed one part only.
            Assert.Equal(0, extend ? stored.CompressValue : stored.ExtendValue);
            AbsorberSetting shown = front ? model.GetFrontAbsorberSettingMode1(mode) : model.GetRearAbsorberSettingMode1(mode);
            // The shown value is 95 - 65 = 30.
            Assert.Equal(30, extend ? shown.ExtendValue : shown.CompressValue);
        }

        [Fact]
        public void ReverseFrontRearWritesAndShowsTheFrontOnTheRearAddresses()
        {
            DataModel model = NewDataModel();
            model.CurrentAbsorberMode = AbsorberMode.Normal;
            // With ReverseFrontRear set, front values use the rear statuses, addresses and stored
            // setting.
            model.ReverseFrontRear = true;

            model.SetFrontAbsorberMode1(AbsorberMode.Normal, 20, 70);

            Assert.Equal(StateMachineStatus.WriteMemory_RearNormalExtend, model.GetEcuSettingCmd(true, true));
            Assert.Equal(StateMachineStatus.WriteMemory_RearNormalCompress, model.GetEcuSettingCmd(true, false));
            // The shown 20 and 70 are stored on the rear as 95 - 20 = 75 and 95 - 70 = 25. The
            // front's stored value stays 0, while its shown values keep 20 and 70.
            Assert.Equal(75, model.GetRearAbsorberSetting(AbsorberMode.Normal).ExtendValue);
            Assert.Equal(25, model.GetRearAbsorberSetting(AbsorberMode.Normal).CompressValue);
            Assert.Equal(0, model.GetFrontAbsorberSetting(AbsorberMode.Normal).ExtendValue);
            Assert.Equal(20, model.GetFrontAbsorberSettingMode1(AbsorberMode.Normal).ExtendValue);
            Assert.Equal(70, model.GetFrontAbsorberSettingMode1(AbsorberMode.Normal).CompressValue);
        }

        [Fact]
        public void ReverseExtendCompressSwapsTheParts()
        {
            DataModel model = NewDataModel();
            model.CurrentAbsorberMode = AbsorberMode.Sport;
            // ReverseRearExtendCompress swaps the rear parts when storing. The extend command is
            // the compress address, the shown extend 20 is stored as compress 75, and the shown
            // compress 70 is stored as extend 25. The shown extend keeps 20.
            model.ReverseRearExtendCompress = true;

            model.SetRearAbsorberMode1(AbsorberMode.Sport, 20, 70);

            Assert.Equal(StateMachineStatus.WriteMemory_RearSportCompress, model.GetEcuSettingCmd(false, true));
            Assert.Equal(25, model.GetRearAbsorberSetting(AbsorberMode.Sport).ExtendValue);
            Assert.Equal(75, model.GetRearAbsorberSetting(AbsorberMode.Sport).CompressValue);
            Assert.Equal(20, model.GetRearAbsorberSettingMode1(AbsorberMode.Sport).ExtendValue);
        }
    }
}
