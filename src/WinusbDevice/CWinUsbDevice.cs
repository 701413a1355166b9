using System;
using System.Runtime.InteropServices;

namespace WinusbDevice
{
    public partial class CWinUsbDevice
    {
        public unsafe CWinUsbDevice()
        {
            this.m_ctrlEndPont = new CWinUsbControlEndPoint();
            this.m_wusbdevice = (CWinUsbFunctionsDll*)Marshal.AllocHGlobal(sizeof(CWinUsbFunctionsDll));
            *this.m_wusbdevice = new CWinUsbFunctionsDll();
        }

        ~CWinUsbDevice()
        {
            this.Dispose(false);
        }

        // ~CWinUsbDevice
        private void ry()
        {
            this.rz();
        }

        // !CWinUsbDevice: closes the device and frees the native object, once
        private unsafe void rz()
        {
            if (this.m_wusbdevice != null)
            {
                this.m_wusbdevice->Close();
                Marshal.FreeHGlobal((IntPtr)this.m_wusbdevice);
                this.m_wusbdevice = null;
            }
        }

        /// <summary>
        /// Fills the device path list from the driver. Returns 0, or an error code.
        /// </summary>
        public uint InitializeDevicesList()
        {
            this.m_devicePathList = CWinUsbFunctionsDll.GetDevicePaths();
            this.m_devicesNum = this.m_devicePathList.Length;
            this.m_bListInitialized = true;
            return 0u;
        }

        /// <summary>
        /// Opens the device at that index of the list. Returns 0, or an error code.
        /// </summary>
        public unsafe uint InitializeUsbDevice(int deviceSelected)
        {
            return this.m_wusbdevice->Open(deviceSelected);
        }

        public bool DoControlRead(byte[] buffer, ushort length)
        {
            this.m_ctrlEndPont.SetDirection(1);
            return this.ControlTransfer(buffer, length) == 0u;
        }

        public bool DoControlWrite(byte[] buffer, ushort length)
        {
            return this.DoControlOut(buffer, length) == 0u;
        }

        /// <summary>
        /// Sends length bytes to the device. Returns 0 on success, else an error code.
        /// </summary>
        public uint DoControlOut(byte[] buffer, ushort length)
        {
            this.m_ctrlEndPont.SetDirection(0);
            return this.ControlTransfer(buffer, length);
        }

        // One setup packet built from the control endpoint, with its data stage.
        private unsafe uint ControlTransfer(byte[] buffer, ushort length)
        {
            return this.m_wusbdevice->ControlTransfer(this.m_ctrlEndPont.GetRequestType(), this.m_ctrlEndPont.GetRequestCode(), this.m_ctrlEndPont.GetValue(), this.m_ctrlEndPont.GetIndex(), buffer, length);
        }
    }
}
