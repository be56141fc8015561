// Replacement of FTDI's managed wrapper FTD2XX_NET.dll, which no package registry serves.
// It holds only the members that SelectMonitor calls; each one calls the C function of the
// D2XX driver (ftd2xx.dll, installed with the FTDI cable's driver) and returns its status.
using System;
using System.Runtime.InteropServices;

namespace FTD2XX_NET
{
    public class FTDI
    {
        /// <summary>
        /// Only the first seven status codes are declared here, so driver statuses beyond
        /// FT_INVALID_PARAMETER arrive as unnamed numbers. The library names more of them, such as
        /// FT_OTHER_ERROR.
        /// </summary>
        public enum FT_STATUS : uint
        {
            FT_OK = 0,
            FT_INVALID_HANDLE,
            FT_DEVICE_NOT_FOUND,
            FT_DEVICE_NOT_OPENED,
            FT_IO_ERROR,
            FT_INSUFFICIENT_RESOURCES,
            FT_INVALID_PARAMETER
        }

        public class FT_PURGE
        {
            public const byte FT_PURGE_RX = 0x01;
            public const byte FT_PURGE_TX = 0x02;
        }

        public class FT_DATA_BITS
        {
            public const byte FT_BITS_8 = 0x08;
        }

        public class FT_STOP_BITS
        {
            public const byte FT_STOP_BITS_1 = 0x00;
        }

        public class FT_PARITY
        {
            public const byte FT_PARITY_EVEN = 0x02;
        }

        [DllImport("ftd2xx.dll")] static extern FT_STATUS FT_CreateDeviceInfoList(ref uint numDevs);
        [DllImport("ftd2xx.dll")] static extern FT_STATUS FT_Open(uint index, ref IntPtr handle);
        [DllImport("ftd2xx.dll")] static extern FT_STATUS FT_Close(IntPtr handle);
        [DllImport("ftd2xx.dll")] static extern FT_STATUS FT_Read(IntPtr handle, byte[] buffer, uint toRead, ref uint read);
        [DllImport("ftd2xx.dll")] static extern FT_STATUS FT_Write(IntPtr handle, byte[] buffer, uint toWrite, ref uint written);
        [DllImport("ftd2xx.dll")] static extern FT_STATUS FT_SetBaudRate(IntPtr handle, uint baudRate);
        [DllImport("ftd2xx.dll")] static extern FT_STATUS FT_SetDataCharacteristics(IntPtr handle, byte dataBits, byte stopBits, byte parity);
        [DllImport("ftd2xx.dll")] static extern FT_STATUS FT_SetTimeouts(IntPtr handle, uint readTimeout, uint writeTimeout);
        [DllImport("ftd2xx.dll")] static extern FT_STATUS FT_SetBitMode(IntPtr handle, byte mask, byte mode);
        [DllImport("ftd2xx.dll")] static extern FT_STATUS FT_Purge(IntPtr handle, uint mask);
        [DllImport("ftd2xx.dll")] static extern FT_STATUS FT_GetQueueStatus(IntPtr handle, ref uint rxBytes);
        [DllImport("ftd2xx.dll")] static extern FT_STATUS FT_GetComPortNumber(IntPtr handle, ref int comPort);

        /// <summary>
        /// The methods below call the driver even when the handle is zero. The library checks the
        /// handle first and returns FT_OTHER_ERROR without calling the driver.
        /// </summary>
        IntPtr handle = IntPtr.Zero;

        public FT_STATUS GetNumberOfDevices(ref uint devCount)
        {
            return FT_CreateDeviceInfoList(ref devCount);
        }

        public FT_STATUS OpenByIndex(uint index)
        {
            IntPtr h = IntPtr.Zero;
            FT_STATUS status = FT_Open(index, ref h);
            if (status == FT_STATUS.FT_OK)
                handle = h;
            return status;
        }

        public FT_STATUS Close()
        {
            FT_STATUS status = FT_Close(handle);
            // The handle is cleared whatever the driver returns, whereas the library clears it
            // only on FT_OK.
            handle = IntPtr.Zero;
            return status;
        }

        public FT_STATUS GetCOMPort(out string comPortName)
        {
            int port = -1;
            FT_STATUS status = FT_GetComPortNumber(handle, ref port);
            comPortName = (status == FT_STATUS.FT_OK && port >= 0) ? "COM" + port : "";
            return status;
        }

        public FT_STATUS Read(byte[] dataBuffer, uint numBytesToRead, ref uint numBytesRead)
        {
            return FT_Read(handle, dataBuffer, numBytesToRead, ref numBytesRead);
        }

        public FT_STATUS Write(byte[] dataBuffer, int numBytesToWrite, ref uint numBytesWritten)
        {
            return FT_Write(handle, dataBuffer, (uint)numBytesToWrite, ref numBytesWritten);
        }

        public FT_STATUS SetBaudRate(uint baudRate)
        {
            return FT_SetBaudRate(handle, baudRate);
        }

        public FT_STATUS SetDataCharacteristics(byte dataBits, byte stopBits, byte parity)
        {
            return FT_SetDataCharacteristics(handle, dataBits, stopBits, parity);
        }

        public FT_STATUS SetTimeouts(uint readTimeout, uint writeTimeout)
        {
            return FT_SetTimeouts(handle, readTimeout, writeTimeout);
        }

        public FT_STATUS SetBitMode(byte mask, byte bitMode)
        {
            return FT_SetBitMode(handle, mask, bitMode);
        }

        public FT_STATUS Purge(uint purgeMask)
        {
            return FT_Purge(handle, purgeMask);
        }

        public FT_STATUS GetRxBytesAvailable(ref uint rxQueue)
        {
            return FT_GetQueueStatus(handle, ref rxQueue);
        }
    }
}
