/*
 * Tests for the steps that write, read, join, split, hash, convert and loop over file content.
 * Each test writes input into a TaskRun's folder and runs one or more steps in one script. It then
 * compares the files, variables or datasets with values worked out by hand. For every failure
 * case, the test checks that Run returns false and that Output holds the expected FileError code.
 * Steps in one script share variables, so a later step can use %name% set by an earlier one.
 */
using System.IO;
using System.Linq;
using BelveNex.Plugins.File.Actions;
using Xunit;

namespace BelveNex.Plugins.File.Tests
{
    public class ContentStepsTests
    {
        [Fact]
        public void WriteToFileOverwritesAndAppendsWithItsControlCharacterMarkers()
        {
            using (var run = new TaskRun())
            {
                // Replace=<N> turns the marker into a NUL character. "one<N>" becomes "one" plus
                // NUL, which is 4 characters, so n is 4. The appended "two" follows a line break.
                Assert.True(run.Run("[WriteToFile]\nFile={0}/w/out.txt\nDataToWrite=one<N>\nReplace=<N>\nFileModify=OverwriteFile\nEncodingType=Utf8\nResultVariable=n\n" +
                                    "[WriteToFile]\nFile={0}/w/out.txt\nDataToWrite=two\nFileModify=Append\nEncodingType=Utf8"));
                Assert.Equal("one\0" + System.Environment.NewLine + "two", System.IO.File.ReadAllText(run.PathOf("w/out.txt")));
                Assert.Equal(4, run.Variable("n"));
            }
        }

        [Fact]
        public void ReadFromFileReadsFromAPositionAtMostMaxBytesAndReplacesControlCharacters()
        {
            using (var run = new TaskRun())
            {
                // Positions count from 1. Position 3 is "c", and 5 bytes reach "c", NUL, "d", "e"
                // and "f". NUL becomes "[0]" and the next position is 8. The form feed at position
                // 8 is not read, so NP has nothing to replace.
                run.Write("in.txt", "abc\0def\fghi");
                Assert.True(run.Run("[ReadFromFile]\nFile={0}/in.txt\nEncodingType=Utf8\nReadFromPosition=3\nMAXBYTES=5\n" +
                                    "ReplaceNull=true\nReplace=[0]\nReplaceNP=true\nNP=[FF]\nResultVariable=text\nBytesVariable=n\nNewPositionVariable=pos"));
                Assert.Equal("c[0]def", run.Variable("text"));
                Assert.Equal(5, run.Variable("n"));
                Assert.Equal(8L, run.Variable("pos"));

                // A missing file gives ErrorFileNotExist here, a different code from the one
                // CalculateFileChecksum uses.
                Assert.False(run.Run("[ReadFromFile]\nFile={0}/none.txt\nResultVariable=text"));
                Assert.Contains("error " + FileError.ErrorFileNotExist + ":", run.Output);

                // An abort while the text is read stops the task as an abort, not as a read error.
                run.Write("big.txt", new string('x', 32 << 20));
                // The thread waits until run.Action changes to the new step's object and then
                // flags it as aborting. 32 << 20 characters (32 MiB) keep the read going long
                // enough for the flag to land.
                var previous = run.Action;
                var aborter = new System.Threading.Thread(() =>
                {
                    while (run.Action == previous)
                        System.Threading.Thread.Sleep(1);
                    run.Action.IsAborting = true;
                });
                aborter.Start();
                Assert.False(run.Run("[ReadFromFile]\nFile={0}/big.txt\nEncodingType=Utf8\nResultVariable=big"));
                // The abort must appear as a plain "error: " line, not as the open-file error
                // code.
                Assert.DoesNotContain("error " + FileError.ErrorCouldNotOpenFile + ":", run.Output);
                Assert.Contains("error: ", run.Output);
            }
        }

