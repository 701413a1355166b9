/*
 * Tests the M25PE16 flash commands through the menu: program and compare, the identification
 * bytes, a full read dump and a write from a bin file. The constructor writes a 300-byte pattern,
 * i * 5 cut to a byte, to image.bin. The read tests inspect RdM25PE16.dat, the file the read
 * command leaves behind.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace WinusbDevice.Tests
{
    public class FlashTests : ProgramTest
    {
        private static readonly byte[] m_image = Enumerable.Range(0, 300).Select(i => (byte)(i * 5)).ToArray();

        public FlashTests()
        {
            File.WriteAllBytes("image.bin", m_image);
        }

        [Fact]
        public void ProgramWritesReadsAndComparesTheFlash()
        {
            // Menu 11 on the product menu formats, writes, reads and compares; the written and
            // read dat files must match byte for byte.
            string output = Run(Duo, "11\nimage.bin\n0\n");
            Assert.Contains("Compare M25PE16 files........................ OK", output);
            Assert.Equal(File.ReadAllBytes("WrM25PE16.dat"), File.ReadAllBytes("RdM25PE16.dat"));
        }

        [Fact]
        public void IdentificationPrintsTheFiveIdBytes()
        {
            File.WriteAllLines("id.txt", new[] { "20", "80", "15", "10", "00" });
            // Menu 12 writes the five ID bytes to request 0xED, value 0x9F, for menu 15 to print
            // and check.
            string output = Run(Duo, "12\n0\nED\n9F\n00\n00\n00\nid.txt\n15\n0\n", "-debug");
            Assert.Contains("done......\t 20 80 15 10 00", output);
            Assert.Contains("ID OK", output);
        }

        [Fact]
        public void ReadDumpsTheWholeFlash()
        {
            // menu 12 programs three bytes at flash address 0x40 (value 0x0102, index 0x0040)
            File.WriteAllLines("page.txt", new[] { "; first piece of page 0", "C1", "C2", "C3" });
            Run(Duo, "12\n0\nED\n02\n01\n40\n00\npage.txt\n16\n0\n", "-debug");
            byte[] dump = File.ReadAllBytes("RdM25PE16.dat");
            // The dump holds 1048576 bytes. The three programmed bytes sit at 0x40 to 0x42 with
            // unwritten 0xFF on each side, and the ";" line of page.txt is skipped.
            Assert.Equal(1048576, dump.Length);
            Assert.Equal(new byte[] { 0xFF, 0xC1, 0xC2, 0xC3, 0xFF }, dump.Skip(0x3F).Take(5));
        }

        [Fact]
        public void WriteFromABinFileFillsTheFlash()
        {
            string output = Run(Duo, "17\nimage.bin\n16\n0\n", "-debug");
            Assert.Contains("Write disaable", output);
            byte[] dump = File.ReadAllBytes("RdM25PE16.dat");
            Assert.Equal(m_image, dump.Take(300));
            // The byte just past the 300-byte image stays unwritten.
            Assert.Equal(0xFF, dump[300]);
        }
    }
}
