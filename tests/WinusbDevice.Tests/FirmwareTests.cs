/*
 * Tests firmware loading: the iic update and hex RAM commands through the menu, the record
 * loader's joining, gaps and 8192 limit, the iic transfer in both directions, and the hex text
 * parsers. Image and Payload build the test data and the " xNN" text that menu 12 prints for bytes
 * it reads.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace WinusbDevice.Tests
{
    public class FirmwareTests : ProgramTest
    {
        private static byte[] Image(int length)
        {
            // A fixed byte pattern, i * 7 + 3 cut to a byte: i = 0 gives 3, and i = 37 gives 262,
            // stored as 6.
            return Enumerable.Range(0, length).Select(i => (byte)(i * 7 + 3)).ToArray();
        }

        private static string Payload(IEnumerable<byte> bytes)
        {
            // Matches menu 12's read output, so bytes 0x01 and 0xAB give " x01 xAB".
            return string.Concat(bytes.Select(b => " x" + b.ToString("X2")));
        }

        [Fact]
        public void FirmwareUpdateWritesTheIicFileIntoTheEeprom()
        {
            byte[] image = Image(600);
            File.WriteAllBytes("fw.iic", image);
            // menu 12 reads back 8 bytes across the first 512-byte chunk's end (request 0xA9, 0x01FE)
            string output = Run(Duo, "1\nfw.iic\n12\n1\nA9\nFE\n01\n00\n00\n8\n1\n\n0\n", "-debug");
            Assert.Contains("Loading VendAx file.......................... OK", output);
            Assert.Contains(" 100% OK", output);
            // Bytes 510 to 517 straddle the end of the first 512-byte chunk, so the check covers
            // the join of the first two chunks.
            Assert.Contains(Payload(image.Skip(510).Take(8)), output);
            // The second menu 1 gets an empty file name, so nothing is loaded after its prompt.
            Assert.DoesNotContain("Loading firmware", output.Substring(output.LastIndexOf("Select iic file")));
        }

        [Fact]
        public void FirmwareLoadingRamWritesTheHexRecords()
        {
            // Intel HEX records: three data bytes 01 02 03 at address 0x0010, then the end-of-file
            // record.
            File.WriteAllLines("fw.hex", new[] { ":03001000010203E7", ":00000001FF" });
            string output = Run(Duo, "2\nfw.hex\n12\n1\nA0\n10\n00\n00\n00\n3\n0\n", "-debug");
            Assert.Contains("Loading VendAx file.......................... OK", output);
            Assert.Contains(" x01 x02 x03", output);
        }

        [Fact]
        public void LoaderMergesRecordsFlushesAtGapsAndCutsAt8192()
        {
            // The records at 0x0000 and 0x0004 are contiguous, and the one at 0x0010 follows a
            // gap. The one at 0x1FFE crosses 0x2000 and only its first two bytes land, and the one
            // at 0x2004 is not written, so 0x2000 onward reads 0. Checksum fields of 00 and
            // trailing text still load.
            List<string> records = new List<string>
            {
                ":0400000001020304F2", ":02000400AABB00 // merged", ":020010000C0D00",
                ":041FFE001122334400", ":01200400EE00", ":00000001FF",
            };
            using CWinUsbDevice device = Open(Duo);
            Capture("", () => Module1.LoadVendAxToRAM(records, device));
            Assert.Equal(new byte[] { 1, 2, 3, 4, 0xAA, 0xBB, 0 }, Read(device, 0xA0, 0x0000, 0, 7));
            Assert.Equal(new byte[] { 0x0C, 0x0D }, Read(device, 0xA0, 0x0010, 0, 2));
            Assert.Equal(new byte[] { 0x11, 0x22, 0, 0, 0, 0, 0 }, Read(device, 0xA0, 0x1FFE, 0, 7));
            // the controller is released from reset at the end
            Assert.Equal(new byte[] { 0 }, Read(device, 0xA0, 0xE600, 0, 1));
        }

        [Fact]
        public void IicTransferWritesIn512ByteChunksAndDumps8192Bytes()
        {
            // 1300 bytes go in chunks of 512, 512 and 276 from value 0x100. The two bytes after
            // them read 0, so nothing past the file is written.
            byte[] image = Image(1300);
            File.WriteAllBytes("fw.iic", image);
            File.WriteAllBytes("small.iic", new byte[] { 9, 8 });
            File.WriteAllBytes("dump.iic", new byte[0]);
            using CWinUsbDevice device = Open(Duo);
            device.m_ctrlEndPont.SetRequestCode(0xA9);
            device.m_ctrlEndPont.SetValue(0x100);
            Assert.True(Module1.PerformCtlfileTransferFromIICfile("fw.iic", device));
            Assert.Equal(image.Concat(new byte[2]), Read(device, 0xA9, 0x100, 0, 1302));
            device.m_ctrlEndPont.SetRequestCode(0xA9);
            device.m_ctrlEndPont.SetValue(0x2000);
            device.m_ctrlEndPont.SetDirection(0);
            // A file shorter than one chunk is written whole at value 0x2000, with the direction
            // set to out.
            Assert.True(Module1.PerformCtlfileTransferFromIICfile("small.iic", device));
            Assert.Equal(new byte[] { 9, 8 }, Read(device, 0xA9, 0x2000, 0, 2));

            device.m_ctrlEndPont.SetRequestCode(0xA9);
            device.m_ctrlEndPont.SetValue(0);
            device.m_ctrlEndPont.SetDirection(1);
            // With direction 1 the same call reads instead. It fills dump.iic with 8192 bytes from
            // value 0, and the image written earlier appears at offset 0x100.
            Assert.True(Module1.PerformCtlfileTransferFromIICfile("dump.iic", device));
            byte[] dump = File.ReadAllBytes("dump.iic");
            Assert.Equal(8192, dump.Length);
            Assert.Equal(image, dump.Skip(0x100).Take(1300));
        }

        [Fact]
        public void HexTextConversions()
        {
            byte[] buffer = new byte[2];
            // Hex2Bytes returns the byte count. An odd last digit is dropped, and spaces and lower
            // case are accepted. A bad digit gives 0 after earlier bytes were stored, and more
            // bytes than the buffer holds also give 0.
            Assert.Equal(1, Module1.Hex2Bytes("0A1", buffer));
            Assert.Equal(0x0A, buffer[0]);
            Assert.Equal(2, Module1.Hex2Bytes(" 0a1b ", buffer));
            Assert.Equal(new byte[] { 0x0A, 0x1B }, buffer);
            Assert.Equal(0, Module1.Hex2Bytes("7CZZ", buffer));
            Assert.Equal(0x7C, buffer[0]);
            Assert.Equal(0, Module1.Hex2Bytes("112233", buffer));
            // HexToInt accepts digits with or without 0x, and throws when only the prefix is
            // given.
            Assert.Equal(31u, Module1.HexToInt("0x1F"));
            Assert.Equal(255u, Module1.HexToInt("ff"));
            Assert.ThrowsAny<System.Exception>(() => Module1.HexToInt("0x"));
            Assert.Equal(0x0123456789ABCDEFul, Module1.HexToLong("0x0123456789abcdef"));
            // Txt2Long packs the codes of the upper-cased characters, first character highest:
            // "ab" gives 0x4142. Of nine characters, only the last eight remain.
            Assert.Equal(0x4142ul, Module1.Txt2Long("ab"));
            Assert.Equal(0x4243444546474849ul, Module1.Txt2Long("ABCDEFGHI"));
        }
    }
}
