/*
 * Tests File.Get for a single file's property, a folder's details, a mixed listing and a volume
 * figure. The values are read back as variables or dataset columns.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace BelveNex.Plugins.File.Tests
{
    public class GetStepTests
    {
        [Fact]
        public void GetPutsAFilePropertyIntoAVariableAndAFolderIntoADataset()
        {
            using (var run = new TaskRun())
            {
                run.Write("data/a.txt", "123456");
                run.Write("data/sub/b.txt", "1234");
                // a.txt holds six characters, so Size becomes the string "6". CalculateSize on
                // data adds the 4 bytes of sub/b.txt for a total of 10, typed as long.
                Assert.True(run.Run(
                    "[File.Get]\nSource={0}/data/a.txt\nInfoType=File\nFileProperty=Size\nResultVariable=size\n" +
                    "[File.Get]\nSource={0}/data\nInfoType=Folder\nCalculateSize=true\nResultDataset=info"));
                Assert.Equal("6", run.Variable("size"));
                Assert.Equal(new object[] { run.PathOf("data") }, run.Column("info", "Fullname"));
                // Parent is the folder that holds data, which is the run's root.
                Assert.Equal(new object[] { run.Root }, run.Column("info", "Parent"));
                Assert.Equal(new object[] { 10L }, run.Column("info", "Size"));
            }
        }

        [Fact]
        public void GetListsFilesAndFoldersTogetherAndReadsAVolume()
        {
            using (var run = new TaskRun())
            {
                run.Write("data/a.txt", "1");
                Directory.CreateDirectory(run.PathOf("data/sub"));
                Assert.True(run.Run("[File.Get]\nSource={0}/data/*\nInfoType=FileandFolder\nResultDataset=info\n" +
                                    "[File.Get]\nInfoType=Volume\nVolumeName=/\nVolumeInfo=TotalSizeofDrive\nResultVariable=total"));
                // IsDirectory is stored as text; sorting puts the file's "false" before the
                // folder's "true".
                Assert.Equal(new object[] { "false", "true" }, run.Column("info", "IsDirectory").OrderBy(v => (string)v));
                Assert.True(long.Parse((string)run.Variable("total")) > 0);

                // A mask that matches nothing fails with NoFilesFound.
                Assert.False(run.Run("[File.Get]\nSource={0}/data/*.zip\nInfoType=File\nResultVariable=x"));
                Assert.Contains("error " + Actions.FileError.NoFilesFound + ":", run.Output);
            }
        }
    }
}
