/*
 * Parses the fixed 128-byte header at the front of a flash file into read-only fields. FromStream
 * reads the header block from the stream's current position and hands it to the private
 * constructor, which copies each field out at a fixed offset. Multi-byte numbers are
 * little-endian.
 */
using System;
using System.IO;

namespace DDMPXXXX
{
    class MPXXXXFlashFileHeader
    {
        public readonly byte manufactor_ID;
        public readonly byte hardware_type;
        public readonly byte product_type;
        public readonly byte command_set;
        public readonly byte EEPROM_comp;

        /// <summary>
        /// These arrays have a fixed size and are filled in the constructor; readonly only fixes
        /// the reference, so callers can still change their contents.
        /// </summary>
        public readonly byte[] release = new byte[4];

        public readonly byte record_length;
        public readonly ushort number_of_blocks;
        public readonly ushort MB_crc;
        public readonly ushort PB_crc;
        public readonly byte downloading_mb;
        public readonly byte downloading_pb;
        public readonly byte appl_compability;
        
        public readonly byte[] file_id = new byte[18];
        public readonly byte[] file_stamp = new byte[6];
        public readonly byte[] pb_release = new byte[4];

        private readonly byte[] dummy = new byte[81];

        private MPXXXXFlashFileHeader(byte[] headerData)
        {
            manufactor_ID = headerData[0];
            hardware_type = headerData[1];
            product_type = headerData[2];
            command_set = headerData[3];
            EEPROM_comp = headerData[4];
            
            Array.Copy(headerData, 5, release, 0, 4);

            record_length = headerData[9];
            // The low byte comes first, so bytes 0x34 then 0x12 give 0x1234.
            number_of_blocks = (ushort)(headerData[10] + headerData[11] * 0x100);
            MB_crc = (ushort)(headerData[12] + headerData[13] * 0x100);
            PB_crc = (ushort)(headerData[14] + headerData[15] * 0x100);

            Array.Copy(headerData, 16, file_id, 0, 18);
            Array.Copy(headerData, 34, file_stamp, 0, 6);
            downloading_mb = headerData[40];
            downloading_pb = headerData[41];
            appl_compability = headerData[42];

            Array.Copy(headerData, 43, pb_release, 0, 4);

            // Offsets 47 through 127 fill out the rest of the 128 bytes and are kept only in this
            // private field.
            Array.Copy(headerData, 47, dummy, 0, 81);
        }

        public static MPXXXXFlashFileHeader FromStream(Stream stream)
        {
            byte[] header = new byte[128];
            // This advances the stream by up to 128 bytes, and any positions the read leaves
            // unfilled stay zero before parsing.
            stream.Read(header, 0, 128);
            return new MPXXXXFlashFileHeader(header);
        }
    }
}
