/*
 * Checks that LrcInfoInit sorts entries from lines with several tags, skips ID-tag and untagged
 * lines, numbers and chains the entries, copies ItemWidth, and returns false for a missing file.
 */
using System;
using System.IO;
using System.Linq;
using VALNETO.LrcInfo;
using Xunit;

namespace AudioPlay.Tests
{
    public class LrcInfoInitTests
    {
        [Fact]
        public void LoadLrcFile_SortsNumbersAndChainsEndTimes()
        {
            string fileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".lrc");
            // The ti and offset lines fail the time pattern and are dropped, so the offset is not
            // applied. "no tag" is dropped too. The chorus line yields entries at 1 s and 20.123
            // s.
            File.WriteAllText(fileName,
                "[ti:Title]\n[offset:500]\n[00:10.50]third\n[00:01.00][00:20.123]chorus\nno tag\n[00:05]second\n");
            try
            {
                LrcInfoInit lrcInfoInit = new LrcInfoInit { ItemWidth = 310 };
                Assert.True(lrcInfoInit.LoadLrcFile(fileName));

                // Sorting puts chorus both first and last.
                Assert.Equal(new[] { "chorus", "second", "third", "chorus" }, lrcInfoInit.ListLrc.Select(l => l.LrcText));
                Assert.Equal(new[] { 1, 2, 3, 4 }, lrcInfoInit.ListLrc.Select(l => l.LrcNo));
                TimeSpan[] begins = { TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(5), TimeSpan.FromMilliseconds(10500), TimeSpan.FromMilliseconds(20123) };
                Assert.Equal(begins, lrcInfoInit.BuildTimeSpanArr());
                // Each end time is the next line's begin time, and the last is Zero.
                Assert.Equal(begins.Skip(1).Append(TimeSpan.Zero), lrcInfoInit.ListLrc.Select(l => l.LrcEndTime));
                Assert.All(lrcInfoInit.ListLrc, l => Assert.Equal(310, l.ItemWidth));
            }
            finally
            {
                File.Delete(fileName);
            }
        }

        [Fact]
        public void LoadLrcFile_MissingFileGivesFalse()
        {
            // A random name in the temp folder, so the file does not exist.
            Assert.False(new LrcInfoInit().LoadLrcFile(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".lrc")));
        }
    }
}
