// Stand-in for the vendor's USB logger driver (TZONE.USBLibrary, not served).
// It simulates one logger from a memory image: the text file named by the environment
// variable TZONE_USB_DEVICE, one block per line, "<read command hex> <address hex> <bytes hex...>"
// (e.g. "EC 04000000 03 01 01 04 05 10"), '#' starting a comment. No file means no logger.
// A write command stores into the memory its paired read command reads (CE->EC, 86->E8, 3D->D3).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.Win32.SafeHandles;

namespace TZONE.USBLibrary
{
    public class USBManager
    {
        private static readonly USBManager _Instance = new USBManager();

        private static readonly Dictionary<byte, byte> ReadCommandOfWrite = new Dictionary<byte, byte>
        {
            { 0xCE, 0xEC }, { 0x86, 0xE8 }, { 0x3D, 0xD3 }
        };

        private readonly object _Lock = new object();

        // (read command << 32 | address) -> byte; null while no logger is open
        private Dictionary<long, byte> _Memory;

        public static USBManager GetInstance()
        {
            return _Instance;
        }

        private static string ImagePath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("TZONE_USB_DEVICE");
                return !string.IsNullOrEmpty(path) && File.Exists(path) ? path : null;
            }
        }

        public SafeFileHandle Scanner()
        {
            return ImagePath == null ? null : new SafeFileHandle(new IntPtr(1), false);
        }

        public bool Open()
        {
            string path = ImagePath;
            if (path == null)
            {
                return false;
            }
            Dictionary<long, byte> memory = new Dictionary<long, byte>();
            foreach (string raw in File.ReadAllLines(path))
            {
                int comment = raw.IndexOf('#');
                string[] parts = (comment >= 0 ? raw.Substring(0, comment) : raw)
                    .Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length < 2)
                {
                    continue;
                }
                byte cmd = byte.Parse(parts[0], NumberStyles.HexNumber);
                uint address = uint.Parse(parts[1], NumberStyles.HexNumber);
                for (int i = 2; i < parts.Length; i++)
                {
                    memory[Key(cmd, address + (uint)(i - 2))] = byte.Parse(parts[i], NumberStyles.HexNumber);
                }
            }
            lock (_Lock)
            {
                _Memory = memory;
            }
            return true;
        }

        public void Close()
        {
            lock (_Lock)
            {
                _Memory = null;
            }
        }

        public bool Read(byte cmd, int address, ref byte[] data)
        {
            lock (_Lock)
            {
                if (_Memory == null || data == null)
                {
                    return false;
                }
                byte[] buffer = new byte[data.Length];
                for (int i = 0; i < buffer.Length; i++)
                {
                    if (!_Memory.TryGetValue(Key(cmd, (uint)address + (uint)i), out buffer[i]))
                    {
                        return false;
                    }
                }
                Array.Copy(buffer, data, buffer.Length);
                return true;
            }
        }

        public bool Write(byte cmd, int address, byte[] data)
        {
            byte readCmd;
            lock (_Lock)
            {
                if (_Memory == null || data == null || !ReadCommandOfWrite.TryGetValue(cmd, out readCmd))
                {
                    return false;
                }
                for (int i = 0; i < data.Length; i++)
                {
                    _Memory[Key(readCmd, (uint)address + (uint)i)] = data[i];
                }
                return true;
            }
        }

        private static long Key(byte cmd, uint address)
        {
            return ((long)cmd << 32) | address;
        }
    }
}