        [Fact]
        public void ConcatenateFileJoinsAMaskOfFilesAndASecondFileAndKeepsAnExistingOutput()
        {
            using (var run = new TaskRun())
            {
                // b.txt is written first, yet the expected output is "ABZ". The mask's files are
                // joined in name order, and FileB comes last.
                run.Write("in/b.txt", "B");
                run.Write("in/a.txt", "A");
                run.Write("last.dat", "Z");
                Assert.True(run.Run("[ConcatenateFile]\nFileA={0}/in/*.txt\nFileB={0}/last.dat\nConcatenatedFile={0}/all.txt\nFileEncoding=ASCII"));
                Assert.Equal("ABZ", System.IO.File.ReadAllText(run.PathOf("all.txt")));

                // Without OverwriteFile, an existing output file makes the step fail. With it, the
                // file is rewritten and holds only "A".
                Assert.False(run.Run("[ConcatenateFile]\nFileA={0}/in/*.txt\nConcatenatedFile={0}/all.txt"));
                Assert.Contains("error " + FileError.FileAlreadyExist + ":", run.Output);
                Assert.True(run.Run("[ConcatenateFile]\nFileA={0}/in/a.txt\nConcatenatedFile={0}/all.txt\nOverwriteFile=true\nFileEncoding=ASCII"));
                Assert.Equal("A", System.IO.File.ReadAllText(run.PathOf("all.txt")));

                // name.txt holds the path of last.dat. ReadFromFile stores it in "second", and
                // FileB=%second% takes it as the second file.
                run.Write("name.txt", run.PathOf("last.dat"));
                Assert.True(run.Run("[ReadFromFile]\nFile={0}/name.txt\nResultVariable=second\n" +
                                    "[ConcatenateFile]\nFileA={0}/in/a.txt\nFileB=%second%\nConcatenatedFile={0}/var.txt\nFileEncoding=ASCII"));
                Assert.Equal("AZ", System.IO.File.ReadAllText(run.PathOf("var.txt")));
            }
        }

        [Fact]
        public void SplitFileCutsPiecesThatJoinFilePutsBackTogether()
        {
            using (var run = new TaskRun())
            {
                // 20000 bytes cut into 8 KB pieces give 8192, 8192 and 3616 bytes, named big.bin.1
                // to big.bin.3. Joining from piece 1 with recycling removes all three pieces.
                var bytes = Enumerable.Range(0, 20000).Select(i => (byte)(i * 7)).ToArray();
                System.IO.File.WriteAllBytes(run.PathOf("big.bin"), bytes);
                Assert.True(run.Run("[SplitFile]\nFile={0}/big.bin\nDestination={0}/pieces\nSize=8\nByteType=KB\n" +
                                    "[JoinFile]\nFile={0}/pieces/big.bin.1\nDestination={0}/joined.bin\nbRecycleFilePieces=true"));
                Assert.Equal(bytes, System.IO.File.ReadAllBytes(run.PathOf("joined.bin")));
                Assert.Empty(Directory.GetFiles(run.PathOf("pieces")));

                // A 1 MB piece is larger than the 20000-byte file, so the split is refused.
                Assert.False(run.Run("[SplitFile]\nFile={0}/big.bin\nDestination={0}/pieces\nSize=1\nByteType=MB"));
                Assert.Contains("error " + FileError.ErrorSplitFilePieceSizeIsOverFileSize + ":", run.Output);
            }
        }

        [Fact]
        public void CalculateFileChecksumGivesTheHashOfTheFile()
        {
            using (var run = new TaskRun())
            {
                // The cast wraps, so the bytes run 0 to 255 and repeat.
                var bytes = Enumerable.Range(0, 3000).Select(i => (byte)i).ToArray();
                System.IO.File.WriteAllBytes(run.PathOf("a.bin"), bytes);
                Assert.True(run.Run("[CalculateFileChecksum]\nFile={0}/a.bin\nChecksumAlgorithm=MD5\nResultVariable=a"));
                // The checksum must match MD5 as lower-case hex with no separators.
                using (var md5 = System.Security.Cryptography.MD5.Create())
                    Assert.Equal(string.Concat(md5.ComputeHash(bytes).Select(b => b.ToString("x2"))), run.Variable("a"));

                // A missing file gives FileNotFound for this step.
                Assert.False(run.Run("[CalculateFileChecksum]\nFile={0}/none.bin\nResultVariable=a"));
                Assert.Contains("error " + FileError.FileNotFound + ":", run.Output);
            }
        }

