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
                Assert.True(run.Run(
                    "[Get]\nSource={0}/data/a.txt\nInfoType=File\nFileProperty=Size\nResultVariable=size\n" +
                    "[Get]\nSource={0}/data\nInfoType=Folder\nCalculateSize=true\nResultDataset=info"));
                Assert.Equal("6", run.Variable("size"));
                Assert.Equal(new object[] { run.PathOf("data") }, run.Column("info", "Fullname"));
                Assert.Equal(new object[] { 10L }, run.Column("info", "Size"));
            }
        }
    }
}
