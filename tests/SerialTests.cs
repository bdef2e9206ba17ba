/*
 * Exercises RS232CommChannel over a socat pseudo-terminal pair made by SerialLine. The program's
 * end is opened through RS232CommChannel.GetInstance, and the test plays the controller through
 * plain file streams on line.FarEnd. Each test uses its own port number, so the COM links in the
 * current folder don't collide. Channels are closed in finally blocks, inside the using blocks, so
 * the socat pair still exists when Close runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using CommCore;
using CommRS232;
using Xunit;

namespace Tests
{
    public class SerialTests
    {
        [Fact]
        public void BytesFromTheFarEndArriveThroughReadAndDataReceived()
        {
            // The far end is opened twice, once to read what the channel writes and once to write
            // what it should read; a buffer size of 1 keeps each FileStream from holding bytes
            // back.
            using (SerialLine line = new SerialLine(41))
            using (FileStream farIn = new FileStream(line.FarEnd, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1))
            using (FileStream farOut = new FileStream(line.FarEnd, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1))
            {
                RS232CommChannel channel = RS232CommChannel.GetInstance(41);
                List<byte> events = new List<byte>();
                // The handler locks the list, and so does the check at the end, so the final
                // comparison sees a consistent list whichever thread raises DataReceived.
                CommChannel.DataEventHandler handler = data => { lock (events) events.AddRange(data); };
                channel.DataReceived += handler;
                Assert.True(channel.Open());
                try
                {
                    // Settings are changed on the already open port, and the traffic below must
                    // still pass afterwards.
                    channel.BaudRate = 4800;
                    channel.Parity = Parity.Even;
                    channel.StopBits = StopBits.Two;
                    channel.Write(new byte[] { 0x16, 0x16, 0x11 });
                    byte[] sent = new byte[3];
                    Assert.Equal(3, farIn.Read(sent, 0, 3));
                    Assert.Equal(new byte[] { 0x16, 0x16, 0x11 }, sent);

                    farOut.Write(new byte[] { 1, 2, 3, 4 }, 0, 4);
                    farOut.Flush();
                    // The buffer starts with 0xAA, so the first Read shows what its extra true
                    // argument does: the expected result is 0xAA, 1, 2, so existing contents are
                    // kept. The second Read, without it, must leave only 3, 4, so it starts from
                    // an emptied buffer.
                    CommChannelBuffer buffer = new CommChannelBuffer(8, true);
                    buffer.AddByte(0xAA);
                    Assert.True(channel.Read(buffer, 2, 2000, true));
                    Assert.Equal(new byte[] { 0xAA, 1, 2 }, buffer.GetBytes(0, buffer.Count));
                    Assert.True(channel.Read(buffer, 2, 2000));
                    Assert.Equal(new byte[] { 3, 4 }, buffer.GetBytes(0, buffer.Count));

                    // With no bytes left on the line, a one-byte read with a 300 ms timeout must
                    // fail and take about that long; the range of 250 to 2000 ms allows for timer
                    // slack.
                    DateTime start = DateTime.UtcNow;
                    Assert.False(channel.Read(buffer, 1, 300));
                    Assert.InRange((DateTime.UtcNow - start).TotalMilliseconds, 250, 2000);
                    // Although Read consumed them, DataReceived must still have reported each
                    // far-end byte once, in order.
                    lock (events)
                        Assert.Equal(new byte[] { 1, 2, 3, 4 }, events.ToArray());
                }
                finally
                {
                    // The handler is removed before Close so that later use of the channel adds
                    // nothing to this test's list.
                    channel.DataReceived -= handler;
                    channel.Close();
                }
            }
        }

        [Fact]
        public void APortClosedAfterEvenParityAndTwoStopBitsOpensAgain()
        {
            using (SerialLine line = new SerialLine(42))
            using (FileStream far = new FileStream(line.FarEnd, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1))
            {
                RS232CommChannel channel = RS232CommChannel.GetInstance(42);
                // Two open, configure and close rounds come first, so the third Open shows that a
                // port last set to even parity and two stop bits opens again and carries a byte
                // each way.
                for (int session = 0; session < 2; session++)
                {
                    Assert.True(channel.Open());
                    channel.Parity = Parity.Even;
                    channel.StopBits = StopBits.Two;
                    channel.Close();
                }
                Assert.True(channel.Open());
                try
                {
                    channel.Write(new byte[] { 0x16 });
                    Assert.Equal(0x16, far.ReadByte());
                    // The reply byte goes through a fresh handle on the far end rather than
                    // through the held read stream.
                    File.WriteAllBytes(line.FarEnd, new byte[] { 5 });
                    CommChannelBuffer buffer = new CommChannelBuffer(8, true);
                    Assert.True(channel.Read(buffer, 1, 2000));
                    Assert.Equal(new byte[] { 5 }, buffer.GetBytes(0, buffer.Count));
                }
                finally
                {
                    channel.Close();
                }
            }
        }

        [Fact]
        public void OpeningAPortThatDoesNotExistFails()
        {
            // No test here makes a SerialLine for port 49, so there is no COM49 link and Open must
            // return false.
            Assert.False(RS232CommChannel.GetInstance(49).Open());
        }
    }
}
