/*
 * Test the communication layer and the device driver base class without hardware.
 * CommChannelBuffer is checked for byte order in both modes, CRC16 against the nine-digit check
 * string and the residue of a framed message, and CommChannel.Read through LoopChannel, whose
 * received bytes come from the test itself. A TrialDriver runs DeviceDriver through its status
 * sequence, its handling of a throwing request and its controller clock check, with WaitFor
 * polling these asynchronous changes for about five seconds.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using CommCore;
using DDCore;
using Interfaces;
using Util;
using Xunit;

namespace Tests
{
    public class CommCoreTests
    {
        [Fact]
        public void TypedValuesFollowTheBufferByteOrder()
        {
            // True selects little-endian; the first argument is only a starting size, as this
            // buffer ends up with 13 bytes.
            CommChannelBuffer little = new CommChannelBuffer(2, true);
            little.AddUShort(0x1234);
            little.AddUInt(0xA1B2C3D4);
            little.AddBytes(BitConverter.GetBytes(1.5f));
            little.AddBCDByte(47);
            little.AddString("OK");
            // 0x1234 is stored as 34 12 and 0xA1B2C3D4 as D4 C3 B2 A1, so the float starts at 6,
            // the BCD byte takes one byte at 10 and the string two bytes at 11.
            Assert.Equal(new byte[] { 0x34, 0x12, 0xD4, 0xC3, 0xB2, 0xA1 }, little.GetBytes(0, 6));
            Assert.Equal(0x1234, little.GetUShort(0));
            Assert.Equal(0xA1B2C3D4u, little.GetUInt(2));
            Assert.Equal(1.5f, little.GetFloat(6));
            Assert.Equal(47, little.GetBCDByte(10));
            Assert.Equal("OK", little.GetString(11, 2));
            Assert.Equal(13, little.Count);

            // Big-endian by default, and it grows to 19 bytes from a starting size of 16.
            CommChannelBuffer big = new CommChannelBuffer(16);
            big.AddUShort(0xFF38);
            big.AddUInt(0xA1B2C3D4);
            // Add copies the little buffer's bytes unchanged, so offset 6 holds 34 12 and reads
            // back big-endian as 0x3412.
            big.Add(little);
            Assert.Equal(new byte[] { 0xFF, 0x38, 0xA1, 0xB2, 0xC3, 0xD4 }, big.GetBytes(0, 6));
            // 0xFF38 read as signed is 65336 - 65536 = -200; likewise 0xD4 at offset 5 reads as
            // 212 - 256 = -44.
            Assert.Equal(-200, big.GetShort(0));
            Assert.Equal(0xA1B2C3D4u, big.GetUInt(2));
            Assert.Equal(0x3412, big.GetUShort(6));
            Assert.Equal(-44, big.GetSignedByte(5));
            // Each byte is written as its two hex digits, so A1 B2 gives A1B2 even though these
            // are not decimal digits.
            Assert.Equal("A1B2", big.GetBCDString(2, 2));
            // Indexing is bounded by Count, not by the buffer's size.
            Assert.Throws<IndexOutOfRangeException>(() => big[big.Count]);
        }

        [Fact]
        public void CrcCheckValuesAndZeroResidue()
        {
            CRC16 crc = new CRC16();
            byte[] check = Encoding.ASCII.GetBytes("123456789");
            // The two methods give different results for the same nine ASCII digits.
            Assert.Equal(0xBB3D, crc.Calculate(check, 0, 9));
            Assert.Equal(0x31C3, crc.Calculate_ccitt(check, 0, 9));

            CommChannelBuffer frame = new CommChannelBuffer(16, true);
            frame.AddBytes(new byte[] { 0x16, 0x16, 0x11, 0x04, 0x62 });
            // The CRC covers every byte after the first two and is appended little-endian.
            frame.AddUShort(crc.Calculate(frame.Bytes, 2, frame.Count - 2));
            // Running the CRC over the frame together with its appended CRC gives zero, so a
            // receiver can check a frame in a single pass.
            Assert.Equal(0, crc.Calculate(frame.Bytes, 2, frame.Count - 2));
        }
    }

    /// <summary>
    /// A channel whose far end is the test: what the test feeds arrives as received bytes.
    /// </summary>
    internal sealed class LoopChannel : CommChannel
    {
        /// <summary>
        /// Every byte the channel sent, in order, for tests to inspect.
        /// </summary>
        public readonly List<byte> Sent = new List<byte>();
        public bool Opened;
        public override bool Open() { Opened = true; return true; }
        public override void Close() { Opened = false; }
        protected override void Send(byte[] data, int offset, int count)
        {
            for (int i = offset; i < offset + count; i++)
                Sent.Add(data[i]);
        }
        /// <summary>
        /// Delivers data as if it came from the far end, through the base class's receive path.
        /// </summary>
        public void Feed(params byte[] data) { OnDataReceived(data); }
    }

    public class ChannelReadTests
    {
        [Fact]
        public void ReadWaitsForTheBytesAppendsOrReplacesAndTimesOut()
        {
            LoopChannel channel = new LoopChannel();
            List<byte[]> events = new List<byte[]>();
            channel.DataReceived += new CommChannel.DataEventHandler(data => events.Add(data));
            CommChannelBuffer buffer = new CommChannelBuffer(8, true);
            buffer.AddByte(0x99);

            // Feeds three bytes 100 ms later, so the first Read has to wait for them.
            new Timer(s => channel.Feed(1, 2, 3), null, 100, Timeout.Infinite);
            // With append true the two bytes go after the existing 0x99.
            Assert.True(channel.Read(buffer, 2, 2000, true));
            Assert.Equal(new byte[] { 0x99, 1, 2 }, buffer.GetBytes(0, buffer.Count));
            // The third byte from the earlier arrival is already held, so this Read succeeds
            // within 10 ms and, without append, replaces the buffer contents.
            Assert.True(channel.Read(buffer, 1, 10));
            Assert.Equal(new byte[] { 3 }, buffer.GetBytes(0, buffer.Count));
            // Nothing is left and nothing arrives, so the Read times out and returns false.
            Assert.False(channel.Read(buffer, 1, 50));
            // One Feed raises DataReceived once, however many Reads consume its bytes.
            Assert.Single(events);
        }
    }

    public class DeviceDriverTests
    {
        private sealed class TrialDriver : DeviceDriver
        {
            /// <summary>
            /// False leaves the status as the base class passed it in, which the driver reports as
            /// NotConnected.
            /// </summary>
            public bool ConnectSucceeds = true;
            public override bool IsGensetController { get { return false; } }
            protected override bool Initialize() { return true; }
            protected override void Connect(ProgressReporter pr, ref ConnectionStatus status, ref string message)
            {
                if (ConnectSucceeds)
                    status = ConnectionStatus.Connected;
            }
            protected override void Request(object request, DeviceEventArgs args)
            {
                // A request equal to the string throw makes Request throw, to show the base class
                // catches it.
                if ("throw".Equals(request))
                    throw new InvalidOperationException("trial");
                args.Result = DeviceResult.Success;
            }
            protected override void CleanUp() { }
            /// <summary>
            /// Exposes AddRequest; it returns false once the driver is no longer running.
            /// </summary>
            public bool Queue(object request, EventHandler<DeviceDateTimeEventArgs> handler, DeviceEventArgs args)
            {
                return AddRequest(request, handler, args);
            }
            public ConnectionStatus Check(DateTime controllerTime) { return CheckConnectedControllerDateTime(controllerTime); }
        }

        private static void WaitFor(Func<bool> condition)
        {
            // Up to 200 polls 25 ms apart, about five seconds, then a final check that fails the
            // test if the condition still does not hold.
            for (int i = 0; i < 200 && !condition(); i++)
                Thread.Sleep(25);
            Assert.True(condition());
        }

        [Fact]
        public void StatusFlowsThroughRunningToStoppedAndAThrowingRequestReachesItsHandler()
        {
            TrialDriver driver = new TrialDriver();
            List<DeviceDriverStatus> statuses = new List<DeviceDriverStatus>();
            driver.StatusChanged += (s, e) => { lock (statuses) statuses.Add(driver.Status); };
            LoopChannel channel = new LoopChannel();

            Assert.True(driver.Start(channel));
            WaitFor(() => driver.Status == DeviceDriverStatus.Running);

            DeviceEventArgs answered = null;
            driver.Queue("throw", (s, e) => answered = e, new DeviceDateTimeEventArgs(DeviceRequestType.Read));
            WaitFor(() => answered != null);
            // The exception from Request does not stop the driver; the handler receives Result
            // Exception.
            Assert.Equal(DeviceResult.Exception, answered.Result);

            Assert.True(driver.Stop());
            WaitFor(() => driver.Status == DeviceDriverStatus.Stopped);
            // Stopping closes the channel the driver was started with.
            Assert.False(channel.Opened);
            lock (statuses)
                Assert.Equal(new[] { DeviceDriverStatus.Connecting, DeviceDriverStatus.Running, DeviceDriverStatus.Stopping, DeviceDriverStatus.Stopped }, statuses.ToArray());
        }

        [Fact]
        public void AFailedConnectReturnsToStopped()
        {
            TrialDriver driver = new TrialDriver { ConnectSucceeds = false };
            List<ConnectionStatus> reported = new List<ConnectionStatus>();
            driver.ConnectionStatusChanged += (s, e) => reported.Add(e.Status);
            Assert.True(driver.Start(new LoopChannel()));
            WaitFor(() => driver.Status == DeviceDriverStatus.Stopped && reported.Count > 0);
            Assert.Equal(ConnectionStatus.NotConnected, reported[0]);
            // A stopped driver refuses new requests.
            Assert.False(driver.Queue("x", null, new DeviceDateTimeEventArgs(DeviceRequestType.Read)));
        }

        [Fact]
        public void ControllerClockOffByADayIsOutOfRangeAndMinValueIsInvalid()
        {
            TrialDriver driver = new TrialDriver();
            DateTime now = DateTime.UtcNow;
            // Compared with UTC now: 23 hours ahead passes, a day and a minute ahead or a day
            // behind is out of range, and MinValue counts as no valid time.
            Assert.Equal(ConnectionStatus.Connected, driver.Check(now.AddHours(23)));
            Assert.Equal(ConnectionStatus.ConnectedDateTimeOOR, driver.Check(now.AddDays(1).AddMinutes(1)));
            Assert.Equal(ConnectionStatus.ConnectedDateTimeOOR, driver.Check(now.AddDays(-1)));
            Assert.Equal(ConnectionStatus.ConnectedDateTimeInvalid, driver.Check(DateTime.MinValue));
        }
    }
}
