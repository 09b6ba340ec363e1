/*
 * Computes CRC-32 checksums of byte arrays using a 256-entry lookup table that is built once and
 * shared by all instances, so each byte costs one table lookup.
 */
using System;

namespace CALBETEC.Mercury.Common.Validation
{
    /// <summary>
    /// The standard CRC-32 (IEEE 802.3, reflected polynomial 0xEDB88320, as zip and PNG use).
    /// </summary>
    public class CRC32
    {
        private static readonly UInt32[] _table = BuildTable();

        public CRC32()
        {
        }

        public UInt32 Compute(byte[] data)
        {
            UInt32 crc = 0xFFFFFFFF;
            foreach (byte b in data)
            {
                crc = _table[(crc ^ b) & 0xFF] ^ (crc >> 8);
            }
            // This is the final complement of the preset 0xFFFFFFFF: an empty array gives 0, and
            // ASCII "123456789" gives the standard check value 0xCBF43926.
            return ~crc;
        }

        private static UInt32[] BuildTable()
        {
            UInt32[] table = new UInt32[256];
            for (UInt32 i = 0; i < 256; i++)
            {
                UInt32 c = i;
                for (int k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                }
                table[i] = c;
            }
            return table;
        }
    }
}
