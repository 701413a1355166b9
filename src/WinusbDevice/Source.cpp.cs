/*
 * Holds data for USB devices reached through native calls. CWinUsbDevice keeps a list of device
 * path strings, their count and an initialized flag; Get_DevicePath reads that list, and
 * GetVidPidFromPaths parses each path into one CWinUsbDeviceInformation. Both return empty or zero
 * results until the flag is set. CWinUsbControlEndPoint stores the fields of a control request,
 * and CWinUsbPipeInfomation holds per-pipe values. Native calls go through a CWinUsbFunctionsDll
 * pointer and Module1 helpers, with NarrowString as a raw 28-byte native string that MarshalString
 * fills from a managed string.
 */
using Microsoft.VisualC;
using std;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Xml.Serialization;
using WinusbDevice;
using ah = std.NarrowString;

namespace WinusbDevice
{
    public class CWinUsbPipeInfomation
    {
        public CWinUsbPipeInfomation()
        {
            this.m_type = 0;
            // The id starts at 255 (byte.MaxValue) while every other field starts at zero.
            this.m_id = byte.MaxValue;
            this.m_dir = 0;
            this.m_maximumPacketSize = 0;
            this.m_interval = 0;
        }

        public byte m_type;

        public byte m_id;

        public byte m_dir;

        public ushort m_maximumPacketSize;

        public byte m_interval;
    }
    public partial class CWinUsbDeviceInformation : IDisposable
    {
        /// <summary>
        /// VID and PID stay zero, and port and type stay null, until GetVidPidFromPaths finds the
        /// matching path segments.
        /// </summary>
        public CWinUsbDeviceInformation()
        {
            this.m_wusbVid = 0;
            this.m_wusbPid = 0;
            this.m_wusbPort = null;
            this.m_wusbType = null;
        }

        private void ReleaseManagedResources()
        {
        }

