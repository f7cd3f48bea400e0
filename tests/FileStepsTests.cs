/*
 * Runs the Copy, Move, Rename and File.Delete steps end to end. Each test lays out files with
 * run.Write, which returns the written file's path. It then runs a step script in which {0} stands
 * for the run's root folder, and checks the disk, a named dataset's column or the "error <code>:"
 * text in Output. Run returns false when a step fails without ContinueOnError. Later runs in a
 * test reuse the same folder, so they see the files that earlier steps left behind.
 */
using System.IO;
using System.Linq;
using BelveNex.Plugins.File.Actions;
using Xunit;

namespace BelveNex.Plugins.File.Tests
{
    public class FileStepsTests
    {
        [Fact]
        public void CopyTakesPipedMasksIntoSubfoldersAndKeepsTheFolderStructure()
        {
            // Source masks are split on '|', so *.txt and *.log both match. IncludeSubFolders
            // reaches in/sub/c.txt, PreserveFolderStructure recreates sub under out, and a
            // Destination of "*" keeps each file name.
            using (var run = new TaskRun())
            {
                run.Write("in/a.txt", "a");
                run.Write("in/b.log", "b");
                run.Write("in/skip.dat", "s");
                run.Write("in/sub/c.txt", "c");
                Assert.True(run.Run("[Copy]\nFileMode=FilesByFile\nSource={0}/in/*.txt|*.log\nDestination={0}/out/*\n" +
                                    "IncludeSubFolders=true\nPreserveFolderStructure=true\nResultDataset=copied"));
                // c.txt lands at out/sub/c.txt rather than out/c.txt, because its folder relative
                // to in is kept.
                Assert.Equal("c", System.IO.File.ReadAllText(run.PathOf("out/sub/c.txt")));
                Assert.True(System.IO.File.Exists(run.PathOf("out/b.log")));
                Assert.False(System.IO.File.Exists(run.PathOf("out/skip.dat")));
                // There are three rows, one each for a.txt, b.log and sub/c.txt; skip.dat matches
                // neither mask, so it gets no row.
                Assert.Equal(3, run.Dataset("copied").Rows.Count);
            }
        }

        [Fact]
        public void CopyResolvesAWildcardDestinationName()
        {
            using (var run = new TaskRun())
            {
                run.Write("in/report.txt", "r");
                // The "*" in "*.bak" takes the source's base name and the extension is swapped, so
                // report.txt becomes report.bak.
                Assert.True(run.Run("[Copy]\nFileMode=FilesByFile\nSource={0}/in/report.txt\nDestination={0}/out/*.bak"));
                Assert.True(System.IO.File.Exists(run.PathOf("out/report.bak")));
            }
        }

        [Fact]
        public void CopyOverwriteRulesKeepAnExistingNewerOrReadOnlyFile()
        {
            using (var run = new TaskRun())
            {
                run.Write("in/a.txt", "new");
                string target = run.Write("out/a.txt", "old");
                // Without OverwriteIfExist, an existing out/a.txt is a failure, so Run returns
                // false and Output carries the FileAlreadyExist code.
                Assert.False(run.Run("[Copy]\nFileMode=FilesByFile\nSource={0}/in/a.txt\nDestination={0}/out/*"));
                Assert.Contains("error " + FileError.FileAlreadyExist + ":", run.Output);

                // With the target dated a day after the source, this set of flags keeps the target
                // and writes FileIsNewer in the row. ContinueOnError lets Run succeed.
                System.IO.File.SetLastWriteTime(target, System.DateTime.Now.AddDays(1));
                Assert.True(run.Run("[Copy]\nFileMode=FilesByFile\nSource={0}/in/a.txt\nDestination={0}/out/*\n" +
                                    "OverwriteIfExist=true\nOverwriteNewer=true\nContinueOnError=true\nResultDataset=r"));
                Assert.Equal("old", System.IO.File.ReadAllText(target));
                Assert.Equal(new object[] { FileError.FileIsNewer }, run.Column("r", "Result"));

                // Dating the target back a day takes the newer-file case out, so here only the
                // read-only attribute stops the overwrite.
                System.IO.File.SetLastWriteTime(target, System.DateTime.Now.AddDays(-1));
                System.IO.File.SetAttributes(target, FileAttributes.ReadOnly);
                Assert.True(run.Run("[Copy]\nFileMode=FilesByFile\nSource={0}/in/a.txt\nDestination={0}/out/*\n" +
                                    "OverwriteIfExist=true\nContinueOnError=true\nResultDataset=r"));
                Assert.Equal("old", System.IO.File.ReadAllText(target));

                // OverwriteReadOnly lets the read-only target be replaced; nothing fails, so no
                // ContinueOnError is needed.
                Assert.True(run.Run("[Copy]\nFileMode=FilesByFile\nSource={0}/in/a.txt\nDestination={0}/out/*\n" +
                                    "OverwriteIfExist=true\nOverwriteReadOnly=true"));
                Assert.Equal("new", System.IO.File.ReadAllText(target));
            }
        }

