/*
 * Tests the EEPROM commands end to end. Run feeds console lines to the program for a given device
 * and returns its output. Open, Capture and Read drive a device directly and read back bytes by
 * request, value, index and length. Each test writes through a menu command or a Module1 method,
 * then checks the printed text or the bytes left in the device. The lock checks rely on the byte
 * at request 0xE6, value 0x4000, index 0x151 reading 0xAA after any write that unlocked the
 * eeprom.
 */
using System;
using System.IO;
using Xunit;

namespace WinusbDevice.Tests
{
    public class EepromTests : ProgramTest
    {
        // menu 12 on a debug menu: reads length bytes of request 0xE6 at 0x4000, index 0x151,
        // where the unlock key goes and the lock writes 0xAA
        private const string ReadLockState = "12\n1\nE6\n00\n40\n51\n01\n1\n";

        [Fact]
        public void ResetClearsTheParameterArea()
        {
            // Writes serial "AB", resets, then dumps all parameters. The zero row and the absence
            // of " 41 42 ", the hex of "AB", show that the reset cleared the serial.
            string output = Run(Duo, "4\nAB\n3\n9\n0\n");
            Assert.Contains("EEPROM reset done", output);
            Assert.Contains("\t.......  00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00" + Environment.NewLine, output);
            Assert.DoesNotContain(" 41 42 ", output);
        }

        [Fact]
        public void SerialNumberIsWrittenAndRead()
        {
            string output = Run(S1, "4\nSN-0042\n8\n0\n");
            Assert.Contains("EEPROM serial number writing done", output);
            // The printed serial carries its terminating NUL character.
            Assert.Contains("EEPROM serial number.........................\tSN-0042\0", output);
        }

        [Fact]
        public void HardwareVersionIsWrittenAt404C()
        {
            // Menu 12 takes direction, request, then value and index with the low byte first. So
            // 4C 40 is value 0x404C and 51 01 is index 0x151, and it reads the two bytes that menu
            // 5 wrote for major 1 and minor 2.
            string output = Run(S2, "5\n1\n2\n12\n1\nA2\n4C\n40\n51\n01\n2\n0\n", "-debug");
            Assert.Contains("EEPROM hw version writing done", output);
            Assert.Contains(" x01 x02", output);
        }

        [Fact]
        public void FrequencyOffsetsAreWrittenAndANonNumericEntryWritesNothing()
        {
            // The second menu 6 stops at "12x" with a caught exception. Menu 8 still shows -1500
            // and 2300, so the failed entry wrote no offset.
            string output = Run(Duo, "6\n-1500\n2300\n6\n12x\n8\n0\n");
            Assert.Contains("VRWriteEEPROMfreqOffsets() => Exception:", output);
            Assert.Contains("offset n°1............................. -1500", output);
            Assert.Contains("offset n°2............................. 2300", output);
        }

        [Fact]
        public void ReadConfigurationShowsSerialOffsetsAndDuoType()
        {
            // Menu 12 writes the three bytes of type.txt to request 0xE1, value 0, index 0xFD00;
            // menu 8 then reports DUO type 5.
            File.WriteAllLines("type.txt", new[] { "00", "35", "00" });
            string output = Run(Duo, "12\n0\nE1\n00\n00\n00\nFD\ntype.txt\n8\n0\n", "-debug");
            Assert.Contains("EEPROM serial number.........................\t", output);
            Assert.Contains("EEPROM frequency offset reading done", output);
            Assert.Contains("FDM DUO type ....... ........................\t5", output);
        }

        [Fact]
        public void EepromBytesEndWithTheHardwareVersion()
        {
            string output = Run(Duo, "5\n1\n2\n9\n0\n");
            Assert.Contains("EEPROM read all params done", output);
            // The hardware version from menu 5, major 1 and minor 2, ends the parameter dump.
            Assert.Contains("\t.......  00 00 00 00 00 00 00 00 00 00 00 00 01 02" + Environment.NewLine, output);
        }

        [Fact]
        public void Psls2TestWritesAndReadsItsSerial()
        {
            string output = Run(S2, "11\n0\n");
            Assert.Contains("PSLS2 EEPROM serial number write OK", output);
            Assert.Contains("\t.......  50 53 4C 53 32 5F 31 5F 31 00", output);
            Assert.Contains("PSLS2 EEPROM read all OK", output);
        }

        [Fact]
        public void ManualUnlockWritesTheKeyAndLockWritesTheLockByte()
        {
            // serial "Z" gives 0x36 as the first key byte
            string output = Run(Duo, "4\nZ\n13\n" + ReadLockState + "14\n" + ReadLockState + "0\n", "-debug");
            // Menu 13 reports unlocked status 0, and the first lock-state read shows the key byte
            // 0x36. A later read, after menu 14, shows 0xAA.
            Assert.Contains("\tUnLocked status => 0", output);
            int unlocked = output.IndexOf(" x36");
            Assert.True(unlocked > 0);
            Assert.True(output.IndexOf(" xAA", unlocked) > unlocked);
        }

        /// <summary>
        /// The major version is the first byte of fwVersion. FDMS1 below major 2 writes the serial
        /// with the lock byte left at 0, while FDMS1 major 2 and FDMDUO unlock first and end with
        /// 0xAA.
        /// </summary>
        [Theory]
        [InlineData("FDMS1", 1, 0x00)]
        [InlineData("FDMS1", 2, 0xAA)]
        [InlineData("FDMDUO", 0, 0xAA)]
        public void OnlyAnOldFdms1WritesWithoutUnlockingAndEveryUnlockIsRelocked(string devString, byte major, byte lockByte)
        {
            using CWinUsbDevice device = Open(S1);
            Capture("", () => Assert.True(Module1.VRWriteEEPROMserialNumber(device, new byte[] { major, 0 }, "SN", devString)));
            Assert.Equal(new byte[] { (byte)'S', (byte)'N' }, Read(device, 0xA2, 0x4000, 0x151, 2));
            Assert.Equal(lockByte, Read(device, 0xE6, 0x4000, 0x151, 1)[0]);
        }

        [Fact]
        public void AFailedWriteRelocksAndAFailedUnlockWritesNothing()
        {
            using CWinUsbDevice device = Open(Duo);
            // A non-numeric hw version makes the write fail yet still leaves the lock byte at
            // 0xAA. On a device never opened, the unlock fails before any version prompt is
            // printed.
            string output = Capture("7x\n", () => Assert.False(Module1.VRWriteEEPROMhwVersion(device, new byte[2], "", "FDMDUO")));
            Assert.Contains("VRWriteEEPROMhwVersion() => Exception:", output);
            Assert.Equal(0xAA, Read(device, 0xE6, 0x4000, 0x151, 1)[0]);

            using CWinUsbDevice closed = new CWinUsbDevice();
            output = Capture("1\n2\n", () => Assert.False(Module1.VRWriteEEPROMhwVersion(closed, new byte[] { 2, 0 }, "", "FDMS1")));
            Assert.Contains("\tError unlocking eeprom", output);
            Assert.DoesNotContain("Insert EEPROM hw major version", output);
        }
    }
}
