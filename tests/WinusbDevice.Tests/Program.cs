using System;
using System.IO;
using Xunit;

// Tests share Console, the working directory and the stand-in device.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WinusbDevice.Tests
{
    /// <summary>
    /// Each test runs in a fresh working directory, where the program writes its files.
    /// </summary>
    public abstract class ProgramTest : IDisposable
    {
        protected const string Duo = @"\\?\usb#vid_1721&pid_061a#6&1a2b3c4d&0&1#{88bae032-5a81-49f0-bc3d-a4ff138216d6}";
        protected const string S1 = @"\\?\usb#vid_1721&pid_0610#6&2b3c4d5e&0&2#{88bae032-5a81-49f0-bc3d-a4ff138216d6}";
        protected const string S2 = @"\\?\usb#vid_1721&pid_061c#6&3c4d5e6f&0&3#{88bae032-5a81-49f0-bc3d-a4ff138216d6}";
        protected const string Fx2 = @"\\?\usb#vid_04b4&pid_8613#5&1e2f3a4b&0&4#{88bae032-5a81-49f0-bc3d-a4ff138216d6}";

        private readonly string m_previous = Directory.GetCurrentDirectory();

        private readonly string m_directory = Directory.CreateTempSubdirectory().FullName;

        protected ProgramTest()
        {
            Directory.SetCurrentDirectory(this.m_directory);
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(this.m_previous);
            Directory.Delete(this.m_directory, true);
        }

        // The start, with these devices, arguments and console input; returns what it printed.
        protected static string Run(string devices, string input, params string[] args)
        {
            Environment.SetEnvironmentVariable("WINUSB_DEVICES", devices);
            return Capture(input, () => Module1.Main(args));
        }

        protected static string Capture(string input, Action action)
        {
            TextReader stdin = Console.In;
            TextWriter stdout = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetIn(new StringReader(input));
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                Console.SetIn(stdin);
                Console.SetOut(stdout);
            }
            return output.ToString();
        }

        // Opens the first device of the list, as the start does.
        protected static CWinUsbDevice Open(string devices)
        {
            Environment.SetEnvironmentVariable("WINUSB_DEVICES", devices);
            CWinUsbDevice device = new CWinUsbDevice();
            device.InitializeDevicesList();
            device.InitializeUsbDevice(0);
            return device;
        }

        // What the device holds for a request, read through the program's own vendor request.
        protected static byte[] Read(CWinUsbDevice device, byte request, ushort value, ushort index, ushort length)
        {
            byte[] data = new byte[length];
            Assert.True(Module1.UsbVendRequest(device, request, value, index, ref data, length, 1));
            return data;
        }
    }
}
