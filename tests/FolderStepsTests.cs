/*
 * Tests CreateFolder and ChangeFolder. A later step's relative folder name resolves under the
 * folder that ChangeFolder set, and a missing folder fails the run.
 */
using System.IO;
using Xunit;

namespace BelveNex.Plugins.File.Tests
{
    public class FolderStepsTests
    {
        [Fact]
        public void CreateFolderMakesANewFolderAndLeavesAnExistingOne()
        {
            using (var run = new TaskRun())
            {
                Directory.CreateDirectory(run.PathOf("old"));
                // The second CreateFolder meets an existing folder; this is noted in Output but
                // does not fail the run.
                Assert.True(run.Run("[CreateFolder]\nFolder={0}/new\n[CreateFolder]\nFolder={0}/old"));
                Assert.True(Directory.Exists(run.PathOf("new")));
                Assert.Contains("already exists", run.Output);
            }
        }

        [Fact]
        public void ChangeFolderSetsTheCurrentFolderAndReportsAMissingOne()
        {
            using (var run = new TaskRun())
            {
                run.Write("here/a.txt", "a");
                // "made" has no root, so it is created under here.
                Assert.True(run.Run("[ChangeFolder]\nFolder={0}/here\n[CreateFolder]\nFolder=made"));
                Assert.True(Directory.Exists(run.PathOf("here/made")));

                Assert.False(run.Run("[ChangeFolder]\nFolder={0}/missing"));
                Assert.Contains("error " + Actions.FileError.CouldNotLocateFolder + ":", run.Output);
            }
        }
    }
}
