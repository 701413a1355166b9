using System.IO;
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
            return "12\n0\nE1\n00\n00\n00\nE7\nid.txt\n";
        }

        [Fact]
        public void ProgrammingSendsEveryByteOfTheFileAndThePad()
        {
            File.WriteAllBytes("fpga.bin", new byte[] { 0x11, 0x22, 0x33 });
            // The 4-byte image goes as one tail transfer: request 0xE4, value 4, read back by menu 11.
            string output = Run(S1, "10\nfpga.bin\n11\n1\nE4\n04\n00\n00\n00\n4\n0\n", "-debug");
            Assert.Contains(".............................end writing FPGA", output);
            Assert.Contains(" x11 x22 x33 xFF", output);
        }

        [Fact]
        public void EncryptedIdWithALeadingZeroDigitIsSent()
        {
            // This ID encrypts to 000DD118AEE33FF4.
            string output = Run(Duo, SetDuoId("00", "00", "00", "00", "10") + "19\n0\n", "-debug");
            Assert.Contains("ID Xilinx code............................\t0x0000000040000002", output);
            Assert.Contains("ID Xilinx txed............................\t0x", output);
        }
    }
}