        [Fact]
        public void JoinFileNamesTheMissingPieceAndStopsWhenAllMustExist()
        {
            using (var run = new TaskRun())
            {
                // Piece 3 is missing. By default the step still succeeds: it reports the gap under
                // the destination's name and joins the pieces it has, giving "124".
                run.Write("p/data.1", "1");
                run.Write("p/data.2", "2");
                run.Write("p/data.4", "4");
                Assert.True(run.Run("[JoinFile]\nFile={0}/p/data.1\nDestination={0}/data"));
                Assert.Contains("File piece " + run.PathOf("data") + ".3 does not exist", run.Output);
                Assert.Equal("124", System.IO.File.ReadAllText(run.PathOf("data")));

                // bAllFilePiecesMustExit turns the same gap into an ErrorFileNotExist failure.
                Assert.False(run.Run("[JoinFile]\nFile={0}/p/data.1\nDestination={0}/data2\nbAllFilePiecesMustExit=true"));
                Assert.Contains("error " + FileError.ErrorFileNotExist + ":", run.Output);

                // Zero-padded numbering such as .001 and .002 is followed too.
                run.Write("z/e.001", "a");
                run.Write("z/e.002", "b");
                Assert.True(run.Run("[JoinFile]\nFile={0}/z/e.001\nDestination={0}/e\nbRecycleFilePieces=true"));
                Assert.Equal("ab", System.IO.File.ReadAllText(run.PathOf("e")));
                Assert.Empty(Directory.GetFiles(run.PathOf("z")));
            }
        }

        [Fact]
        public void CsvToDatasetKeepsQuotedFieldsAndRefusesANumericHeader()
        {
            using (var run = new TaskRun())
            {
                // The header row names the columns. The quoted "Smith, J" keeps its comma, and the
                // quotes around 4 are dropped. Every value stays a string.
                run.Write("in.csv", "name,qty\n\"Smith, J\",3\nDoe,\"4\"\n");
                Assert.True(run.Run("[CSVToDataset]\nSource={0}/in.csv\nDataset=rows\nIsRowHeader=true\nDelimiter=Comma"));
                Assert.Equal(new object[] { "Smith, J", "Doe" }, run.Column("rows", "name"));
                Assert.Equal(new object[] { "3", "4" }, run.Column("rows", "qty"));

                // A number in the header row, such as 2023, is refused as a column name.
                run.Write("num.csv", "2023,x\n1,2\n");
                Assert.False(run.Run("[CSVToDataset]\nSource={0}/num.csv\nDataset=rows\nIsRowHeader=true\nDelimiter=Comma"));
                Assert.Contains("error " + FileError.CSVToDataset_HeaderTypeError + ":", run.Output);
            }
        }

        [Fact]
        public void DatasetToCsvWritesTheRowsWithTheChosenDelimiterAndKeepsAnExistingFile()
        {
            using (var run = new TaskRun())
            {
                run.Write("in.csv", "name,qty\n\"Smith, J\",3\n");
                // With Delimiter=Custom, "|" separates the fields. "Smith, J" holds no "|", so it
                // is written without quotes.
                Assert.True(run.Run("[CSVToDataset]\nSource={0}/in.csv\nDataset=rows\nIsRowHeader=true\nDelimiter=Comma\n" +
                                    "[DatasetToCSV]\nSource={0}/out.csv\nDataset=rows\nIsRowHeader=true\nDelimiter=Custom\nCustomDelimiter=|"));
                Assert.Equal(new[] { "name|qty", "Smith, J|3" }, System.IO.File.ReadAllLines(run.PathOf("out.csv")));

                // An existing target file gives FileNameExist, another code from the ones the
                // other steps use.
                Assert.False(run.Run("[DatasetToCSV]\nSource={0}/out.csv\nDataset=rows"));
                Assert.Contains("error " + FileError.FileNameExist + ":", run.Output);
            }
        }

