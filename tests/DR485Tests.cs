/*
 * Tests DR485 frame building, frame checking and reply decoding with a serial port that is never
 * opened. Then it runs the built program end to end against a Python device stub that listens on a
 * newly generated link path.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using Xunit;

namespace DR_RS485_Test
{
    public class DR485Tests
    {
        DR485 dr = new DR485(new SerialPort());

        [Fact]
        public void SendDataFramesCommand()
        {
            dr.OriginalID(0x10);
            byte[] frame = dr.SendData(0x03, new byte[] { 0x01, 0x41 });
            // Expected layout is 0xAB, the command, the address set by OriginalID, the data length
            // 0x02, the data, then two trailing bytes.
            Assert.Equal(new byte[] { 0xAB, 0x03, 0x10, 0x02, 0x01, 0x41, 0xFD, 0x0A }, frame);
            Assert.True(dr.CheckData(frame));
        }

        [Fact]
        public void CheckDataRefusesBadFrame()
        {
            // Changing either trailing byte on its own must make CheckData reject the frame.
            Assert.False(dr.CheckData(new byte[] { 0xAB, 0x03, 0x10, 0x02, 0x01, 0x41, 0xFE, 0x0A }));
            Assert.False(dr.CheckData(new byte[] { 0xAB, 0x03, 0x10, 0x02, 0x01, 0x41, 0xFD, 0x0B }));
        }

        [Theory]
        [InlineData(new byte[] { 0x01, 0x44, 0x52 }, "DR")]
        [InlineData(new byte[] { 0x40 }, "OK")]
        [InlineData(new byte[] { 0x41, 0x01 }, "Range Error")]
        [InlineData(new byte[] { 0x41, 0x03 }, "Command Error")]
        [InlineData(new byte[] { 0x18, 0xB9, 0x04, 0x00, 0x00, 0x02 }, "12.09")]
        [InlineData(new byte[] { 0x20, 0x01 }, "ON")]
        [InlineData(new byte[] { 0x20, 0x00 }, "OFF")]
        [InlineData(new byte[] { 0x2C, 0x00 }, "OFF")]
        [InlineData(new byte[] { 0x2C, 0x01 }, "CV")]
        [InlineData(new byte[] { 0x2D, 0x02 }, "CC")]
        public void GetDataStringDecodesReply(byte[] data, string text)
        {
            // Each reply payload is first wrapped into a full frame by SendData, because
            // GetDataString takes a whole frame.
            Assert.Equal(text, dr.GetDataString(dr.SendData(0x03, data)));
        }

        [Fact]
        public void ProgramScansBus()
        {
            string dir = AppContext.BaseDirectory;
            string link = Path.Combine(Path.GetTempPath(), "dr485-" + Guid.NewGuid());
            Process device = Process.Start("python3", new[] { Path.Combine(dir, "../../../../stubs/dr_device.py"), link, "2", "5" });
            try
            {
                // Polls up to 100 times at 50 ms, about five seconds, until the stub has created
                // the link.
                for (int i = 0; i < 100 && !File.Exists(link); i++)
                    System.Threading.Thread.Sleep(50);
                ProcessStartInfo start = new ProcessStartInfo(Path.Combine(dir, "DR_RS485_Test"), new[] { link, "6" });
                start.RedirectStandardOutput = true;
                Process program = Process.Start(start);
                // Only addresses 2 and 5 should print; the other scanned addresses must produce no
                // line.
                Assert.Equal("2: DR-2\n5: DR-5\n", program.StandardOutput.ReadToEnd());
                program.WaitForExit();
            }
            finally
            {
                // The stub is killed and the link deleted even when an assertion fails.
                device.Kill();
                File.Delete(link);
            }
        }
    }
}