        private void ReleaseUnmanagedResources()
        {
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool d)
        {
            if (!d)
            {
                this.ReleaseUnmanagedResources();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        public short m_wusbVid;

        public short m_wusbPid;

        public string m_wusbPort;

        public string m_wusbType;
    }
    public class CWinUsbControlEndPoint : IDisposable
    {
        public CWinUsbControlEndPoint()
        {
            // The default request type is 64 (0x40), with bit 7 clear, so a new request starts in
            // the host-to-device direction.
            this.m_requestType = 64;
            this.m_direction = 0;
            this.m_code = 0;
            this.m_value = 0;
            this.m_index = 0;
        }

        private void ReleaseUnmanagedResources()
        {
        }

        public byte GetRequestType()
        {
            return this.m_requestType;
        }

        public byte GetDirection()
        {
            return this.m_direction;
        }

        public byte GetRequestCode()
        {
            return this.m_code;
        }

        public ushort GetValue()
        {
            return this.m_value;
        }

        public ushort GetIndex()
        {
            return this.m_index;
        }

        /// <summary>
        /// Any nonzero d sets bit 7 of the request type and zero clears it; the other bits are
        /// kept. From the default 0x40, SetDirection(1) gives 0xC0 (192), and SetDirection(0) goes
        /// back to 0x40. m_direction keeps d exactly as passed.
        /// </summary>
        public void SetDirection(byte d)
        {
            this.m_direction = d;
            if (d != 0)
            {
                this.m_requestType = (byte)((uint)this.m_requestType | 128u);
                return;
            }
            this.m_requestType = (byte)((uint)this.m_requestType & 127u);
        }

        public void SetRequestCode(byte rC)
        {
            this.m_code = rC;
        }

        public void SetValue(ushort v)
        {
            this.m_value = v;
        }

        public void SetIndex(ushort i)
        {
            this.m_index = i;
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool d)
        {
            if (!d)
            {
                this.ReleaseUnmanagedResources();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private byte m_requestType;

        private byte m_direction;

        private byte m_code;

        private ushort m_value;

        private ushort m_index;
    }

    public partial class CWinUsbDevice : IDisposable
    {
        public int GetConnectedDevices()
        {
            return this.m_devicesNum;
        }

        public string Get_DevicePath(int index)
        {
            if (!this.m_bListInitialized || this.m_devicesNum == 0)
            {
                // An empty string means the list has not been built yet or holds no device.
                return "";
            }
            // The index is clamped, not rejected: negatives become 0 and anything at or past the
            // last slot becomes the last one. With 3 devices, index 7 returns path 2.
            if (index < 0)
            {
                index = 0;
            }
            int num = this.m_devicesNum - 1;
            if (index >= num)
            {
                index = num;
            }
            return this.m_devicePathList[index];
        }

        /// <summary>
        /// Returns 0 on success or when the list is not initialized, and 8 when the path list is
        /// null. Each call replaces m_deviceInfo with a new array of one entry per path.
        /// </summary>
        public uint GetVidPidFromPaths()
        {
            if (!this.m_bListInitialized)
            {
                return 0u;
            }
            if (this.m_devicePathList == null)
            {
                return 8u;
            }
            int count = this.m_devicesNum;
            CWinUsbDeviceInformation[] infos = new CWinUsbDeviceInformation[count];
            this.m_deviceInfo = infos;
            if (infos == null)
            {
                return 8u;
            }
            int index = 0;
            if (0 >= count)
            {
                return 0u;
            }
            do
            {
                string path = this.m_devicePathList[index];
                int start = 0;
                int separator = 0;
                int field = 0;
                this.m_deviceInfo[index] = new CWinUsbDeviceInformation();
                if (this.m_deviceInfo[index] == null)
                {
                    return 8u;
                }
                if (0 < path.Length)
                {
                    while (separator > -1)
                    {
                        separator = path.IndexOf('#', start);
                        if (separator == -1)
                        {
                            break;
                        }
                        string segment = path.Substring(start, separator - start);
                        switch (field)
                        {
                            case 0:
                                // Takes characters 4 to 6 of the first segment, so a segment
                                // shorter than 7 characters makes Substring throw.
                                this.m_deviceInfo[index].m_wusbType = segment.Substring(4, 3);
                                break;
                            case 1:
                                if (this.m_deviceInfo[index].m_wusbType == "usb")
                                {
                                    // In "vid_1234&pid_5678", offset 4 gives "1234" and offset 13
                                    // gives "5678", both parsed as hex. Because Convert.ToInt16
                                    // reads base-16 text as two's complement, values of 0x8000 and
                                    // above are stored as negative shorts.
                                    this.m_deviceInfo[index].m_wusbVid = Convert.ToInt16(segment.Substring(4, 4), 16);
                                    this.m_deviceInfo[index].m_wusbPid = Convert.ToInt16(segment.Substring(13, 4), 16);
                                }
                                break;
                            default:
                                if (field == 2)
                                {
                                    // Only text that ends at a '#' is seen, so the text after the
                                    // last '#' is never stored, and segments past index 2 are
                                    // ignored.
                                    this.m_deviceInfo[index].m_wusbPort = segment;
                                }
                                break;
                        }
                        start = separator + 1;
                        field++;
                        // Stops when '#' is the last character, since no text follows it.
                        if (start >= path.Length)
                        {
                            break;
                        }
                    }
                }
                path.Substring(start, path.Length - start);
                index++;
            }
            while (index < this.m_devicesNum);
            return 0u;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool IsUsbDeviceInitialized(int* deviceSelected)
        {
            *deviceSelected = 0;
            // The out value is zeroed before the call, and the result is true only when the native
            // call returns exactly 1.
            return Module1.rn(this.m_wusbdevice, deviceSelected) == 1;
        }

        private unsafe void MarshalString(string s, ah* os)
        {
            // Converts the string to a null-terminated ANSI copy in unmanaged memory, then counts
            // bytes up to the terminator. An empty string gives a length of 0.
            IntPtr intPtr = Marshal.StringToHGlobalAnsi(s);
            sbyte* ptr = (sbyte*)((void*)intPtr);
            sbyte* ptr2 = ptr;
            if (*ptr != 0)
            {
                do
                {
                    ptr2++;
                }
                while (*ptr2 != 0);
            }
            int num = (int)(ptr2 - ptr);
            // Passes the pointer and byte count with the target NarrowString; the buffer is freed
            // right after, so it is valid only for this call.
            Module1.nw(os, ptr, (uint)num);
            IntPtr intPtr2 = new IntPtr((void*)ptr);
            Marshal.FreeHGlobal(intPtr2);
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool d)
        {
            // On explicit disposal, ry runs first and the control endpoint is disposed in finally,
            // so it is released even if ry throws; the finalizer path calls only rz.
            if (d)
            {
                try
                {
                    this.ry();
                }
                finally
                {
                    this.m_ctrlEndPont.Dispose();
                }
            }
            else
            {
                this.rz();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        public CWinUsbPipeInfomation[] m_devicePipeInfo;

        public readonly CWinUsbControlEndPoint m_ctrlEndPont;

        public CWinUsbDeviceInformation[] m_deviceInfo;

        private unsafe CWinUsbFunctionsDll* m_wusbdevice;

        private int m_devicesNum;

        private bool m_bListInitialized;

        private string[] m_devicePathList;
    }
}
namespace std
{
    /// <summary>
    /// Treats the struct as 28 raw bytes: a pointer or inline data at offset 0, an int at offset 16
    /// and an int at offset 20.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 0x1C), NativeCppClass, MiscellaneousBits(0x40), DebugInfoInPDB, UnsafeValueType]
    internal struct NarrowString
    {
        /// <summary>
        /// Resets the destination to its empty state (offset 20 = 7, offset 16 = 0, first two bytes
        /// zeroed) before calling mv with the range 0 to uint.MaxValue.
        /// </summary>
        [SpecialName]
        public static unsafe void AssignFrom(NarrowString* d, NarrowString* i)
        {
            *(int*)((byte*)d + 20) = 7;
            *(int*)((byte*)d + 16) = 0;
            *((short*)((void*)d)) = 0;
            Module1.mv(d, i, 0u, uint.MaxValue);
        }
        [SpecialName]
        public static unsafe void ReleaseBuffer(NarrowString* d)
        {
            // Frees the pointer stored at offset 0 only when the value at offset 20 is 8 or more,
            // then restores the same empty state that AssignFrom sets.
            if (8u <= (uint)*(int*)((byte*)d + 20))
            {
                Module1.delete(*(int*)((void*)d));
            }
            *(int*)((byte*)d + 20) = 7;
            *(int*)((byte*)d + 16) = 0;
            *((short*)((void*)d)) = 0;
        }
    }

    [NativeCppClass, DebugInfoInPDB, MiscellaneousBits(0x40)]
    internal struct NativeCopyOperand
    {
        /// <summary>
        /// Assign and Move have empty bodies and change nothing.
        /// </summary>
        [SpecialName]
        public static unsafe void Assign(NativeCopyOperand* d, NativeCopyOperand* i)
        {
        }
    }

    [MiscellaneousBits(0x40), NativeCppClass, DebugInfoInPDB]
    internal struct NativeMoveOperand
    {
        [SpecialName]
        public static unsafe void Move(NativeMoveOperand* d, NativeMoveOperand* i)
        {
        }
    }
}
