/*
 * Sends one-to-three-byte commands to a USB HID device through a shared static PSUSB instance and
 * returns the device's reply. Callers set Connected to true first, which searches for the device.
 * Each command then writes an output report and reads an input report under one lock. The reply is
 * kept only if it echoes the command code, and its report ID is stripped. Counts of exchanges and
 * errors are kept in static fields shared by all callers.
 */
using System;
using System.Windows.Forms;
using NLog;

namespace Valrirex
{
    class Hardware
    {

        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        public static PSUSB usb = new PSUSB();
        public static bool usb_Connected = false;
        /// <summary>
        /// Counts every input report read back, including replies rejected as mismatched.
        /// </summary>
        public static uint CommandsSent = 0;
        /// <summary>
        /// Incremented on a mismatched reply, a failed read or an exception thrown during the
        /// exchange.
        /// </summary>
        public static uint CommandErrors = 0;
        public static MainForm mfrm;

        public static void setmfrm(MainForm mainform)
        {
            mfrm = mainform;
        }

        /// <summary>
        /// While the flag is set but the HID is no longer found, the getter searches again, so a
        /// reconnected device is picked up without setting the flag again. While the flag is false
        /// it never searches.
        /// </summary>
        internal static bool Connected {
            get {
                if (usb_Connected)
                {
                    if (usb.HidFound())
                        return true;
                    bool found = usb.FindTheHid();
                    if (!found)
                        Logger.Debug("get Connected:  usb.FindTheHid Error.");
                    return found;
                }
                else
                {
                    return false;
                }
            }
            set {
                // Setting the same value does nothing, and setting true leaves the flag false when
                // the device is not found.
                if (usb_Connected != value)
                {
                    if (value)
                    {
                        usb_Connected = usb.FindTheHid();
                        if(!usb_Connected)
                        {
                            Logger.Debug("set Connected:  !usb_Connected Error.");
                            return;
                        }
                    }
                    else
                    {
                        usb_Connected = false;
                    }
                }
            }
        }

        /// <summary>
        /// Holds the write and the read of one exchange together, so another thread cannot read
        /// this command's reply.
        /// </summary>
        static private object lockObj = new object();

        internal static byte[] UsbCommand(Commands.CommandCode command) 
        {
            return (UsbCommand(command, 0, 0));
        }

        internal static byte[] UsbCommandRetry(Commands.CommandCode command, byte byte1)
        {
            byte[] RcvnewData = new byte[1];

            // Makes up to eleven tries and stops at the first reply whose second byte is not 0xFF.
            for (int i=0; i <= 10; i++)
            {
                RcvnewData = UsbCommand(command, byte1, 0);

                if (RcvnewData[1] != 0xFF)
                {
                    return RcvnewData;
                }
            }
            return RcvnewData;
        }
        
        internal static byte[] UsbCommandRetry(Commands.CommandCode command, byte byte1, byte byte2)
        {
            byte[] RcvnewData = new byte[1];

            for (int i = 0; i <= 10; i++)
            {
                RcvnewData = UsbCommand(command, byte1, byte2);

                if (RcvnewData[1] != 0xFF)
                {
                    return RcvnewData;
                }
            }
            return RcvnewData;
        }

        internal static byte[] UsbCommand(Commands.CommandCode command, byte byte1)
        {
            return (UsbCommand(command, byte1, 0));
        }

        internal static byte[] UsbCommand(Commands.CommandCode command, byte byte1, byte byte2) 
        {
            // Returned unchanged, as three zero bytes, whenever the exchange does not produce an
            // accepted reply.
            byte[] RcvnewData = new byte[3];
            Logger.Debug("UsbCommand Sent: {0} Byte[1]: {1:x} Byte[2]: {2:x}", command, byte1, byte2);
            lock (lockObj)
            {
                try
                {
                    usb.ExchangeOutputReports((byte)command, byte1, byte2);
                    byte[] InputReport = null;

                    if (usb.ExInputReports(ref InputReport))
                    {

                        CommandsSent++;

                        // The reply is accepted only if byte 1 echoes the command code and the
                        // report is longer than three bytes, so the three data bytes logged below
                        // exist.
                        if ((InputReport != null) && (InputReport[1] == (byte)command) && (InputReport.Length > 3))
                        {
                            // Dropping byte 0 shifts every index down by one. A 65-byte report
                            // gives a 64-byte result, with the echoed command at index 0 and the
                            // reply data from index 1.
                            byte[] ReportData = new byte[InputReport.Length - 1];
                            Array.Copy(InputReport, 1, ReportData, 0, InputReport.Length - 1);
                            Logger.Debug("UsbCommand Rcvd: {0:x} Byte[1]: {1:x} Byte[2]: {2:x}", ReportData[0], ReportData[1], ReportData[2]);
                            return (ReportData); // strip out Report ID
                        }
                        else
                        {
                            Logger.Error("ERROR USB Rcvd: {0} Byte[1]: {1} Byte[2]: {2}", InputReport[1], InputReport[2], InputReport[3]);
                            Hardware.CommandErrors++;
                        }
                    }
                    else
                    {
                        Logger.Error("TIMEOUT USB Rcvd: {0} Byte[1]: {1} Byte[2]: {2}", InputReport[1], InputReport[2], InputReport[3]);
                        Hardware.CommandErrors++;
                    }

                }
                catch
                {
                    Logger.Error("Exchange ERROR USB sent: Byte[1]: {0} Byte[2]: {1}", byte1, byte2);
                    Hardware.CommandErrors++;
                }
            }
            return (RcvnewData);
        }
    }    
}
