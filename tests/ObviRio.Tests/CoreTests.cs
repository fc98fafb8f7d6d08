/*
 * Exercises the core helpers through what they produce: bounded parallel runs of an async action
 * over a sequence, the file and log helpers against a throwaway temp folder, the IsEmpty extension
 * across kinds of value, and the date and size formatting in StringHelper. Each test builds its
 * own input and removes what it creates. The formatting test sets both thread cultures and
 * restores them in a finally block, so later tests see the originals.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using ObviRio.IO;
using Xunit;

namespace ObviRio.Tests
{
    public class CoreTests
    {
        [Fact]
        public async Task ForEachAsyncConcurrent_RunsEveryItem_NeverMoreThanTheLimitAtOnce()
        {
            int running = 0, most = 0;
            var done = new List<int>();
            Func<int, Task> action = async item =>
            {
                // Interlocked gives each call a true count of the actions in flight, which is the
                // figure the limit must bound.
                int now = Interlocked.Increment(ref running);
                // One lock guards both the peak and the list, because List is not safe for
                // concurrent Add.
                lock (done) { most = Math.Max(most, now); done.Add(item); }
                // The delay keeps actions alive long enough to overlap. With 12 items and a limit
                // of 3, the peak would rise above 3 if the limit were not kept.
                await Task.Delay(20);
                Interlocked.Decrement(ref running);
            };
            await Enumerable.Range(0, 12).ForEachAsyncConcurrent(action, 3);
            Assert.Equal(Enumerable.Range(0, 12), done.OrderBy(i => i));
            Assert.InRange(most, 1, 3);
            // Item 2 returns a faulted task, and awaiting the whole run must surface that same
            // InvalidOperationException.
            await Assert.ThrowsAsync<InvalidOperationException>(() => Enumerable.Range(0, 4).ForEachAsyncConcurrent(
                item => item == 2 ? Task.FromException(new InvalidOperationException()) : Task.CompletedTask, 2));

            done.Clear();
            // Without a limit argument, every item must still run.
            await Enumerable.Range(0, 12).ForEachAsyncConcurrent(action);
            Assert.Equal(Enumerable.Range(0, 12), done.OrderBy(i => i));
        }

        [Fact]
        public void FileHelper_ChecksFoldersMeasuresFilesAndWritesLogs()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()), logs = Path.Combine(dir, "logs");
            // A folder that does not exist counts as empty.
            Assert.True(FileHelper.DirectoryEmpty(dir));
            Directory.CreateDirectory(dir);
            Assert.True(FileHelper.DirectoryEmpty(dir));

            // The logs folder does not exist yet, so this first write must create it. The second
            // call passes the full file path and appends to the same file.
            FileHelper.WriteToLog(logs, "app.log", "first");
            FileHelper.WriteToLog(Path.Combine(logs, "app.log"), "second");
            Assert.False(FileHelper.DirectoryEmpty(logs));
            string log = File.ReadAllText(Path.Combine(logs, "app.log"));
            // Each entry is a timestamp and a colon, CRLF, a space and the message, then a blank
            // line.
            var entries = Regex.Matches(log, "(.+):\r\n (.+)\r\n\r\n").Cast<Match>();
            Assert.Equal(new[] { "first", "second" }, entries.Select(m => m.Groups[2].Value));
            Assert.All(entries, m => Assert.True(DateTime.Now - DateTime.Parse(m.Groups[1].Value) < TimeSpan.FromMinutes(1)));
            // The character count matches the byte size only while each character takes one byte,
            // as in these entries.
            Assert.Equal(log.Length, FileHelper.GetFileSize(Path.Combine(logs, "app.log")));
            Assert.Matches(@"^log-\d+\.log$", FileHelper.GenerateLogName());
            Directory.Delete(dir, true);
        }

        [Fact]
        public void IsEmpty_HoldsForNullFalseZeroAndEmptyTextOrSequences()
        {
            Assert.True(((object)null).IsEmpty());
            Assert.True(false.IsEmpty());
            Assert.False(true.IsEmpty());
            // Integer, double and decimal zeros all count as empty. Any nonzero value, such as
            // 0.5m, does not.
            Assert.True(0.IsEmpty());
            Assert.False(7.IsEmpty());
            Assert.True(0.0.IsEmpty());
            Assert.True(0m.IsEmpty());
            Assert.False(0.5m.IsEmpty());
            Assert.True("".IsEmpty());
            Assert.False("x".IsEmpty());
            Assert.True(new string[0].IsEmpty());
            Assert.False(new List<string> { "x" }.IsEmpty());
        }

        [Fact]
        public void StringHelper_PutsTimeBeforeDateInTheUICulture_AndSizesInUnits()
        {
            CultureInfo culture = CultureInfo.CurrentCulture, uiCulture = CultureInfo.CurrentUICulture;
            // With en-US as the culture and de-DE as the UI culture, the expected strings follow
            // German patterns with the time first, while the long form's day and month names are
            // English.
            CultureInfo.CurrentCulture = new CultureInfo("en-US");
            CultureInfo.CurrentUICulture = new CultureInfo("de-DE");
            try
            {
                var when = new DateTime(2024, 3, 9, 14, 5, 7);
                Assert.Equal("14:05 09.03.2024", when.ToShortTimeDateString());
                Assert.Equal("14:05:07 Saturday, 9. March 2024", when.ToLongTimeDateString());

                // Sizes step up by 1024. So 1023 stays in bytes, 1536 is 1.5 kB, and 1048575 shows
                // as 1024 kB because it sits just below the 1 MB threshold yet rounds up.
                Assert.Equal("1023 b", 1023L.ToReadableFileSize());
                Assert.Equal("1 kB", 1024L.ToReadableFileSize());
                Assert.Equal("1.5 kB", 1536L.ToReadableFileSize());
                Assert.Equal("1024 kB", (1024L * 1024 - 1).ToReadableFileSize());
                Assert.Equal("1 MB", (1024L * 1024).ToReadableFileSize());
                Assert.Equal("1 GB", (1024L * 1024 * 1024).ToReadableFileSize());
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
                CultureInfo.CurrentUICulture = uiCulture;
            }
        }
    }
}
