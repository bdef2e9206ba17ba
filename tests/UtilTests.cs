/*
 * Unit tests of the Util helpers: the log's UI batch, PersistentSettings storage, progress
 * reporting, hex and BCD conversion, and container ID check digits. The log and progress tests
 * touch program-wide state (Log.LogDebug, Log.UILogEntries and ProgressManager's events). They
 * restore that state or unsubscribe in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Util;
using Xunit;

namespace Tests
{
    public class UtilTests
    {
        [Fact]
        public void DebugIsKeptOnlyWhileLogDebugIsOnAndTheBatchDrainsOldestFirst()
        {
            Log log = LogManager.GetLogger(typeof(UtilTests));
            bool debug = Log.LogDebug;
            try
            {
                // Reading UILogEntries once first clears what earlier tests left, so the next
                // batch holds only this test's entries; the read right after that batch must be
                // empty.
                LogEntry[] ignored = Log.UILogEntries;
                // The Debug call while LogDebug is off must not be kept. The Error and the later
                // Debug are kept in the order they were written.
                Log.LogDebug = false;
                log.Debug("Where1", "hidden");
                log.Error("Where2", "first");
                Log.LogDebug = true;
                log.Debug("Where3", "second");

                LogEntry[] batch = Log.UILogEntries;
                Assert.Equal(new[] { "first", "second" }, Array.ConvertAll(batch, e => e.Text));
                Assert.Equal(Levels.Error, batch[0].Level);
                Assert.Equal("Where3", batch[1].Where);
                Assert.Empty(Log.UILogEntries);
            }
            finally
            {
                Log.LogDebug = debug;
            }
        }

        private sealed class TrialSettings : PersistentSettings
        {
            public int Number { get { return Get("Number", 7); } set { Set("Number", value); } }
            public string Text { get { return Get("Text", "none"); } set { Set("Text", value); } }
        }

        [Fact]
        public void SettingsSurviveIntoANewInstance()
        {
            // Deleting the file first makes the default 7 show. A second instance must then read
            // 42, and the text a=b must survive storage with its = sign.
            File.Delete(Path.Combine(Directories.AppDataPath, "TrialSettings.settings"));
            TrialSettings first = new TrialSettings();
            Assert.Equal(7, first.Number);
            first.Number = 42;
            first.Text = "a=b";

            TrialSettings second = new TrialSettings();
            Assert.Equal(42, second.Number);
            Assert.Equal("a=b", second.Text);
        }

        [Fact]
        public void ReporterRaisesCreatedChangedAndDisposedWithItsSteps()
        {
            List<string> seen = new List<string>();
            EventHandler<ProgressEventArgs> created = (s, e) => seen.Add("Created " + e.Title);
            EventHandler<ProgressEventArgs> changed = (s, e) => seen.Add(e.Message + " " + e.Percent);
            EventHandler<ProgressEventArgs> disposed = (s, e) => seen.Add("Disposed");
            ProgressManager.GetInstance().Created += created;
            ProgressManager.GetInstance().Changed += changed;
            ProgressManager.GetInstance().Disposed += disposed;
            try
            {
                // With 4 steps, one step is 25 percent. SetMessage reports Reading (2/3) at 0,
                // IncrementStep moves it to 25, the final message reports 100, and disposing
                // raises Disposed. Created carries an empty title here.
                using (ProgressReporter pr = new ProgressReporter(4))
                {
                    pr.SetMessage(2, 3, "Reading", false);
                    pr.IncrementStep();
                    pr.SetFinalMessage("Done");
                }
            }
            finally
            {
                ProgressManager.GetInstance().Created -= created;
                ProgressManager.GetInstance().Changed -= changed;
                ProgressManager.GetInstance().Disposed -= disposed;
            }
            Assert.Equal(new[] { "Created ", "Reading (2/3) 0", "Reading (2/3) 25", "Done 100", "Disposed" }, seen);
        }

        [Fact]
        public void HexAndBcdConvertBothWays()
        {
            Assert.Equal("00A1FF", HexEncoding.ToString(new byte[] { 0x00, 0xA1, 0xFF }));
            Assert.Equal("A1", HexEncoding.ToString(new byte[] { 0x00, 0xA1, 0xFF }, 1, 1));
            int discarded;
            // Pairs of hex digits are read in either case. For 1-23, the expected 0x12 with 2
            // discarded means the dash and the unpaired last digit are dropped.
            Assert.Equal(new byte[] { 0x12, 0xAB }, HexEncoding.GetBytes("12ab", out discarded));
            Assert.Equal(0, discarded);
            Assert.Equal(new byte[] { 0x12 }, HexEncoding.GetBytes("1-23", out discarded));
            Assert.Equal(2, discarded);
            // BCD keeps one decimal digit per nibble: 0x59 reads as 59, and 31 becomes 0x31.
            Assert.Equal(59, BCD.ToBinary(0x59));
            Assert.Equal(0x07, BCD.ToBCD(7));
            Assert.Equal(0x31, BCD.ToBCD(31));
        }

        [Fact]
        public void ContainerCheckDigitFollowsIso6346()
        {
            char check;
            // A 10-character ID gets its check digit computed and returned (3 for CSQU305438). An
            // 11-character ID passes only if its last digit matches, and a non-letter in the owner
            // code fails.
            Assert.True(Validator.ValidContainerID("CSQU305438", out check));
            Assert.Equal('3', check);
            Assert.True(Validator.ValidContainerID("CSQU3054383", out check));
            Assert.False(Validator.ValidContainerID("CSQU3054384", out check));
            Assert.False(Validator.ValidContainerID("CSQ#305438", out check));
        }
    }
}
