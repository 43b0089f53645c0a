using System;
using System.Buffers.Binary;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using CaldaRel.Data.Unpacker;
using CaldaRel.Database.LorbefenDBHelper;
using CommonLib.CaldaRel.Data;
using MonoAndroid_MelsaZo.SRC;
using Xunit;

namespace MelsaZo.Tests.App
{
    /// <summary>A3: a live-data frame for the ids StateMachine selects, decoded into what the home screen shows.</summary>
    public class HomeValuesTests
    {
        [Fact]
        public void FrameForTheSelectedIdsGivesTheHomeValuesAndMode()
        {
            string path = Path.Combine(AppContext.BaseDirectory, "IcmDB", "DM.dat");
            var unpacker = new BleVdiDataUnpacker(new DmLorbefenDBHelper(File.OpenRead(path), path));
            // StateMachine.LiveDataForMelsazo selects ECU_LV_ID 1..9, as big-endian shorts
            unpacker.Setting(Enumerable.Range((int)ECU_LV_ID.ECU_LV_Front_Left_Com, 9).SelectMany(id => new byte[] { 0, (byte)id }).ToArray());
            // mask 0x01FF: front compress 41, supported, front extend 40, supported, mode 3, rear compress 43, unsupported, rear extend 42, supported
            float[] values = { 41, 1, 40, 1, 3, 43, 0, 42, 1 };
            byte[] frame = new byte[] { 0x01, 0xFF }.Concat(values.SelectMany(v =>
            {
                byte[] bytes = new byte[4];
                BinaryPrimitives.WriteSingleBigEndian(bytes, v);
                return bytes;
            })).ToArray();

            Assert.True(unpacker.Unpack(frame));

            // the DataModel members UIModel reads need none of what its constructor loads
            var model = (DataModel)RuntimeHelpers.GetUninitializedObject(typeof(DataModel));
            var lv = unpacker.Values;
            Assert.Equal(55, model.ValueOffset95((int)lv[(int)model.ExtendFrontValue]));
            Assert.Equal(54, model.ValueOffset95((int)lv[(int)model.CompressFrontValue]));
            Assert.Equal(53, model.ValueOffset95((int)lv[(int)model.ExtendRearValue]));
            Assert.Equal(52, model.ValueOffset95((int)lv[(int)model.CompressRearValue]));
            Assert.Equal(AbsorberMode.Sport, (AbsorberMode)(int)lv[(int)DataModel.GetValueType.CurrentAbsorberMode]);
            Assert.Equal(AbsorberSupportedStatus.Supported, (AbsorberSupportedStatus)(int)lv[(int)DataModel.GetValueType.IsFrontExtendSupported]);
            Assert.Equal(AbsorberSupportedStatus.Unsupport, (AbsorberSupportedStatus)(int)lv[(int)DataModel.GetValueType.IsRearCompressSupported]);
        }
    }
}
