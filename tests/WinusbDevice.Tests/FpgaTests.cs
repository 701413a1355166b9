/*
 * Tests the Xilinx FPGA programming and ID commands: the menu path on S1 and on the DUO, the split
 * of programming into blocks and a tail, and the read, save, encrypt and send steps of the ID
 * commands. SetDuoId builds menu input that writes the ID reply bytes into the device before the
 * command under test runs.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace WinusbDevice.Tests
{
    public class FpgaTests : ProgramTest
    {
        // Menu 12 on the duo: writes the five reply bytes that VRReadXilinxID reads (request 0xE1,
        // index 0xE700, value 0), from id.txt.
        private static string SetDuoId(params string[] reply)
        {
            File.WriteAllLines("id.txt", reply);
            // Value 00 00 and index 00 E7, low byte first, give value 0 and index 0xE700.
            return "12\n0\nE1\n00\n00\n00\nE7\nid.txt\n";
        }

        [Fact]
        public void ProgrammingSendsEveryByteOfTheFileAndThePad()
        {
            File.WriteAllBytes("fpga.bin", new byte[] { 0x11, 0x22, 0x33 });
            // The 4-byte image goes as one tail transfer: request 0xE4, value 4, read back by menu 11.
            string output = Run(S1, "10\nfpga.bin\n11\n1\nE4\n04\n00\n00\n00\n4\n0\n", "-debug");
            Assert.Contains("Reset Xilinx code............................\t0x00", output);
            Assert.Contains(".............................end writing FPGA", output);
            Assert.Contains("Done Xilinx flag.............................\t0x00", output);
            // The three file bytes are followed by the 0xFF pad in the single tail transfer.
            Assert.Contains(" x11 x22 x33 xFF", output);
        }

        [Fact]
        public void ProgrammingGoesIn64ByteBlocksAndATail()
        {
            byte[] image = Enumerable.Range(0, 170).Select(i => (byte)(i + 1)).ToArray();
            File.WriteAllBytes("fpga.bin", image);
            using CWinUsbDevice device = Open(Duo);
            // 170 bytes go as two 64-byte blocks and a tail of 42 bytes plus the pad, all to
            // request 0xE1 at index 0xE400.
            Capture("", () => Assert.True(Module1.VRProgramXilinxFPGA("fpga.bin", device, true)));
            // Blocks go with value 64, so the second stays at 64..127; the 43-byte tail (the last 42
            // bytes and the pad) goes with value 43, over part of it.
            Assert.Equal(image.Skip(128).Append((byte)0xFF), Read(device, 0xE1, 43, 0xE400, 43));
            // Values 86 to 127 still hold bytes 86 to 127 from the second block, since the tail
            // covers only values 43 to 85.
            Assert.Equal(image.Skip(86).Take(42), Read(device, 0xE1, 86, 0xE400, 42));
        }

        [Fact]
        public void IdUnlockReadsSavesAndSendsTheId()
        {
            // Reply bytes 00 8A CE 12 35 read as ID 022B3848D159C246, which menu 18 also writes to
            // fileIDtext.txt.
            string output = Run(Duo, SetDuoId("00", "8A", "CE", "12", "35") + "18\n0\n", "-debug");
            Assert.Contains("ID Xilinx code............................\t0x022B3848D159C246", output);
            Assert.Equal("022B3848D159C246", File.ReadAllText("fileIDtext.txt").Trim());
            // the two words carry the read ones back, with command fields 1 and 0
            Assert.Contains("ID Xilinx txed............................\t0x8ACE12318ACE1230", output);
        }

        [Fact]
        public void EncryptedIdWithALeadingZeroDigitIsSent()
        {
            // This ID encrypts to 000DD118AEE33FF4.
            string output = Run(Duo, SetDuoId("00", "00", "00", "00", "10") + "19\n0\n", "-debug");
            // The ID is printed with all 16 digits, leading zeros included.
            Assert.Contains("ID Xilinx code............................\t0x0000000040000002", output);
            Assert.Contains("ID Xilinx txed............................\t0x", output);
        }

        [Fact]
        public void EncryptedIdIsSavedBeforeItIsSent()
        {
            string output = Run(Duo, SetDuoId("00", "00", "00", "00", "10") + "20\n0\n", "-debug");
            // Menu 20 writes the encrypted form to the file, not the ID as read.
            Assert.Equal("000DD118AEE33FF4", File.ReadAllText("fileIDtext.txt").Trim());
            Assert.Contains("ID Xilinx txed............................\t0x", output);
        }

        [Fact]
        public void ReadAndCompareAreInversesOnTheNonDuoPath()
        {
            using CWinUsbDevice device = Open(S1);
            byte[] echo = { 0xF2 };
            byte[] word = { 0x8A, 0xCE, 0x12, 0x35 };
            // Seeds the device memory with the replies that the non-DUO read and compare look for.
            // VRReadXilinxID then returns the same ID as on the DUO, and the compare succeeds.
            Module1.UsbVendRequest(device, 0xF2, 6, 0, ref echo, 1, 0);
            Module1.UsbVendRequest(device, 0xF2, 7, 0, ref echo, 1, 0);
            Module1.UsbVendRequest(device, 0xFB, 0, 0, ref word, 4, 0);
            Module1.UsbVendRequest(device, 0xF2, 0x1230, 0x8ACE, ref echo, 1, 0);
            Module1.UsbVendRequest(device, 0xF2, 0x1231, 0x8ACE, ref echo, 1, 0);
            string id = null;
            string output = Capture("", () => id = Module1.VRReadXilinxID(device, false, 3));
            Assert.Equal("022B3848D159C246", id);
            output = Capture("", () => Assert.True(Module1.VRCompareXilinxID(device, false, 3, 57, id)));
            Assert.Contains("ID Xilinx txed............................\t0x8ACE12318ACE1230", output);
        }

        [Fact]
        public void EncryptionAndCompareNeedSixteenHexDigits()
        {
            // Fifteen digits give null and an error message; the thirteen digits below make the
            // compare return false.
            string output = Capture("", () => Assert.Null(Module1.XilinxIDencryption("0123456789ABCDE")));
            Assert.Contains("\tError: Xilinx ID length must be 16 hex", output);
            using CWinUsbDevice device = Open(Duo);
            Assert.False(Module1.VRCompareXilinxID(device, true, 3, 57, "DD118AEE33FF4"));
        }
    }
}
