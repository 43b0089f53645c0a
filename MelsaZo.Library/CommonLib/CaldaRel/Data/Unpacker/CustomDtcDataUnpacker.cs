/*
 * Decodes a raw DTC byte buffer into the inherited dtcs list, then passes that list to dtcDBHelper
 * so details are filled in from the Lorbefen database. The record layout depends on the static
 * DmData.DTC_EncodeType. Each layout reads fixed-size records with LorbefenBinaryReader and keeps
 * only their 2-byte code, once per distinct code, in first-seen order. Every path clears dtcs
 * first and adds a single 0 if nothing was collected. It returns false only when reading throws.
 */
using CaldaRel.Data;
using CaldaRel.Data.Unpacker;
using CaldaRel.Database;
using System;
using System.Linq;
using System.IO;

namespace CommonLib.CaldaRel.Data.Unpacker
{
    /// <summary>
    /// 公版 DTC (如果 DmData.DTC_EncodeType 為 0 的時候要使用) 解析器
    /// </summary>
    public class CustomDtcDataUnpacker : DtcDataUnpacker
    {
        public CustomDtcDataUnpacker(Stream stream, String fileName) : base(stream, fileName) { }
        public CustomDtcDataUnpacker(String dtcLorbefenDbPath) : base(dtcLorbefenDbPath) { }
        public CustomDtcDataUnpacker(LorbefenDB dtcDB) : base(dtcDB) { }

        /// <summary>
        /// A value of 1 selects the three-byte layout and 2 the four-byte layout. Any other value,
        /// including 0, falls back to the two-byte layout.
        /// </summary>
        public override bool Unpack(byte[] datas)
        {
            if (DmData.DTC_EncodeType == 1)
            {
                return this.UnpackKeihin(datas);
            }
            else if (DmData.DTC_EncodeType == 2)
            {
                return this.UnpackTvs(datas);
            }
            else
            {
                return this.UnpackOriginal(datas);
            }
        }

        /// <summary>
        /// here for Taiwan keihin DTC files,LORBEFEN_TWSlave
        /// | 2byte | 1byte   |
        /// | data  | counter |
        /// </summary>
        /// <param name="datas"></param>
        /// <returns></returns>
        private bool UnpackKeihin(byte[] datas)
        {
            bool rtn = false;
            LorbefenBinaryReader br = new LorbefenBinaryReader(datas);

            // Integer division drops a trailing partial record. For example, 8 bytes give 2
            // records, and the last 2 bytes are never read.
            int dtcsCnt = datas.Length / 3;

            dtcs.Clear();
            int dtcID = 0;
            try
            {
                for (int i = 0; i < dtcsCnt; i++)
                {
                    dtcID = br.ReadUInt16();
                    br.ReadByte(); // skip counter byte
                    // For a repeated code, the else branch writes the same value back into its
                    // existing slot, so the list still holds one entry per code.
                    if (!dtcs.Contains(dtcID))
                    {
                        dtcs.Add(dtcID);
                    }
                    else
                    {
                        dtcs[dtcs.IndexOf(dtcID)] = dtcID;
                    }
                }
                rtn = true;
            }
            catch (Exception)
            {
                // Codes read before the failure stay in dtcs and are still looked up below; only
                // the return value reports the error.
                rtn = false;
            }

            // An empty or too-short buffer yields no records. A single 0 is added in that case, so
            // the database lookup always receives at least one code.
            if (dtcs.Count == 0)
            {
                dtcs.Add(0);
            }

            this.dtcDBHelper.GetInfoFromLorbefenDB(ref dtcs);

            return rtn;
        }

        /// <summary>
        /// TVS型式
        /// | 2byte | 2byte |
        /// | DTC | DTC status |
        /// </summary>
        /// <param name="datas"></param>
        /// <returns></returns>
        private bool UnpackTvs(byte[] datas)
        {
            bool rtn = false;
            LorbefenBinaryReader br = new LorbefenBinaryReader(datas);

            // With four-byte records, 10 bytes give 2 records and the final 2 bytes are ignored.
            int dtcsCnt = datas.Length / 4;

            dtcs.Clear();
            int dtcID = 0;
            try
            {
                for (int i = 0; i < dtcsCnt; i++)
                {
                    dtcID = br.ReadUInt16();
                    br.ReadUInt16();    // skip status
                    if (!dtcs.Contains(dtcID))
                    {
                        dtcs.Add(dtcID);
                    }
                    else
                    {
                        dtcs[dtcs.IndexOf(dtcID)] = dtcID;
                    }
                }
                rtn = true;
            }
            catch (Exception)
            {
                rtn = false;
            }

            if (dtcs.Count == 0)
            {
                dtcs.Add(0);
            }

            this.dtcDBHelper.GetInfoFromLorbefenDB(ref dtcs);

            return rtn;
        }

        /// <summary>
        /// 公版型式
        /// | 2 byte |
        /// |  DTC   |
        /// </summary>
        /// <param name="datas"></param>
        /// <returns></returns>
        private bool UnpackOriginal(byte[] datas)
        {
            bool rtn = false;
            LorbefenBinaryReader br = new LorbefenBinaryReader(datas);

            int dtcsCnt = datas.Length / 2;

            dtcs.Clear();
            int dtcID = 0;
            try
            {
                for (int i = 0; i < dtcsCnt; i++)
                {
                    dtcID = br.ReadUInt16();
                    // Only this layout treats a zero code as an empty slot and skips it. For
                    // example, codes 5, 0, 5 produce just [5].
                    if (dtcID != 0)
                    {
                        if (!dtcs.Contains(dtcID))
                        {
                            dtcs.Add(dtcID);
                        }
                        else
                        {
                            dtcs[dtcs.IndexOf(dtcID)] = dtcID;
                        }
                    }
                }
                rtn = true;
            }
            catch (Exception)
            {
                rtn = false;
            }

            if (dtcs.Count == 0)
            {
                dtcs.Add(0);
            }

            this.dtcDBHelper.GetInfoFromLorbefenDB(ref dtcs);

            return rtn;
        }
    }
}
