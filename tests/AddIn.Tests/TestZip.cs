/*
 * Builds the zip by hand. Each entry's local header and data go straight to the file, while its
 * central directory record is gathered in a memory stream. That stream is appended after the last
 * entry and followed by the end record, which points back to it. WriteCommon writes the header
 * fields both records share, and Crc32 gives each entry's checksum.
 */
using System.IO;
using System.IO.Compression;
using System.Text;

namespace AddIn.Tests
{
    /// <summary>
    /// Writes a zip (an .mph) whose entries are deflated or stored, as the simulation program's
    /// files come.
    /// </summary>
    public static class TestZip
    {
        public static void Write(string path, params (string name, string text, bool stored)[] entries)
        {
            using (var output = new BinaryWriter(File.Create(path)))
            using (var directory = new MemoryStream())
            using (var central = new BinaryWriter(directory))
            {
                foreach (var entry in entries)
                {
                    byte[] data = Encoding.UTF8.GetBytes(entry.text);
                    byte[] packed = data;
                    if (!entry.stored)
                    {
                        var buffer = new MemoryStream();
                        using (var deflate = new DeflateStream(buffer, CompressionMode.Compress))
                        {
                            deflate.Write(data, 0, data.Length);
                        }
                        // The deflate stream is disposed first so it flushes its last block;
                        // DeflateStream writes raw deflate data, which is what zip method 8
                        // expects.
                        packed = buffer.ToArray();
                    }
                    byte[] name = Encoding.ASCII.GetBytes(entry.name);
                    // Taken before the local header is written, so the central record can point at
                    // where this entry starts.
                    uint offset = (uint)output.BaseStream.Position;
                    // The checksum covers the uncompressed bytes, while the size fields get both
                    // the packed and the original length.
                    uint crc = Crc32(data);
                    ushort method = (ushort)(entry.stored ? 0 : 8);
                    output.Write(0x04034b50u);
                    WriteCommon(output, method, crc, packed.Length, data.Length, name.Length);
                    output.Write(name);
                    output.Write(packed);
                    central.Write(0x02014b50u);
                    central.Write((ushort)20);
                    WriteCommon(central, method, crc, packed.Length, data.Length, name.Length);
                    // The ten zero bytes fill the comment length, disk number, and internal and
                    // external attributes.
                    central.Write(new byte[10]);
                    central.Write(offset);
                    central.Write(name);
                }
                uint start = (uint)output.BaseStream.Position;
                output.Write(directory.ToArray());
                output.Write(0x06054b50u);
                // Zero for both this disk's number and the number of the disk that holds the
                // directory.
                output.Write(0u);
                output.Write((ushort)entries.Length);
                output.Write((ushort)entries.Length);
                output.Write((uint)directory.Length);
                output.Write(start);
                output.Write((ushort)0);
            }
        }

        private static void WriteCommon(BinaryWriter w, ushort method, uint crc, int packed, int size, int nameLength)
        {
            w.Write((ushort)20);
            w.Write((ushort)0);
            w.Write(method);
            w.Write(0u);
            w.Write(crc);
            w.Write((uint)packed);
            w.Write((uint)size);
            w.Write((ushort)nameLength);
            w.Write((ushort)0);
        }

        private static uint Crc32(byte[] data)
        {
            // Reflected CRC-32 computed bit by bit without a table; empty data skips the loop and
            // gives ~0xffffffff, which is 0.
            uint crc = 0xffffffff;
            foreach (byte b in data)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xedb88320 : crc >> 1;
                }
            }
            return ~crc;
        }
    }
}
