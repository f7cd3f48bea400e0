/*
 * Checks the file-waiting and file-looping script steps by running small scripts through TaskRun
 * and then inspecting its variables, datasets, output and folders. Tests that wait start a delayed
 * background change with Later, so the waiting step is already running when the change happens.
 */
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace BelveNex.Plugins.File.Tests
{
    public class WaitAndLoopTests
    {
        /// <summary>
        /// Sleeps on a thread-pool thread, then runs the action. Callers wait on the returned task
        /// so that any exception from the action is raised and the change is finished before they
        /// assert.
        /// </summary>
        private static Task Later(int milliseconds, System.Action action)
        {
            return Task.Run(() =>
            {
                Thread.Sleep(milliseconds);
                action();
            });
        }

        [Fact]
        public void WaitForFileEndsWhenAFileIsCreatedInTheWatchedFolder()
        {
            using (var run = new TaskRun())
            {
                Directory.CreateDirectory(run.PathOf("in"));
                // The delay gives the WaitForFile step time to start watching before the file
                // appears.
                Task writer = Later(1500, () => System.IO.File.WriteAllText(run.PathOf("in/new.txt"), "n"));
                Assert.True(run.Run("[WaitForFile]\nFile={0}/in\nMode=WaitUntilCreated\nResultVariable=created\nResultDataset=info"));
                writer.Wait();
                Assert.Equal(run.PathOf("in/new.txt"), run.Variable("created"));
                Assert.Single(run.Dataset("info").Rows);
            }
        }

        [Fact]
        public void WaitForFileFindsAnExistingFileAndWaitsUntilAllAreDeletedOrRenamedAway()
        {
            using (var run = new TaskRun())
            {
                run.Write("in/a.txt", "a");
                run.Write("in/b.txt", "b");
                Task remover = Later(1500, () =>
                {
                    // Renamed by another program, as a user would: the watcher reports it as a rename.
                    System.Diagnostics.Process.Start("mv", run.PathOf("in/a.txt") + " " + run.PathOf("in/a.bak")).WaitForExit();
                    Thread.Sleep(1500);
                    System.IO.File.Delete(run.PathOf("in/b.txt"));
                });
                // The first step ends as soon as it finds an existing match. The second ends only
                // after a.txt is renamed to .bak, which no longer matches *.txt, and b.txt is
                // deleted.
                Assert.True(run.Run("[WaitForFile]\nFile={0}/in/*.txt\nMode=WaitUntilAnyCreated\nResultVariable=any\n" +
                                    "[WaitForFile]\nFile={0}/in/*.txt\nMode=WaitUntilAllDeleted\nResultVariable=gone"));
                Assert.False(System.IO.File.Exists(run.PathOf("in/b.txt")));
                remover.Wait();
                Assert.StartsWith(run.PathOf("in/"), (string)run.Variable("any"));
            }
        }

        [Fact]
        public void LoopFilesRunsItsBodyForEachItemInTheChosenOrder()
        {
            using (var run = new TaskRun())
            {
                run.Write("in/a.txt", "aaa");
                run.Write("in/b.txt", "b");
                run.Write("in/c.txt", "cc");
                Directory.CreateDirectory(run.PathOf("in/sub"));
                Assert.True(run.Run("[LoopFiles]\nFolder={0}/in\nSorting=Descending\nSortOn=Size\nOnlyFileName=true\n" +
                                    "ResultVariable=name\nResultDataset=item\n[CreateFolder]\nFolder={0}/out/%name%\n[End]"));
                // Descending by size gives a.txt (3 bytes), c.txt (2), b.txt (1). The sub folder
                // is not listed, and OnlyFileName strips the folder from each name.
                Assert.Equal(new[] { "a.txt", "c.txt", "b.txt" },
                    run.Output.Split('\n').Where(l => l.Contains("variable name =")).Select(l => l.Split('=')[1].Trim()));
                // Three folders show that the CreateFolder body ran once per file.
                Assert.Equal(3, Directory.GetDirectories(run.PathOf("out")).Length);

                Assert.True(run.Run("[LoopFiles]\nFolder={0}/in\nMode=OnlyFolders\nSorting=Ascending\nSortOn=Name\nResultVariable=name\n[End]"));
                // OnlyFolders leaves sub as the only item, and without OnlyFileName the variable
                // holds its full path.
                Assert.Equal(run.PathOf("in/sub"), run.Variable("name"));
            }
        }
    }
}