        [Fact]
        public void CopyInFolderModeCopiesTheFolderTree()
        {
            using (var run = new TaskRun())
            {
                run.Write("in/a.txt", "a");
                run.Write("in/sub/c.txt", "c");
                Assert.True(run.Run("[Copy]\nFileMode=Folder\nSource={0}/in\nDestination={0}/out"));
                Assert.Equal("c", System.IO.File.ReadAllText(run.PathOf("out/in/sub/c.txt")));
            }
        }

        [Fact]
        public void MoveTakesFilesAndFolders()
        {
            using (var run = new TaskRun())
            {
                run.Write("in/a.txt", "a");
                run.Write("in/b.txt", "b");
                run.Write("in/sub/c.txt", "c");
                // The first Move takes only the top-level .txt files in in, since
                // IncludeSubFolders is not set. The second Move carries the whole sub folder into
                // out as out/sub.
                Assert.True(run.Run("[Move]\nFileMode=File\nSource={0}/in/*.txt\nDestination={0}/out/*\nResultDataset=moved\n" +
                                    "[Move]\nFileMode=Folder\nSource={0}/in/sub\nDestination={0}/out"));
                Assert.Equal(new[] { "a.txt", "b.txt" }, Directory.GetFiles(run.PathOf("out")).Select(Path.GetFileName).OrderBy(n => n));
                // GetFiles is not recursive, so this checks only the top level of in; in/sub is
                // checked separately below.
                Assert.Empty(Directory.GetFiles(run.PathOf("in")));
                Assert.True(System.IO.File.Exists(run.PathOf("out/sub/c.txt")));
                Assert.False(Directory.Exists(run.PathOf("in/sub")));
                Assert.Equal(new object[] { FileError.FileMove, FileError.FileMove }, run.Column("moved", "Result"));

                // A folder merged into an existing one keeps its source when a file was refused.
                run.Write("src/f/keep.txt", "new");
                run.Write("src/f/one.txt", "1");
                run.Write("out/f/keep.txt", "old");
                // out/f/keep.txt already exists and no overwrite flag is given, so that file is
                // refused. ContinueOnError keeps Run true while one.txt still moves.
                Assert.True(run.Run("[Move]\nFileMode=Folder\nSource={0}/src/f\nDestination={0}/out\nMergeIfFolderExist=true\nContinueOnError=true"));
                Assert.Equal("new", System.IO.File.ReadAllText(run.PathOf("src/f/keep.txt")));
                Assert.Equal("old", System.IO.File.ReadAllText(run.PathOf("out/f/keep.txt")));
                Assert.True(System.IO.File.Exists(run.PathOf("out/f/one.txt")));
            }
        }

