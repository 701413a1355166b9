using Xunit;

namespace WinusbDevice.Tests
{
    public class EepromTests : ProgramTest
    {
        [Fact]
        public void FrequencyOffsetsAreWrittenAndANonNumericEntryWritesNothing()
        {
            string output = Run(Duo, "6\n-1500\n2300\n6\n12x\n8\n0\n");
            Assert.Contains("VRWriteEEPROMfreqOffsets() => Exception:", output);
            Assert.Contains("offset n°1............................. -1500", output);
            Assert.Contains("offset n°2............................. 2300", output);
        }
    }
}
