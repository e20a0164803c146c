using System;
using System.Configuration;
using System.IO;

namespace Valrirex
{
    // The board's USB HID interface, reached through its Linux hidraw device node.
    class PSUSB
    {
        private readonly string DevicePath = ConfigurationManager.AppSettings["DevicePath"];
        private FileStream hid;

        public bool FindTheHid()
        {
            if (hid != null)
                hid.Close();
            hid = null;
            try
            {
                hid = new FileStream(DevicePath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
            }
            catch (Exception)
            {
            }
            return hid != null;
        }

        // An unplugged board's node disappears.
        public bool HidFound()
        {
            return hid != null && File.Exists(DevicePath);
        }

        public void ExchangeOutputReports(byte command, byte byte1, byte byte2)
        {
            byte[] OutputReport = new byte[9];
            OutputReport[1] = command;
            OutputReport[2] = byte1;
            OutputReport[3] = byte2;
            hid.Write(OutputReport, 0, OutputReport.Length);
        }

        // hidraw hands over the 8-byte report without its ID, so InputReport[0] stays report ID 0.
        public bool ExInputReports(ref byte[] InputReport)
        {
            InputReport = new byte[9];
            var read = hid.ReadAsync(InputReport, 1, 8);
            if (read.Wait(1000) && read.Result > 0)
                return true;
            // Time-out: the node is opened again on the next look for the board.
            hid.Close();
            hid = null;
            return false;
        }
    }
}