        [Fact]
        public void AnAccessDeniedThatTheTaskGoesOnFromShowsInTheResultRow()
        {
            using (var run = new TaskRun())
            {
                run.Write("in/a.txt", "a");
                run.Write("out/a.txt", "old");
                // out/a.txt, in/locked.txt and B/s.txt are each passed to Lock. Every step below
                // meets one of them and, with ContinueOnError, records its code in its dataset
                // instead of stopping the task.
                run.Lock("out/a.txt");
                run.Write("in/locked.txt", "l");
                run.Lock("in/locked.txt");
                run.Write("A/s.txt", "new");
                // B/s.txt is dated 2000, so A/s.txt is the newer side and the two-way sync tries
                // to write over the locked copy in B.
                System.IO.File.SetLastWriteTime(run.Write("B/s.txt", "old"), new System.DateTime(2000, 1, 1));
                run.Lock("B/s.txt");
                Assert.True(run.Run("[Copy]\nFileMode=FilesByFile\nSource={0}/in/a.txt\nDestination={0}/out/*\nOverwriteIfExist=true\nContinueOnError=true\nResultDataset=copy\n" +
                                    "[File.Delete]\nFileMode=File\nSource={0}/in/locked.txt\nContinueOnError=true\nResultDataset=delete\n" +
                                    "[Rename]\nFileMode=File\nSource={0}/in/locked.txt\nDestination={0}/in/*.bak\nContinueOnError=true\nResultDataset=rename\n" +
                                    "[SynchronizeFolders]\nFolder1={0}/A\nFolder2={0}/B\nSyncType=TwoWay\nIncludeMask=*\nContinueOnError=true\nResultDataset=sync"));
                // Each step reports the failure with its own code:
                // AccessDeniedInSourceOrDestination for Copy, FilePermissionFailed for Delete,
                // AccessDenied for Rename and LowPermission for the sync.
                Assert.Equal(new object[] { FileError.AccessDeniedInSourceOrDestination }, run.Column("copy", "Result"));
                Assert.Equal(new object[] { FileError.FilePermissionFailed }, run.Column("delete", "Result"));
                Assert.Equal(new object[] { FileError.AccessDenied }, run.Column("rename", "Result"));
                Assert.Equal(FileError.LowPermission, run.Column("sync", "Result")[0]);
            }
        }

        [Fact]
        public void RenameChangesFileExtensionsAndAFolderName()
        {
            using (var run = new TaskRun())
            {
                run.Write("in/a.txt", "a");
                run.Write("in/sub/c.txt", "c");
                // The file Rename has no IncludeSubFolders, so in/sub/c.txt keeps its name. The
                // folder Rename gives only a bare name as Destination, and sub becomes in/renamed.
                Assert.True(run.Run("[Rename]\nFileMode=File\nSource={0}/in/*.txt\nDestination={0}/in/*.bak\n" +
                                    "[ChangeFolder]\nFolder={0}/in\n[Rename]\nFileMode=Folder\nSource={0}/in/sub\nDestination=renamed"));
                Assert.True(System.IO.File.Exists(run.PathOf("in/a.bak")));
                Assert.False(System.IO.File.Exists(run.PathOf("in/a.txt")));
                Assert.True(System.IO.File.Exists(run.PathOf("in/renamed/c.txt")));
            }
        }

        [Fact]
        public void DeleteRemovesFilesAndNestedFoldersAndReportsNoMatch()
        {
            using (var run = new TaskRun())
            {
                run.Write("in/a.txt", "a");
                run.Write("in/keep.log", "k");
                run.Write("in/r.dat", "r");
                run.Write("tree/x/y/z.txt", "z");
                Assert.True(run.Run("[File.Delete]\nFileMode=File\nSource={0}/in/*.txt\nResultDataset=deleted\n" +
                                    "[File.Delete]\nFileMode=Folder\nSource={0}/tree/*\nIncludeSubFolders=true\nResultDataset=folders\n" +
                                    "[File.Delete]\nFileMode=File\nSource={0}/in/r.dat\nRecycle=true"));
                // Only keep.log survives: a.txt went to the *.txt mask and r.dat to the recycled
                // delete.
                Assert.Equal(new[] { "keep.log" }, Directory.GetFiles(run.PathOf("in")).Select(Path.GetFileName));
                Assert.Empty(Directory.GetFileSystemEntries(run.PathOf("tree")));
                // The Source column lists tree/x/y before tree/x, so the deeper folder comes
                // first.
                Assert.Equal(new object[] { run.PathOf("tree/x/y"), run.PathOf("tree/x") }, run.Column("folders", "Source"));

                // A mask that matches nothing is a failure, reported with the FileListAvailable
                // code.
                Assert.False(run.Run("[File.Delete]\nFileMode=File\nSource={0}/in/*.zip"));
                Assert.Contains("error " + FileError.FileListAvailable + ":", run.Output);
            }
        }
    }
}
