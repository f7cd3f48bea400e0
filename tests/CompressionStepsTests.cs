/*
 * Tests for the Compress, Decompress and Verify steps. A small tree of files is built and packed
 * into zip archives. The archive entries are read back with SharpZipLib, or the files are
 * extracted again, and the output is checked. Errors are found in the run's Output, in the form
 * "error <code>:" or "error: <message>".
 */
using System.IO;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace BelveNex.Plugins.File.Tests
{
    public class CompressionStepsTests
    {
        /// <summary>
        /// The names are sorted, so the assertions do not depend on the order of entries in the
        /// archive. Nested names use "/" as the separator.
        /// </summary>
        private static string[] Entries(string archive)
        {
            using (var zip = new ZipFile(archive))
                return zip.Cast<ZipEntry>().Select(e => e.Name).OrderBy(n => n).ToArray();
        }

        /// <summary>
        /// The fixture has two top-level files, one of them a .tmp, and one file in "sub". The
        /// caller owns the run and disposes it.
        /// </summary>
        private static TaskRun Tree()
        {
            var run = new TaskRun();
            run.Write("in/a.txt", "aaa");
            run.Write("in/sub/b.txt", "bbb");
            run.Write("in/x.tmp", "tmp");
            return run;
        }

        [Fact]
        public void CompressKeepsTheFolderStructureLeavesOutTheMaskAndAppends()
        {
            using (var run = Tree())
            {
                // The first step names its archive without ".zip", and the assertions read
                // tree.zip. It leaves out *.tmp, and the second step appends x.tmp. The third step
                // omits PreserveFolderStructure, so sub/b.txt lands at the root of flat.zip.
                Assert.True(run.Run("[Compress]\nSource={0}/in/*\nArchiveFile={0}/out/tree\nIncludeSubFolders=true\n" +
                                    "PreserveFolderStructure=true\nExcludeMask=*.tmp\nCompressionlvl=9\n" +
                                    "[Compress]\nSource={0}/in/x.tmp\nArchiveFile={0}/out/tree.zip\nAppend=true\n" +
                                    "[Compress]\nSource={0}/in/*\nArchiveFile={0}/out/flat.zip\nIncludeSubFolders=true"));
                Assert.Equal(new[] { "a.txt", "sub/b.txt", "x.tmp" }, Entries(run.PathOf("out/tree.zip")));
                Assert.Equal(new[] { "a.txt", "b.txt", "x.tmp" }, Entries(run.PathOf("out/flat.zip")));

                // Without Append, an existing flat.zip makes the step fail with FileAlreadyExist.
                Assert.False(run.Run("[Compress]\nSource={0}/in/*\nArchiveFile={0}/out/flat.zip"));
                Assert.Contains("error " + Actions.FileError.FileAlreadyExist + ":", run.Output);
            }
        }

        [Fact]
        public void DecompressExtractsWithThePasswordAndRefusesAWrongOne()
        {
            using (var run = Tree())
            {
                // The archive is password protected. The first extraction keeps folders and skips
                // *.tmp. The second omits PreserveFolderStructure, so it flattens the tree and
                // b.txt lands directly in "flat".
                Assert.True(run.Run("[Compress]\nSource={0}/in/*\nArchiveFile={0}/secret.zip\nIncludeSubFolders=true\nPreserveFolderStructure=true\nbpassword=true\nPassword=pw\n" +
                                    "[Decompress]\nArchiveFile={0}/secret.zip\nDestination={0}/kept\nPassword=pw\nPreserveFolderStructure=true\nExcludeMask=*.tmp\n" +
                                    "[Decompress]\nArchiveFile={0}/secret.zip\nDestination={0}/flat\nPassword=pw"));
                Assert.Equal("bbb", System.IO.File.ReadAllText(run.PathOf("kept/sub/b.txt")));
                Assert.False(System.IO.File.Exists(run.PathOf("kept/x.tmp")));
                Assert.Equal("bbb", System.IO.File.ReadAllText(run.PathOf("flat/b.txt")));

                // A wrong password is reported as a message without an error code.
                Assert.False(run.Run("[Decompress]\nArchiveFile={0}/secret.zip\nDestination={0}/wrong\nPassword=nope"));
                Assert.Contains("error: Invalid password", run.Output);
            }
        }

        [Fact]
        public void VerifyReportsAGoodAndADamagedArchiveAndNeverAMissingOne()
        {
            using (var run = Tree())
            {
                Assert.True(run.Run("[Compress]\nSource={0}/in/*\nArchiveFile={0}/z/good.zip\n" +
                                    "[Compress]\nSource={0}/in/*\nArchiveFile={0}/z/bad.zip"));
                byte[] bytes = System.IO.File.ReadAllBytes(run.PathOf("z/bad.zip"));
                // All bits of one byte inside bad.zip are flipped to damage it.
                bytes[40] ^= 0xFF;
                System.IO.File.WriteAllBytes(run.PathOf("z/bad.zip"), bytes);
                Assert.True(run.Run("[Verify]\nArchiveFile={0}/z/good.zip\nResultVariable=good\n" +
                                    "[Verify]\nArchiveFile={0}/z/*.zip\nResultVariable=all\nResultDataset=report\n" +
                                    "[Verify]\nArchiveFile={0}/z/none.zip\nResultVariable=none"));
                Assert.Equal(true, run.Variable("good"));
                Assert.Equal(false, run.Variable("all"));
                Assert.Equal(false, run.Variable("none"));
                // The report has one Verified row for each archive, one false and one true.
                Assert.Equal(new object[] { false, true }, run.Column("report", "Verified").OrderBy(v => (bool)v));

                // An empty ResultVariable counts as missing, and the parameter name appears in
                // upper case in the message.
                Assert.False(run.Run("[Verify]\nArchiveFile={0}/z/good.zip\nResultVariable="));
                Assert.Contains("Required parameter RESULTVARIABLE is missing", run.Output);
            }
        }
    }
}
