/*
 * Tests for the attribute, date and metadata steps. Each test fills a TaskRun's folder with files
 * and runs a script of [Step] sections with Key=Value lines, where {0} is replaced by that folder.
 * It then checks the files' attributes or dates on disk, or the dataset the step published.
 */
using System;
using System.IO;
using Xunit;

namespace BelveNex.Plugins.File.Tests
{
    public class AttributeStepsTests
    {
        [Fact]
        public void SetAttributesOnFilesFillsEachColumnOfTheResult()
        {
            using (var run = new TaskRun())
            {
                string file = run.Write("in/a.txt", "a");
                // FileMode=File with a *.txt mask selects the files in "in". AttributeFilter=+r
                // turns the read-only flag on.
                Assert.True(run.Run("[SetAttributes]\nFileMode=File\nSource={0}/in/*.txt\nAttributeFilter=+r\nResultDataset=r"));
                Assert.True((System.IO.File.GetAttributes(file) & FileAttributes.ReadOnly) != 0);
                // The test pins the whole result row in column order: the file's path, 0, null and
                // false. A change to any result column fails here.
                Assert.Equal(new object[] { file, 0, null, false }, run.Dataset("r").Rows[0]);
            }
        }

        [Fact]
        public void SetAttributesApplyToAllReachesTheFolderContents()
        {
            using (var run = new TaskRun())
            {
                string inner = run.Write("one/inner.txt", "i");
                string other = run.Write("two/inner.txt", "i");
                // The two steps differ only in ApplyType. ApplyToAll reaches the file inside
                // "one", while ApplyToFolder marks only the folder "two" itself.
                Assert.True(run.Run("[SetAttributes]\nFileMode=Folder\nSource={0}/one\nAttributeFilter=+r\nApplyType=ApplyToAll\n" +
                                    "[SetAttributes]\nFileMode=Folder\nSource={0}/two\nAttributeFilter=+r\nApplyType=ApplyToFolder"));
                Assert.True((System.IO.File.GetAttributes(inner) & FileAttributes.ReadOnly) != 0);
                Assert.True((System.IO.File.GetAttributes(other) & FileAttributes.ReadOnly) == 0);
                Assert.True((new DirectoryInfo(run.PathOf("two")).Attributes & FileAttributes.ReadOnly) != 0);
            }
        }

        [Fact]
        public void TouchSetsDatesAndLeavesReadOnlyFilesWhenAsked()
        {
            using (var run = new TaskRun())
            {
                string file = run.Write("in/a.txt", "a");
                string locked = run.Write("in/b.txt", "b");
                System.IO.File.SetAttributes(locked, FileAttributes.ReadOnly);
                DateTime before = System.IO.File.GetLastWriteTime(locked);
                // ReadOnlyOption=Ignore passes over the read-only b.txt, so its write date stays
                // as it was before the step. The assertion after the next one checks this.
                Assert.True(run.Run("[Touch]\nFileMode=File\nSource={0}/in/*.txt\nReadOnlyOption=Ignore\nTouchType=Absolute\n" +
                                    "HasLastWriteTime=true\nLastWriteTime.DateTimeExpression=2020-01-02 03:04:05"));
                Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5), System.IO.File.GetLastWriteTime(file));
                Assert.Equal(before, System.IO.File.GetLastWriteTime(locked));

                Assert.True(run.Run("[Touch]\nFileMode=File\nSource={0}/in/a.txt\nTouchType=Exact\n" +
                                    "HasLastWriteTime=true\nLastWriteTime.DateTimeExpression=2021-06-07 10:00:00"));
                // TouchType=Exact takes only the date from the expression and keeps the file's
                // time. Because the file was set to 2020-01-02 03:04:05, 2021-06-07 10:00:00 gives
                // 2021-06-07 03:04:05.
                Assert.Equal(new DateTime(2021, 6, 7, 3, 4, 5), System.IO.File.GetLastWriteTime(file));

                Directory.CreateDirectory(run.PathOf("in/sub"));
                // FileMode=File with a folder as Source touches the files in it but not its
                // subfolder. So "in/sub" keeps the 2019 date set by the step before.
                Assert.True(run.Run("[Touch]\nFileMode=Folder\nSource={0}/in/sub\nTouchType=Absolute\n" +
                                    "HasLastWriteTime=true\nLastWriteTime.DateTimeExpression=2019-05-06 07:08:09\n" +
                                    "[Touch]\nFileMode=File\nSource={0}/in\nReadOnlyOption=Ignore\nTouchType=Absolute\n" +
                                    "HasLastWriteTime=true\nLastWriteTime.DateTimeExpression=2018-01-01 00:00:00"));
                Assert.Equal(new DateTime(2019, 5, 6, 7, 8, 9), Directory.GetLastWriteTime(run.PathOf("in/sub")));
                Assert.Equal(new DateTime(2018, 1, 1), System.IO.File.GetLastWriteTime(file));

                // A read-only file keeps the flag when a date cannot be written.
                Assert.False(run.Run("[Touch]\nFileMode=File\nSource={0}/in/b.txt\nReadOnlyOption=Treat\nTouchType=Absolute\n" +
                                     "HasCreationTime=true\nCreationTime.DateTimeExpression=not a date"));
                Assert.True(System.IO.File.GetAttributes(locked).HasFlag(FileAttributes.ReadOnly));
            }
        }

        [Fact]
        public void GetFileMetadataPutsTheDetailColumnsOfEachFileIntoOneDataset()
        {
            using (var run = new TaskRun())
            {
                run.Write("in/a.txt", "123");
                run.Write("in/b.csv", "1,2");
                // File names a folder, and each file in it becomes one row.
                Assert.True(run.Run("[GetFileMetaData]\nFile={0}/in\nResultDataset=meta"));
                Assert.Equal(2, run.Dataset("meta").Rows.Count);
                Assert.Contains("a.txt", run.Column("meta", "Name"));
                // The file was written as "123", so its Size is 3.
                Assert.Contains("3", run.Column("meta", "Size"));
                // The detail column "Item type" is read as Item_type, so the space in a column
                // name becomes an underscore in the dataset.
                Assert.Contains("CSV File", run.Column("meta", "Item_type"));
            }
        }
    }
}
