using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace FS20MST2.Communication
{
    /// <summary>
    /// Ein über den USB-Treiber (SiUSBXp.dll) geöffnetes Gerät. Fehlt die Bibliothek, ist kein
    /// passendes Gerät angeschlossen oder schlägt ein Aufruf fehl, bleibt IsConnected false; der
    /// Konstruktor wirft nie.
    /// </summary>
    public class SiUSBXpDevice
    {
        #region USB-Treiber

        private const int SI_SUCCESS = 0x00;

        private const uint SI_RETURN_VID = 0x03;

        private const uint SI_RETURN_PID = 0x04;

        private const int SI_MAX_DEVICE_STRLEN = 256;

        [DllImport("SiUSBXp.dll")]
        private static extern int SI_GetNumDevices(ref uint numDevices);

        [DllImport("SiUSBXp.dll")]
        private static extern int SI_GetProductString(uint deviceNum, byte[] deviceString, uint flags);

        [DllImport("SiUSBXp.dll")]
        private static extern int SI_Open(uint deviceNum, ref IntPtr handle);

        [DllImport("SiUSBXp.dll")]
        private static extern int SI_Close(IntPtr handle);

        [DllImport("SiUSBXp.dll")]
        private static extern int SI_Write(IntPtr handle, byte[] buffer, uint numBytesToWrite, ref uint numBytesWritten, IntPtr overlapped);

        [DllImport("SiUSBXp.dll")]
        private static extern int SI_Read(IntPtr handle, byte[] buffer, uint numBytesToRead, ref uint numBytesReturned, IntPtr overlapped);

        [DllImport("SiUSBXp.dll")]
        private static extern int SI_CheckRXQueue(IntPtr handle, ref uint numBytesInQueue, ref uint queueStatus);

        [DllImport("SiUSBXp.dll")]
        private static extern int SI_FlushBuffers(IntPtr handle, byte flushTransmit, byte flushReceive);

        [DllImport("SiUSBXp.dll")]
        private static extern int SI_SetBaudRate(IntPtr handle, uint baudRate);

        [DllImport("SiUSBXp.dll")]
        private static extern int SI_SetLineControl(IntPtr handle, ushort lineControl);

        #endregion

        private IntPtr handle = IntPtr.Zero;

        /// <summary>
        /// Öffnet das erste Gerät mit dieser VID und PID und stellt Baudrate und Übertragungsformat ein.
        /// </summary>
        public SiUSBXpDevice(ushort vid, ushort pid, int dataBits, int parity, int stopBits, int baudRate)
        {
            this.PID = pid;
            try
            {
                uint numDevices = 0;
                if (SI_GetNumDevices(ref numDevices) != SI_SUCCESS)
                {
                    return;
                }
                for (uint i = 0; i < numDevices; i++)
                {
                    if (GetId(i, SI_RETURN_VID) != vid || GetId(i, SI_RETURN_PID) != pid)
                    {
                        continue;
                    }
                    IntPtr newHandle = IntPtr.Zero;
                    if (SI_Open(i, ref newHandle) != SI_SUCCESS)
                    {
                        return;
                    }
                    this.handle = newHandle;
                    // Line control: Bits 0-3 Stoppbits, Bits 4-7 Parität, Bits 8-15 Datenbits;
                    // (8, 0, 0) ist 8N1.
                    ushort lineControl = (ushort)((dataBits << 8) | (parity << 4) | stopBits);
                    if (SI_SetBaudRate(this.handle, (uint)baudRate) != SI_SUCCESS
                        || SI_SetLineControl(this.handle, lineControl) != SI_SUCCESS)
                    {
                        this.Disconnect();
                        return;
                    }
                    this.IsConnected = true;
                    return;
                }
            }
            catch (Exception)
            {
                // DllNotFoundException, EntryPointNotFoundException, BadImageFormatException ...
                this.Disconnect();
            }
        }

        #region Properties

        public bool IsConnected { get; private set; }

        /// <summary>
        /// Die PID, mit der das Gerät geöffnet wurde.
        /// </summary>
        public ushort PID { get; private set; }

        #endregion

        /// <summary>
        /// Schließt das Gerät; ohne offenes Gerät oder beim zweiten Aufruf geschieht nichts.
        /// </summary>
        public void Disconnect()
        {
            this.IsConnected = false;
            if (this.handle == IntPtr.Zero)
            {
                return;
            }
            try
            {
                SI_Close(this.handle);
            }
            catch (Exception)
            {
            }
            this.handle = IntPtr.Zero;
        }

        /// <summary>
        /// Leert die Puffer, sendet data, wartet delay ms und dann bis zu timeout ms auf die Antwort.
        /// </summary>
        /// <returns>die empfangenen Bytes, null wenn nichts kam oder ein Aufruf fehlschlug</returns>
        public byte[] CommunicateToDevice(byte[] data, int delay, int timeout)
        {
            if (!this.IsConnected)
            {
                return null;
            }
            try
            {
                uint written = 0;
                if (SI_FlushBuffers(this.handle, 1, 1) != SI_SUCCESS
                    || SI_Write(this.handle, data, (uint)data.Length, ref written, IntPtr.Zero) != SI_SUCCESS
                    || written != data.Length)
                {
                    return null;
                }
                Thread.Sleep(delay);

                List<byte> reply = new List<byte>();
                Stopwatch watch = Stopwatch.StartNew();
                while (true)
                {
                    uint inQueue = 0, queueStatus = 0;
                    if (SI_CheckRXQueue(this.handle, ref inQueue, ref queueStatus) != SI_SUCCESS)
                    {
                        return null;
                    }
                    if (inQueue > 0)
                    {
                        byte[] buffer = new byte[inQueue];
                        uint read = 0;
                        if (SI_Read(this.handle, buffer, inQueue, ref read, IntPtr.Zero) != SI_SUCCESS)
                        {
                            return null;
                        }
                        for (int i = 0; i < read; i++)
                        {
                            reply.Add(buffer[i]);
                        }
                    }
                    else if (reply.Count > 0 || watch.ElapsedMilliseconds >= timeout)
                    {
                        // Die Antwort ist vollständig, sobald nach den ersten Bytes keine weiteren
                        // mehr anstehen.
                        break;
                    }
                    Thread.Sleep(1);
                }
                return reply.Count > 0 ? reply.ToArray() : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Startet den Bootloader mit dem Befehl 0xB0.
        /// </summary>
        public bool StartBootloader()
        {
            byte[] reply = this.CommunicateToDevice(new byte[] { 0xB0 }, 0, 250);
            return reply != null && (reply[0] == 0xB0 || reply[0] == 0x06);
        }

        /// <summary>
        /// Liest die VID oder PID eines Geräts, die der Treiber als Hex-Zeichenkette liefert.
        /// </summary>
        private static int GetId(uint deviceNum, uint flags)
        {
            byte[] buffer = new byte[SI_MAX_DEVICE_STRLEN];
            if (SI_GetProductString(deviceNum, buffer, flags) != SI_SUCCESS)
            {
                return -1;
            }
            string text = Encoding.ASCII.GetString(buffer).Split('\0')[0].Trim();
            int id;
            return int.TryParse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out id) ? id : -1;
        }
    }
}
