using System;
using System.IO;
using Xunit;

// Tests share Console, the working directory and the stand-in device.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WinusbDevice.Tests
{
    /// <summary>
    /// Runs the program's start with scripted console input, in a fresh working directory.
    /// </summary>
    internal static class Program
    {
        public const string Duo = @"\\?\usb#vid_1721&pid_061a#6&1a2b3c4d&0&1#{88bae032-5a81-49f0-bc3d-a4ff138216d6}";
        public const string S1 = @"\\?\usb#vid_1721&pid_0610#6&2b3c4d5e&0&2#{88bae032-5a81-49f0-bc3d-a4ff138216d6}";
        public const string S2 = @"\\?\usb#vid_1721&pid_061c#6&3c4d5e6f&0&3#{88bae032-5a81-49f0-bc3d-a4ff138216d6}";
        public const string Fx2 = @"\\?\usb#vid_04b4&pid_8613#5&1e2f3a4b&0&4#{88bae032-5a81-49f0-bc3d-a4ff138216d6}";

        public static string Run(string devices, string input, params string[] args)
        {
            Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
            return RunHere(devices, input, args);
        }

        // Runs in the current working directory, so files from an earlier run stay at hand.
        public static string RunHere(string devices, string input, params string[] args)
        {
            TextReader stdin = Console.In;
            TextWriter stdout = Console.Out;
            StringWriter output = new StringWriter();
            Environment.SetEnvironmentVariable("WINUSB_DEVICES", devices);
            Console.SetIn(new StringReader(input));
            Console.SetOut(output);
            try
            {
                Module1.Main(args);
            }
            finally
            {
                Console.SetIn(stdin);
                Console.SetOut(stdout);
            }
            return output.ToString();
        }
    }
}
