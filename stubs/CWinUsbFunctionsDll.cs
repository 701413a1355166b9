// Stand-in for the native WinUSB functions DLL and the USB device behind it, so that the program
// runs on a machine without WinUSB or hardware. It is no driver and no model of the firmware:
// - the setting WINUSB_DEVICES lists the device interface paths, separated by ';', in the WinUSB
//   form \\?\usb#vid_XXXX&pid_XXXX#<port>#{<guid>}; unset or empty means no device;
// - opening a device by its index gives it a fresh, empty memory; a transfer with no device open,
//   or a length past the buffer, fails;
// - a transfer whose request type has bit 7 clear stores its data bytes at (request, index,
//   value + i), one with bit 7 set reads them back from there; a byte never written reads 0;
// - request 0xED is the SPI flash behind the controller: value 0x1000 sets the high address word
//   to index; 0x0102, 0x0202 and 0x0302 store 64-byte pieces of a page at
//   flash[(high << 16) + index + 64 * piece], piece counting from 0 at each 0x0102; 0x0303 reads
//   from flash[(high << 16) + index]; 0x04C7 erases the flash; an unwritten flash byte reads 0xFF.
using System;
using System.Collections.Generic;

internal struct CWinUsbFunctionsDll
{
    // Win32 error codes, as the driver reports them
    private const uint ERROR_INVALID_HANDLE = 6u;

    private const uint ERROR_DEV_NOT_EXIST = 55u;

    private const uint ERROR_INVALID_PARAMETER = 87u;

    private static readonly Dictionary<(byte, ushort, int), byte> m_memory = new Dictionary<(byte, ushort, int), byte>();

    // M25PE16: 16 Mbit
    private static readonly byte[] m_flash = new byte[0x200000];

    private static ushort m_flashHigh;

    private static int m_flashPiece;

    internal int m_openDevice;

    public CWinUsbFunctionsDll()
    {
        this.m_openDevice = -1;
    }

    public static string[] GetDevicePaths()
    {
        string setting = Environment.GetEnvironmentVariable("WINUSB_DEVICES") ?? "";
        return setting.Split(';', StringSplitOptions.RemoveEmptyEntries);
    }

    public uint Open(int device)
    {
        if (device < 0 || device >= GetDevicePaths().Length)
        {
            return ERROR_DEV_NOT_EXIST;
        }
        m_memory.Clear();
        Array.Fill(m_flash, (byte)0xFF);
        m_flashHigh = 0;
        m_flashPiece = 0;
        this.m_openDevice = device;
        return 0u;
    }

    public void Close()
    {
        this.m_openDevice = -1;
    }

    public uint ControlTransfer(byte requestType, byte request, ushort value, ushort index, byte[] buffer, ushort length)
    {
        if (this.m_openDevice < 0)
        {
            return ERROR_INVALID_HANDLE;
        }
        if (buffer == null || length > buffer.Length)
        {
            return ERROR_INVALID_PARAMETER;
        }
        if (request == 0xED && value == 0x1000)
        {
            m_flashHigh = index;
            return 0u;
        }
        if (request == 0xED && value == 0x04C7)
        {
            Array.Fill(m_flash, (byte)0xFF);
            return 0u;
        }
        if (request == 0xED && (value == 0x0102 || value == 0x0202 || value == 0x0302 || value == 0x0303))
        {
            if (value == 0x0102)
            {
                m_flashPiece = 0;
            }
            int address = (m_flashHigh << 16) + index + (value == 0x0303 ? 0 : 64 * m_flashPiece++);
            if (address + length > m_flash.Length)
            {
                return ERROR_INVALID_PARAMETER;
            }
            if (value == 0x0303)
            {
                Array.Copy(m_flash, address, buffer, 0, length);
            }
            else
            {
                Array.Copy(buffer, 0, m_flash, address, length);
            }
            return 0u;
        }
        for (int i = 0; i < length; i++)
        {
            if ((requestType & 0x80) != 0)
            {
                m_memory.TryGetValue((request, index, value + i), out buffer[i]);
            }
            else
            {
                m_memory[(request, index, value + i)] = buffer[i];
            }
        }
        return 0u;
    }
}

static partial class Module1
{
    // Writes the open device's index and returns 1; returns 0 when no device is open.
    internal static unsafe int rn(CWinUsbFunctionsDll* dll, int* device)
    {
        if (dll == null || dll->m_openDevice < 0)
        {
            return 0;
        }
        *device = dll->m_openDevice;
        return 1;
    }
}
