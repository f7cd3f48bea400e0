/*
 * Exercises the folder sync step and the file, folder and file-comparison condition blocks through
 * TaskRun. Tree lists a folder's files as sorted paths relative to it, and the sync tests compare
 * those lists. The condition tests check which folders the bodies between a condition and [End]
 * created, and read the "condition: <value>" lines the host writes to the output.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace BelveNex.Plugins.File.Tests
{
    public class SyncAndConditionTests
    {
        private static string[] Tree(TaskRun run, string folder)
        {
            string root = run.PathOf(folder);
            // Substring drops the root and its separator, so A/s/two.txt is listed as s/two.txt;
            // the expected values use '/' between folders.
            return Directory.GetFiles(root, "*", SearchOption.AllDirectories)
                .Select(f => f.Substring(root.Length + 1)).OrderBy(f => f).ToArray();
        }

        [Fact]
        public void SynchronizeTwoWayCopiesEachSideToTheOtherAndExcludesOnlyWithoutExactCopy()
        {
            using (var run = new TaskRun())
            {
                run.Write("A/one.txt", "1");
                run.Write("A/s/two.txt", "2");
                run.Write("A/skip.tmp", "x");
                run.Write("B/three.txt", "3");
                // With ExactCopy=true the exclude mask is not applied. skip.tmp is copied to B
                // like the rest, and three.txt goes from B to A, so both folders end up with the
                // same four files.
                Assert.True(run.Run("[SynchronizeFolders]\nFolder1={0}/A\nFolder2={0}/B\nSyncType=TwoWay\nExactCopy=true\n" +
                                    "IncludeMask=*\nExcludeMask=*.tmp\nIncludeSubFolders=true\nResultDataset=sync"));
                Assert.Equal(new[] { "one.txt", "s/two.txt", "skip.tmp", "three.txt" }, Tree(run, "B"));
                Assert.Equal(new[] { "one.txt", "s/two.txt", "skip.tmp", "three.txt" }, Tree(run, "A"));
                // The result dataset's Destination column lists copied target paths, including the
                // one in subfolder s.
                Assert.Contains(run.PathOf("B/s/two.txt"), run.Column("sync", "Destination"));

                // Without ExactCopy the exclude mask holds, so later.txt reaches B but later.tmp
                // does not.
                run.Write("A/later.tmp", "x");
                run.Write("A/later.txt", "x");
                Assert.True(run.Run("[SynchronizeFolders]\nFolder1={0}/A\nFolder2={0}/B\nSyncType=TwoWay\n" +
                                    "ExcludeMask=*.tmp\nIncludeSubFolders=true"));
                Assert.Contains("later.txt", Tree(run, "B"));
                Assert.DoesNotContain("later.tmp", Tree(run, "B"));
            }
        }

        [Fact]
        public void SynchronizeMirroredExactCopyMakesFolder2LikeFolder1()
        {
            using (var run = new TaskRun())
            {
                run.Write("A/one.txt", "1");
                run.Write("A/s/two.txt", "2");
                run.Write("B/extra.txt", "3");
                // Mirrored with ExactCopy removes extra.txt, which A lacks, from B and copies A's
                // tree across.
                Assert.True(run.Run("[SynchronizeFolders]\nFolder1={0}/A\nFolder2={0}/B\nSyncType=Mirrored\nExactCopy=true\n" +
                                    "IncludeMask=*\nIncludeSubFolders=true"));
                Assert.Equal(new[] { "one.txt", "s/two.txt" }, Tree(run, "B"));

                // A Folder2 that does not exist makes the step fail with DirectoryDoesNotExist.
                Assert.False(run.Run("[SynchronizeFolders]\nFolder1={0}/A\nFolder2={0}/missing\nIncludeMask=*"));
                Assert.Contains("error " + Actions.FileError.DirectoryDoesNotExist + ":", run.Output);
            }
        }

        [Fact]
        public void IfFileExistsRunsItsBodyOnlyWhenAMatchingFileExists()
        {
            using (var run = new TaskRun())
            {
                run.Write("in/a.txt", "a");
                // A body runs only when its condition holds. The third block has an empty body and
                // tests that no zip file exists. ResultDataset makes the first block list the
                // files it matched.
                Assert.True(run.Run("[IfFileExists]\nFile={0}/in/*.txt\nMode=EXIST\nResultDataset=found\n[CreateFolder]\nFolder={0}/yes\n[End]\n" +
                                    "[IfFileExists]\nFile={0}/in/*.zip\nMode=EXIST\n[CreateFolder]\nFolder={0}/no\n[End]\n" +
                                    "[IfFileExists]\nFile={0}/in/*.zip\nMode=NONE\n[End]"));
                Assert.True(Directory.Exists(run.PathOf("yes")));
                Assert.False(Directory.Exists(run.PathOf("no")));
                Assert.Equal(new object[] { run.PathOf("in/a.txt") }, run.Column("found", "Name"));
                // The output ends with the last block's result, true, because Mode=NONE holds when
                // nothing matches. Carriage returns are removed first so the check works with
                // either line ending.
                Assert.EndsWith("condition: true\n", run.Output.Replace("\r", ""));
            }
        }

        [Fact]
        public void IfFolderExistsTellsAnExistingFolderFromAMissingOne()
        {
            using (var run = new TaskRun())
            {
                Directory.CreateDirectory(run.PathOf("in/sub"));
                // Mode=YES runs the body only for a folder that exists.
                Assert.True(run.Run("[IfFolderExists]\nFolder={0}/in/sub\nMode=YES\n[CreateFolder]\nFolder={0}/yes\n[End]\n" +
                                    "[IfFolderExists]\nFolder={0}/in/nosub\nMode=YES\n[CreateFolder]\nFolder={0}/no\n[End]"));
                Assert.True(Directory.Exists(run.PathOf("yes")));
                Assert.False(Directory.Exists(run.PathOf("no")));
            }
        }

        [Fact]
        public void IfCompareFilesComparesChecksumsAndSizes()
        {
            using (var run = new TaskRun())
            {
                run.Write("a.txt", "same");
                run.Write("b.txt", "same");
                run.Write("c.txt", "diff");
                // a and b have the same content, so their checksums match. a and c differ in
                // content but both hold four characters, so their sizes match.
                Assert.True(run.Run("[IfCompareFiles]\nFileA={0}/a.txt\nFileB={0}/b.txt\nCompareType=CheckSum\nCheckSumType=SHA256\n[End]\n" +
                                    "[IfCompareFiles]\nFileA={0}/a.txt\nFileB={0}/c.txt\nCompareType=CheckSum\nCheckSumType=MD5\n[End]\n" +
                                    "[IfCompareFiles]\nFileA={0}/a.txt\nFileB={0}/c.txt\nCompareType=Size\n[End]"));
                // There is one condition line per block, in order, and the value is the last word
                // on each line.
                Assert.Equal(new[] { "true", "false", "true" },
                    run.Output.Split('\n').Where(l => l.Contains("condition:")).Select(l => l.Split(' ').Last().Trim()));

                // A FileB that does not exist fails with ErrorFileNotExist.
                Assert.False(run.Run("[IfCompareFiles]\nFileA={0}/a.txt\nFileB={0}/none.txt\nCompareType=Size\n[End]"));
                Assert.Contains("error " + Actions.FileError.ErrorFileNotExist + ":", run.Output);
            }
        }
    }
}
