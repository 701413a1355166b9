/*
 * Runs the console tool. It takes the device list from the driver and asks for an index when more
 * than one device is present. It opens that device, names it from its VID and PID, and reads its
 * firmware version. It then reads and runs menu commands until command 0. Main owns the
 * CWinUsbDevice for the whole run and disposes it in finally on every return and exception path.
 * RunCommand catches its own exceptions, so a failing command returns to the menu. An exception in
 * Main itself, such as a non-numeric device index, ends the program.
 */
using System;
using System.IO;
using System.Linq;

static partial class Module1
{
    /// <summary>
    /// Lists the devices, opens the chosen one, names it and reads its firmware version, then runs
    /// the product menu's commands until command 0. "-debug" turns the debug entries on.
    /// </summary>
    internal static unsafe void Main(string[] args)
    {
        // Only an exact first argument "-debug" turns the debug entries on; any other or further
        // argument is ignored.
        bool enDebug = args.Length > 0 && args[0] == "-debug";
        // Filled by one of the two firmware-version readers below, then handed unchanged to every
        // command.
        byte[] fwVersion = new byte[2];
        // Stays "" for the whole run; RunCommand passes it on as the path argument of the flash
        // and Xilinx ID helpers.
        string FWFilePath = "";
        int nCmds = 0;
        // Stays 0 when only one device is listed, so a single device is opened without a prompt.
        int deviceSelected = 0;
        WinusbDevice.CWinUsbDevice usbDevice = new WinusbDevice.CWinUsbDevice();
        try
        {
            // A failed list or zero devices ends Main here, before anything is opened; finally
            // still disposes the device object.
            if (usbDevice.InitializeDevicesList() != 0 || usbDevice.GetConnectedDevices() == 0)
            {
                Console.WriteLine("No usb device connected......................");
                return;
            }
            // Called before the chosen entry's VID and PID are read from m_deviceInfo below.
            usbDevice.GetVidPidFromPaths();
            int devices = usbDevice.GetConnectedDevices();
            if (devices > 1)
            {
                Console.WriteLine(string.Concat("Insert device from 0 to ", (devices - 1).ToString(), " to use: "));
                for (int index = 0; index < devices; index++)
                {
                    Console.WriteLine(string.Concat("\t Device ", index.ToString(), ": ", usbDevice.Get_DevicePath(index)));
                }
                // Asks again until the index lies in 0..devices-1. Convert.ToInt32 gives 0 for the
                // null line at end of input. It throws FormatException for text such as "x", which
                // the catch below reports before Main returns.
                do
                {
                    Console.Write("\t");
                    deviceSelected = Convert.ToInt32(Console.ReadLine());
                    if (deviceSelected < 0 || deviceSelected >= devices)
                    {
                        Console.WriteLine("\tError: Device value out of range");
                    }
                } while (deviceSelected < 0 || deviceSelected >= devices);
            }
            // The selected index is passed by address. A nonzero code from Open, such as for an
            // index past the list, or a device not reported as initialized, ends Main.
            if (usbDevice.InitializeUsbDevice(deviceSelected) != 0 || !usbDevice.IsUsbDeviceInitialized(&deviceSelected))
            {
                Console.WriteLine("Usb device initialization failed.............");
                return;
            }
            // Both IDs are cut to 16 bits; they drive the name lookup, the version reader and the
            // choice of menu.
            ushort vid = (ushort)usbDevice.m_deviceInfo[deviceSelected].m_wusbVid;
            ushort pid = (ushort)usbDevice.m_deviceInfo[deviceSelected].m_wusbPid;
            string devString = ELADdeviceCoding(vid, pid);
            // "EndMain" from ELADdeviceCoding ends the program without entering the command loop.
            if (devString == "EndMain")
            {
                return;
            }
            Console.WriteLine(string.Concat("Device name..................................", devString));
            // Only the exact name "FDMDUO" sets this; it selects the DUO variants of the type and
            // Xilinx commands.
            bool isFwDuo = devString == "FDMDUO";
            // VID 0x04B4 selects the IIC version reader here and the firmware-update menu in the
            // loop. Every other VID uses the vendor-request reader and the product menu chosen by
            // PID.
            if (vid == 0x04B4)
            {
                GetUsbFwVersionFromIIC_H(fwVersion);
            }
            else
            {
                VRGetUsbFwVersion(fwVersion, usbDevice);
            }
            int command;
            do
            {
                // The command is read before it runs. Entering 0 passes 0 to RunCommand, which
                // matches no case, and then the loop ends. nCmds is passed by address on every
                // pass.
                command = vid == 0x04B4 ? ConsoleCommandCodingForFwUpdate(&nCmds) : ConsoleCommandCoding(pid, &nCmds, enDebug);
                RunCommand(command, usbDevice, fwVersion, devString, isFwDuo, FWFilePath);
            } while (command != 0);
        }
        catch (Exception ex)
        {
            Console.WriteLine("");
            Console.WriteLine("Main() => Exception: {0}", ex.Message);
            Console.WriteLine("");
        }
        finally
        {
            // Closes the device and frees its native memory on every exit, including the early
            // returns above.
            usbDevice.Dispose();
        }
    }

