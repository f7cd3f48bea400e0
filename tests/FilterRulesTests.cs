using System;
using System.IO;
using System.Linq;
using Xunit;

namespace BelveNex.Plugins.File.Tests
{
    /// <summary>The listing rules the file steps rest on, seen through Get's dataset.</summary>
    public class FilterRulesTests
    {
        /// <summary>
        /// Appends the filter lines to a fixed File.Get script and runs it into the dataset named
        /// found. The names are sorted so the asserts do not depend on listing order.
        /// </summary>
        private static string[] Names(TaskRun run, string filters)
        {
            Assert.True(run.Run("[File.Get]\nSource={0}/in/*\nInfoType=File\nResultDataset=found\n" + filters));
            return run.Column("found", "Filename").Cast<string>().OrderBy(n => n).ToArray();
        }

        [Fact]
        public void ExcludeMaskTakesPipedWildcardsOrARegularExpression()
        {
            using (var run = new TaskRun())
            {
                foreach (string name in new[] { "a1.txt", "a22.txt", "b.txt", "c.log" })
                    run.Write("in/" + name, name);
                // *.log drops c.log and b* drops b.txt, which leaves the two a files.
                Assert.Equal(new[] { "a1.txt", "a22.txt" }, Names(run, "ExcludeMask=*.log|b*"));
                // As a regular expression, ^a\d\.txt$ allows exactly one digit, so a1.txt is
                // excluded and a22.txt stays.
                Assert.Equal(new[] { "a22.txt", "b.txt", "c.log" }, Names(run, "ExcludeMask=^a\\d\\.txt$\nExcludeRegularExpression=true"));
            }
        }

        [Fact]
        public void OlderAndNewerCompareTheLastWriteTime()
        {
            using (var run = new TaskRun())
            {
                System.IO.File.SetLastWriteTime(run.Write("in/old.txt", "o"), new DateTime(2020, 1, 1, 12, 0, 0));
                System.IO.File.SetLastWriteTime(run.Write("in/edge.txt", "e"), new DateTime(2022, 1, 1, 12, 0, 0));
                System.IO.File.SetLastWriteTime(run.Write("in/new.txt", "n"), new DateTime(2024, 1, 1, 12, 0, 0));
                // A file dated exactly at the limit counts as older but not as newer: edge.txt is
                // listed here and missing in the next assert.
                Assert.Equal(new[] { "edge.txt", "old.txt" },
                    Names(run, "HasIfOlderThan=true\nIfOlderThan.DateTimeExpression=2022-01-01 12:00:00"));
                Assert.Equal(new[] { "new.txt" },
                    Names(run, "HasIfNewerThan=true\nIfNewerThan.DateTimeExpression=2022-01-01 12:00:00"));
            }
        }

        [Fact]
        public void AttributeRulesAndMatchCaseNarrowTheList()
        {
            using (var run = new TaskRun())
            {
                System.IO.File.SetAttributes(run.Write("in/locked.txt", "l"), FileAttributes.ReadOnly);
                run.Write("in/open.TXT", "o");
                Assert.Equal(new[] { "locked.txt" }, Names(run, "AttributesBinder.AttributeFilter=+r\nAttributesBinder.ReadOnly=Set"));
                Assert.Equal(new[] { "open.TXT" }, Names(run, "AttributesBinder.AttributeFilter=-r\nAttributesBinder.ReadOnly=Clear"));
                // With MatchCase, *.txt misses open.TXT; with MatchCase=false both files match.
                Assert.True(run.Run("[File.Get]\nSource={0}/in/*.txt\nInfoType=File\nMatchCase=true\nResultDataset=found"));
                Assert.Equal(new object[] { "locked.txt" }, run.Column("found", "Filename"));
                Assert.True(run.Run("[File.Get]\nSource={0}/in/*.txt\nInfoType=File\nMatchCase=false\nResultDataset=found"));
                Assert.Equal(2, run.Dataset("found").Rows.Count);
            }
        }
    }
}
