using System.IO;
using Xunit;

namespace WinusbDevice.Tests
{
    public class StartTests : ProgramTest
    {
        [Fact]
        public void OneDeviceIsNamedAndItsMenuRunsUntilExit()
        {
            string output = Run(Duo, "0\n", "-debug");
            Assert.Contains("EVRIVEX usb device selected", output);
            Assert.Contains("Device name..................................FDMDUO", output);
            Assert.Contains("Detected Firmware version.....................0.0", output);
            Assert.Contains("Insert command from 0 to 20 to do:", output);
        }

        [Fact]
        public void Fdms1WithoutDebugRunsItsListedCommand10()
        {
            File.WriteAllBytes("fpga.bin", new byte[] { 1, 2 });
            string output = Run(S1, "10\nfpga.bin\n0\n");
            Assert.Contains("Insert command from 0 to 10 to do:", output);
            Assert.DoesNotContain("out of range", output);
            Assert.Contains(".............................end writing FPGA", output);
        }
    }
}
