/*
 * Runs the program's start with a list of devices and scripted console input, then checks the
 * device it names, the menu range it offers and the command it runs before the input 0 exits. Menu
 * calls the two menu readers directly to fix which entry each product id and debug flag maps to.
 * The last test parses device paths into type, ids and port.
 */
using System;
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
        public void TwoDevicesAskWhichOneToOpen()
        {
            // Devices are numbered from 0, so 2 is rejected as out of range, 1 then opens S2,
            // named FDMS2_25, and 0 ends its menu.
            string output = Run(S1 + ";" + S2, "2\n1\n0\n");
            Assert.Contains("\t Device 1: " + S2, output);
            Assert.Contains("\tError: Device value out of range", output);
            Assert.Contains("Device name..................................FDMS2_25", output);
        }

        [Fact]
        public void NoDeviceOrAnUnknownOneEndsTheProgram()
        {
            // An empty list prints exactly that one line and no menu.
            Assert.Equal("No usb device connected......................" + Environment.NewLine, Run("", "1\n"));
            string output = Run(@"\\?\usb#vid_8087&pid_0024#5&1#{88bae032-5a81-49f0-bc3d-a4ff138216d6}", "1\n");
            Assert.Contains("Unrecognised usb device", output);
            Assert.DoesNotContain("Insert command", output);
        }

        [Fact]
        public void ControllerWithoutEepromGetsTheFirmwareUpdateMenu()
        {
            string output = Run(Fx2, "2\n0\n", "-debug");
            Assert.Contains("Device name..................................Cypress  EZ-USB FX2LP - EEPROM missing", output);
            Assert.DoesNotContain("Detected Firmware version", output);
            Assert.Contains("Insert command from 0 to 2 to do:", output);
            // entry 2 runs the common code 8, read all configuration values
            Assert.Contains("No FDM DUO device", output);
        }

        [Fact]
        public void Fdms1WithoutDebugRunsItsListedCommand10()
        {
            // A two-byte image is enough for the write to finish. Without -debug the menu stops at
            // 10, so 10 is taken on the first try.
            File.WriteAllBytes("fpga.bin", new byte[] { 1, 2 });
            string output = Run(S1, "10\nfpga.bin\n0\n");
            Assert.Contains("Insert command from 0 to 10 to do:", output);
            Assert.DoesNotContain("out of range", output);
            Assert.Contains(".............................end writing FPGA", output);
        }

        /// <summary>
        /// Unsafe because both menu readers report through an int pointer; count is discarded and
        /// only the returned command is checked. Product id 0x8613 picks the firmware update menu.
        /// </summary>
        private static unsafe int Menu(ushort pid, bool debug, string input)
        {
            int command = 0;
            Capture(input, () =>
            {
                int count;
                command = pid == 0x8613 ? Module1.ConsoleCommandCodingForFwUpdate(&count) : Module1.ConsoleCommandCoding(pid, &count, debug);
            });
            return command;
        }

        /// <summary>
        /// The rows trace each rule. For 0x0610, debug maps 11 to 12, while without debug 11 is
        /// outside 0 to 10, so the next line, 9, is taken. 0x061A without debug maps 11 to 15 and
        /// rejects 12. The input x gives -1, an unknown id gives 0, and the firmware menu maps 2 to
        /// 8 but rejects 3.
        /// </summary>
        [Theory]
        [InlineData(0x0610, true, "11\n", 12)]
        [InlineData(0x0610, true, "13\n", 14)]
        [InlineData(0x0610, false, "11\n9\n", 9)]
        [InlineData(0x061A, false, "11\n", 15)]
        [InlineData(0x061A, false, "12\n0\n", 0)]
        [InlineData(0x061A, true, "15\n", 16)]
        [InlineData(0x061A, true, "18\n", 22)]
        [InlineData(0x061A, true, "20\n", 24)]
        [InlineData(0x061C, true, "14\n", 14)]
        [InlineData(0x061C, false, "12\n3\n", 3)]
        [InlineData(0x061C, false, "x\n", -1)]
        [InlineData(0x0999, true, "5\n", 0)]
        [InlineData(0x8613, false, "2\n", 8)]
        [InlineData(0x8613, false, "3\n1\n", 1)]
        public void MenusKeepTheirRangesAndMapOntoCommonCodes(int pid, bool debug, string input, int command)
        {
            Assert.Equal(command, Menu((ushort)pid, debug, input));
        }

        [Fact]
        public void DevicePathsGiveTypeIdsAndPortAndTheListIsClamped()
        {
            // The upper-case USB, VID_ and PID_ keep the type as written but leave both ids at 0.
            string upper = @"\\?\USB#VID_1721&PID_0610#7#{88bae032-5a81-49f0-bc3d-a4ff138216d6}";
            string intel = @"\\?\usb#vid_8087&pid_0024#8#{88bae032-5a81-49f0-bc3d-a4ff138216d6}";
            Environment.SetEnvironmentVariable("WINUSB_DEVICES", string.Join(";", Duo, upper, intel));
            using CWinUsbDevice device = new CWinUsbDevice();
            Assert.Equal("", device.Get_DevicePath(0));
            Assert.Equal(0u, device.InitializeDevicesList());
            Assert.Equal(0u, device.GetVidPidFromPaths());
            Assert.Equal(3, device.GetConnectedDevices());
            CWinUsbDeviceInformation duo = device.m_deviceInfo[0];
            Assert.Equal(("usb", 0x1721, 0x061A, "6&1a2b3c4d&0&1"), (duo.m_wusbType, (int)duo.m_wusbVid, (int)duo.m_wusbPid, duo.m_wusbPort));
            Assert.Equal(("USB", 0, 0), (device.m_deviceInfo[1].m_wusbType, (int)device.m_deviceInfo[1].m_wusbVid, (int)device.m_deviceInfo[1].m_wusbPid));
            Assert.Equal(0x8087, (ushort)device.m_deviceInfo[2].m_wusbVid);
            // Indexes out of range are clamped: -1 gives the first path and 9 the last of three.
            Assert.Equal(Duo, device.Get_DevicePath(-1));
            Assert.Equal(intel, device.Get_DevicePath(9));
            // Reloading an empty list succeeds and empties it, so lookups give an empty string
            // again.
            Environment.SetEnvironmentVariable("WINUSB_DEVICES", "");
            Assert.Equal(0u, device.InitializeDevicesList());
            Assert.Equal("", device.Get_DevicePath(0));
        }
    }
}
