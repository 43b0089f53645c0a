/*
 * Decodes DTC buffers by passing them to the base class's four-argument Unpack with 4, 0 and 2.
 * The constructors only forward their stream, path or database to the base.
 */
using CaldaRel.Data.Unpacker;
using System;
using System.IO;
using CaldaRel.Database;

namespace CommonLib.CaldaRel.Data.Unpacker
{
    public class U69DtcDataUnpacker : DtcDataUnpacker
    {
        public U69DtcDataUnpacker(Stream stream, String fileName) : base(stream, fileName) { }
        public U69DtcDataUnpacker(String dtcLorbefenDbPath) : base(dtcLorbefenDbPath) { }
        public U69DtcDataUnpacker(LorbefenDB dtcDB) : base(dtcDB) { }
        public override bool Unpack(byte[] datas)
        {
            return this.Unpack(datas, 4, 0, 2);
        }
    }
}
