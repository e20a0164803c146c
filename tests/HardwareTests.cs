/*
 * Runs Hardware against a Python stub board process that serves the configured device path,
 * checking replies, send and error counters, and reconnection. Dispose runs after each test, drops
 * the connection and stops any stub still running.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Valrirex.Tests
{
    // Hardware is static, so its tests sit in one class and run one after another, each through
    // PSUSB and the hidraw node that stubs/hid_device.py stands in for.
    public class HardwareTests : IDisposable
    {
        /// <summary>
        /// Each expected reply starts with this byte.
        /// </summary>
        private const Commands.CommandCode Command = (Commands.CommandCode)0x21;
        private Process board;

        private void StartBoard()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            // Climbs up from the test binary folder to the first directory holding stubs.
            while (!Directory.Exists(Path.Combine(root, "stubs")))
                root = Path.GetDirectoryName(root);
            board = Process.Start(new ProcessStartInfo("python3", "stubs/hid_device.py " + ConfigurationManager.AppSettings["DevicePath"])
                { WorkingDirectory = root, UseShellExecute = false, RedirectStandardOutput = true });
            // Waits for the stub's first output line before the test goes on.
            board.StandardOutput.ReadLine();
        }

        private void StopBoard()
        {
            // Sends SIGTERM through kill, then waits for the stub to exit.
            Process.Start("kill", "-TERM " + board.Id).WaitForExit();
            board.WaitForExit();
            board = null;
        }

        public void Dispose()
        {
            Hardware.Connected = false;
            if (board != null)
                StopBoard();
        }

        [Fact]
        public void CommandExchangeReturnsTheReplyWithoutItsReportId()
        {
            StartBoard();
            Hardware.Connected = true;
            Assert.True(Hardware.Connected);
            uint sent = Hardware.CommandsSent;
            // Missing arguments are sent as zero, and replies come back as eight bytes.
            Assert.Equal(new byte[] { 0x21, 0, 0, 0, 0, 0, 0, 0 }, Hardware.UsbCommand(Command));
            Assert.Equal(new byte[] { 0x21, 5, 0, 0, 0, 0, 0, 0 }, Hardware.UsbCommand(Command, 5));
            Assert.Equal(new byte[] { 0x21, 5, 6, 0, 0, 0, 0, 0 }, Hardware.UsbCommand(Command, 5, 6));
            Assert.Equal(sent + 3, Hardware.CommandsSent);
            Hardware.Connected = false;
            Assert.False(Hardware.Connected);
        }

        [Fact]
        public void RetryRepeatsWhileTheBoardAnswersBusy()
        {
            StartBoard();
            Hardware.Connected = true;
            uint sent = Hardware.CommandsSent;
            // Eleven sends for one call: UsbCommandRetry resent ten times while the board answered
            // busy.
            Assert.Equal(new byte[] { 0x21, 0xFF, 0, 0, 0, 0, 0, 0 }, Hardware.UsbCommandRetry(Command, 0xFF));
            Assert.Equal(sent + 11, Hardware.CommandsSent);
            Assert.Equal(new byte[] { 0x21, 1, 2, 0, 0, 0, 0, 0 }, Hardware.UsbCommandRetry(Command, 1, 2));
            // A reply that is not busy takes one send.
            Assert.Equal(sent + 12, Hardware.CommandsSent);
        }

        [Fact]
        public void AbsentOrLostBoardIsLookedForAgain()
        {
            Hardware.Connected = true;
            // With no stub running, Connected stays false.
            Assert.False(Hardware.Connected);
            uint errors = Hardware.CommandErrors;
            // Without a board, a command returns three zero bytes and counts one error.
            Assert.Equal(new byte[3], Hardware.UsbCommand(Command));
            Assert.Equal(errors + 1, Hardware.CommandErrors);

            StartBoard();
            Hardware.Connected = true;
            StopBoard();
            Assert.False(Hardware.Connected);
            StartBoard();
            // Connected turns true again without being set, so reading it looks for the board
            // again.
            Assert.True(Hardware.Connected);
        }
    }
}
