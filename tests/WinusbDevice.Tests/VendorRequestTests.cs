/*
 * Checks vendor requests that take bytes from text files: a manual request sent with a payload and
 * read back, the line rules of the payload reader, and the header check on a request file.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace WinusbDevice.Tests
{
    public class VendorRequestTests : ProgramTest
    {
        [Fact]
        public void ManualRequestWritesAPayloadFileAndReadsItBack()
        {
            File.WriteAllLines("payload.txt", new[] { "0A", "1B", "2C" });
            // The same header entries are given twice, first followed by the payload file and then
            // by a length of 3. The readback prints the three bytes of the file.
            string output = Run(S1, "11\n0\n55\n34\n12\n00\n00\npayload.txt\n11\n1\n55\n34\n12\n00\n00\n3\n0\n", "-debug");
            Assert.Contains("Selected txt file: payload.txt", output);
            Assert.Contains(" x0A x1B x2C", output);
            Assert.DoesNotContain("VRrequest transfert failed", output);
        }

        [Fact]
        public void PayloadFilesSkipEmptyAndCommentLines()
        {
            // Empty lines and ; lines are skipped, lower case is accepted, and 2C3D yields only
            // 0x2C, so each line gives one byte.
            File.WriteAllLines("bytes.txt", new[] { "0A", "", "; comment", "1b", "2C3D" });
            List<byte> bytes = null;
            Capture("bytes.txt\n", () => bytes = Module1.GetByteFromTxtFile());
            Assert.Equal(new byte[] { 0x0A, 0x1B, 0x2C }, bytes);
            string output = Capture("\n", () => bytes = Module1.GetByteFromTxtFile());
            Assert.Empty(bytes);
            Assert.Contains("txt File selected in null", output);
        }

        [Fact]
        public void RequestFileNeedsItsSevenByteHeader()
        {
            // Six lines are one short of the header, so the request returns false.
            File.WriteAllLines("request.txt", new[] { "00", "55", "00", "00", "00", "00" });
            using CWinUsbDevice device = Open(S1);
            string output = Capture("request.txt\n", () => Assert.False(Module1.VRrequestFromTxtFile(device)));
            Assert.Contains("...........................error VR header size", output);
        }
    }
}