    /// <summary>
    /// Runs one common command code. A step that fails ends the command.
    /// </summary>
    internal static unsafe void RunCommand(int command, WinusbDevice.CWinUsbDevice usbDevice, byte[] fwVersion, string devString, bool isFwDuo, string FWFilePath)
    {
        string fileName;
        string id;
        try
        {
            // Codes without a case, such as 0 or 7, do nothing. Each case stops at the first step
            // that returns false or, where a file is asked for, at an empty name.
            switch (command)
            {
                case 1:
                    // Loads the VendAx loader into RAM first; the iic file is written only when
                    // CheckEEpromEnabled then succeeds.
                    fileName = SelectFile("iic Files (*.iic)|*.iic|All Files (*.*)|*.*|", "Select iic file for firmware update");
                    if (fileName != "")
                    {
                        LoadVendAxToRAM(GetVendAx(), usbDevice);
                        if (CheckEEpromEnabled(usbDevice))
                        {
                            PerformCtlfileTransferFromIICfile(fileName, usbDevice);
                        }
                    }
                    break;
                case 2:
                    fileName = SelectFile("hex Files (*.hex)|*.hex|All Files (*.*)|*.*|", "Select hex file to load into RAM");
                    if (fileName != "")
                    {
                        // Every line of the chosen hex file goes to the same loader as case 1,
                        // without the eeprom steps.
                        LoadVendAxToRAM(File.ReadAllLines(fileName).ToList(), usbDevice);
                    }
                    break;
                case 3:
                    VRWriteEEPROMreset(usbDevice, fwVersion, devString);
                    break;
                case 4:
                    VRWriteEEPROMserialNumber(usbDevice, fwVersion, "", devString);
                    break;
                case 5:
                    VRWriteEEPROMhwVersion(usbDevice, fwVersion, "", devString);
                    break;
                case 6:
                    VRWriteEEPROMfreqOffsets(usbDevice, fwVersion, devString);
                    break;
                // Serial number, then frequency offsets, then the DUO type, each read only after
                // the one before succeeds; type receives the read value and is not used
                // afterwards.
                case 8:
                    if (VRReadEEPROMserialNumber(usbDevice))
                    {
                        Console.WriteLine("");
                        byte type;
                        if (VRReadEEPROMfreqOffsets(usbDevice))
                        {
                            VRReadDUOType(usbDevice, isFwDuo, &type);
                        }
                    }
                    break;
                case 9:
                    VRReadEEPROMAllParams(usbDevice);
                    break;
                case 10:
                    fileName = SelectFile("bin Files (*.bin)|*.bin|All Files (*.*)|*.*|", "Select bin file to program the xilinx");
                    // The && chain keeps the order: the FPGA is reset before programming, and the
                    // done flag is read only after programming succeeds.
                    if (fileName != "" && VRResetXilinx(usbDevice, isFwDuo) && VRProgramXilinxFPGA(fileName, usbDevice, isFwDuo))
                    {
                        VRReadDoneXilinx(usbDevice, isFwDuo);
                    }
                    break;
                case 11:
                    if (VRWriteEEPROMserialNumberPSLS2(usbDevice, fwVersion, devString))
                    {
                        VRReadEEPROMserialNumberPSLS2(usbDevice);
                    }
                    break;
                case 12:
                    VRrequest(usbDevice);
                    break;
                case 13:
                    if (!UnlockEepromForWrite(usbDevice))
                    {
                        Console.WriteLine("\tError unlocking eeprom");
                    }
                    else
                    {
                        // After either an unlock or a lock, a fresh three-byte buffer is passed
                        // for the state dump.
                        DebugEepromState(usbDevice, new byte[3]);
                    }
                    break;
                case 14:
                    if (!LockEepromForWrite(usbDevice))
                    {
                        Console.WriteLine("\tError locking eeprom");
                    }
                    else
                    {
                        DebugEepromState(usbDevice, new byte[3]);
                    }
                    break;
                case 15:
                    // Format, write, read back and compare run in that order, each only after the
                    // previous step succeeded; the compare prints OK or ERROR.
                    if (FormatFileToWriteM25PE16(0, FWFilePath, "") && TestWriteM25PE16(usbDevice, FWFilePath) && TestReadM25PE16(usbDevice, FWFilePath))
                    {
                        Console.WriteLine(CompareDatFiles(FWFilePath) ? "Compare M25PE16 files........................ OK" : "Compare M25PE16 files........................ ERROR");
                    }
                    break;
                case 16:
                    TestM25PE16_read_Identification(usbDevice);
                    break;
                case 17:
                    TestReadM25PE16(usbDevice, FWFilePath);
                    break;
                case 18:
                    if (FormatFileToWriteM25PE16(0, FWFilePath, ""))
                    {
                        TestWriteM25PE16(usbDevice, FWFilePath);
                    }
                    break;
                // Cases 22 to 24 differ only in the ID they send. 22 saves and sends the ID as
                // read, 23 sends its encrypted form without saving, and 24 saves the encrypted
                // form and then sends it. A null ID from the read skips all three.
                case 22:
                    id = VRReadXilinxID(usbDevice, isFwDuo, 3);
                    if (id != null && SalvaFileTempID(id, FWFilePath))
                    {
                        VRCompareXilinxID(usbDevice, isFwDuo, 3, 57, id);
                    }
                    break;
                case 23:
                    id = VRReadXilinxID(usbDevice, isFwDuo, 3);
                    if (id != null)
                    {
                        VRCompareXilinxID(usbDevice, isFwDuo, 3, 57, XilinxIDencryption(id));
                    }
                    break;
                case 24:
                    id = VRReadXilinxID(usbDevice, isFwDuo, 3);
                    if (id != null)
                    {
                        id = XilinxIDencryption(id);
                        if (SalvaFileTempID(id, FWFilePath))
                        {
                            VRCompareXilinxID(usbDevice, isFwDuo, 3, 57, id);
                        }
                    }
                    break;
            }
        }
        catch (Exception ex)
        {
            // The exception is printed and swallowed, so Main's loop goes on to ask for the next
            // command.
            Console.WriteLine("");
            Console.WriteLine("RunCommand() => Exception: {0}", ex.Message);
            Console.WriteLine("");
        }
    }

    /// <summary>
    /// Stands where the Windows file dialog was: prints the title and reads the file name from the
    /// console. An empty line, or the end of input, chooses no file and gives "".
    /// </summary>
    internal static string SelectFile(string filter, string title)
    {
        Console.WriteLine(title);
        Console.Write("\t");
        // The line is returned as typed, without trimming; callers treat only "" as no file, and
        // end of input maps to it.
        return Console.ReadLine() ?? "";
    }
}
