using Xunit;

namespace WinusbDevice.Tests
{
    public class StartTests
    {
        [Fact]
        public void OneDeviceIsNamedAndItsMenuRunsUntilExit()
        {
            string output = Program.Run(Program.Duo, "4\nSN-0042\n8\n0\n", "-debug");
            Assert.Contains("Device name..................................FDMDUO", output);
            Assert.Contains("Detected Firmware version.....................0.0", output);
            Assert.Contains("Command 20: test Xilinx ID unlock (with encryption) 1", output);
            Assert.Contains("EEPROM serial number.........................\tSN-0042", output);
        }
    }
}