        [Fact]
        public void FileEncodingBase64EncodesAndDecodesFilesAndFolders()
        {
            using (var run = new TaskRun())
            {
                run.Write("in/a.txt", "hello");
                run.Write("tree/sub/b.txt", "world");
                // In Single mode, the destination mask keeps each source's base name and swaps in
                // the extension, so a.txt becomes enc/a.b64 and then dec/a.txt. In All mode a
                // folder is encoded.
                Assert.True(run.Run("[FileEncodingBase64]\nFileMode=Single\nSource={0}/in/*.txt\nDestination={0}/enc/*.b64\nAction=Encode\nBase64Encoding=UTF8\n" +
                                    "[FileEncodingBase64]\nFileMode=Single\nSource={0}/enc/a.b64\nDestination={0}/dec/*.txt\nAction=Decode\nBase64Encoding=UTF8\n" +
                                    "[FileEncodingBase64]\nFileMode=All\nSource={0}/tree/sub\nDestination={0}/encdir\nAction=Encode\nBase64Encoding=ASCII"));
                // "hello" in Base64 is "aGVsbG8=". TrimEnd lets a trailing line break pass.
                Assert.Equal("aGVsbG8=", System.IO.File.ReadAllText(run.PathOf("enc/a.b64")).TrimEnd());
                Assert.Equal("hello", System.IO.File.ReadAllText(run.PathOf("dec/a.txt")));
                // The one encoded file may be anywhere under encdir.
                Assert.Equal("d29ybGQ=", System.IO.File.ReadAllText(Directory.GetFiles(run.PathOf("encdir"), "*", SearchOption.AllDirectories).Single()).TrimEnd());

                // Without OverwriteIfExist, the first existing target fails the step, and the
                // message names that file.
                Assert.False(run.Run("[FileEncodingBase64]\nFileMode=Single\nSource={0}/in/*.txt\nDestination={0}/enc/*.b64\nAction=Encode"));
                Assert.Contains("error " + FileError.FileExist + ": File " + run.PathOf("enc/a.b64") + " already exists", run.Output);

                // A file that cannot be written is passed over and the rest are still encoded.
                run.Write("many/a.txt", "1");
                run.Write("many/b.txt", "2");
                run.Write("many/c.txt", "3");
                // The first file in Directory.GetFiles order is used, so its target is the first
                // one that cannot be written, whatever the listing order is.
                string first = "out/" + Path.GetFileNameWithoutExtension(Directory.GetFiles(run.PathOf("many"))[0]) + ".b64";
                run.Write(first, "old");
                run.Lock(first);
                // ContinueOnError lets the other two files be encoded. "out" then holds three
                // files: the locked old one and two new ones.
                Assert.True(run.Run("[FileEncodingBase64]\nFileMode=Single\nSource={0}/many/*.txt\nDestination={0}/out/*.b64\nAction=Encode\n" +
                                    "OverwriteIfExist=true\nContinueOnError=true"));
                Assert.Equal(3, Directory.GetFiles(run.PathOf("out")).Length);
            }
        }

        [Fact]
        public void LoopFileContentSplitsByTheChosenDelimiter()
        {
            using (var run = new TaskRun())
            {
                run.Write("parts.txt", "one;two#three");
                // SemiColon splits only at ";", so "#" stays in the second item. [End] closes the
                // loop body.
                Assert.True(run.Run("[LoopFileContent]\nFile={0}/parts.txt\nDelimiter=SemiColon\nEncoding=Utf8\nResultVariable=item\n[End]"));
                Assert.Equal(new[] { "one", "two#three" }, Items(run));
                Assert.True(run.Run("[LoopFileContent]\nFile={0}/parts.txt\nDelimiter=Custom\nCustomDelimiter=#\nEncoding=Utf8\nResultVariable=item\n[End]"));
                Assert.Equal(new[] { "one;two", "three" }, Items(run));

                // A missing file makes the loop step fail.
                Assert.False(run.Run("[LoopFileContent]\nFile={0}/none.txt\nResultVariable=item\n[End]"));
            }
        }

        private static string[] Items(TaskRun run)
        {
            // Each output line that holds "variable item =" yields the text between its first "="
            // and the next "=", trimmed.
            return run.Output.Split('\n').Where(l => l.Contains("variable item =")).Select(l => l.Split('=')[1].Trim()).ToArray();
        }
    }
}
