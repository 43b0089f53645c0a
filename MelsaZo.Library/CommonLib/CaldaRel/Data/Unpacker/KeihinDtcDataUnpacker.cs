/*
 * Decodes Keihin-style DTC buffers by calling the base class's four-argument Unpack with 3, 0 and
 * 2. The constructors only forward a stream and file name, a database path, or an open LorbefenDB.
 */
using CaldaRel.Data.Unpacker;
using CaldaRel.Database;
using System;
using System.IO;

namespace CommonLib.CaldaRel.Data.Unpacker
{
    /// <summary>
    /// 京濱 DTC 資料解析器
    /// </summary>
    public class KeihinDtcDataUnpacker : DtcDataUnpacker
    {
        public KeihinDtcDataUnpacker(Stream stream, String fileName) : base(stream, fileName) { }
        public KeihinDtcDataUnpacker(String dtcLorbefenDbPath) : base(dtcLorbefenDbPath) { }
        public KeihinDtcDataUnpacker(LorbefenDB dtcDB) : base(dtcDB) { }

        public override bool Unpack(byte[] datas)
        {
            return this.Unpack(datas, 3, 0, 2);
        }
    }
}
