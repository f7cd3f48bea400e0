/*
 * Drives the PDF steps and reads the resulting files back with PdfPig, using iTextSharp where the
 * encryption mode is needed. PdfFiles.Make builds a document from one text per page and returns
 * its path, and PdfFiles.Text returns each page's text, with a password if one is given. A step
 * works either on ExistingPDF directly or on a named session. CreateSession opens the session,
 * later steps pass UseSession and SessionName, Save writes without ending it, and EndSession
 * writes it and removes it from run.Action.Sessions.
 */
using System.IO;
using System.Linq;
using BelveNex.Plugins.File.Actions;
using Xunit;

namespace BelveNex.Plugins.File.Tests
{
    public class PdfDocumentTests
    {
        [Fact]
        public void CreateWritesTextHtmlATextFileAndAnImageAndChecksTheExtension()
        {
            using (var run = new TaskRun())
            {
                run.Write("in.txt", "From the text file");
                PdfFiles.Png(run, "red.png");
                // Destination "text" has no extension, yet the file appears as text.pdf.
                // LeftMargin=100 puts the first letter's baseline at x 100, which is checked below
                // to whole points.
                Assert.True(run.Run("[Create]\nConvertFrom=Text\nPDFDestination={0}/text\nPDFText=Plain words\nIsSetFont=true\nFont=Courier\nSize=14\nColorForgroundFont=Blue\nLeftMargin=100\n" +
                                    "[Create]\nConvertFrom=HTML\nPDFDestination={0}/html.pdf\nPDFText=<p>Some <b>bold</b> words</p>\n" +
                                    "[Create]\nConvertFrom=TextFile\nPDFSource={0}/in.txt\nPDFDestination={0}/file.pdf\n" +
                                    "[Create]\nConvertFrom=File\nPDFSource={0}/red.png\nPDFDestination={0}/image.pdf"));
                Assert.Equal(new[] { "Plain words" }, PdfFiles.Text(run.PathOf("text.pdf")));
                // The HTML tags are not drawn, so the bold word shows up inline as plain text.
                Assert.Equal(new[] { "Some bold words" }, PdfFiles.Text(run.PathOf("html.pdf")));
                Assert.Equal(new[] { "From the text file" }, PdfFiles.Text(run.PathOf("file.pdf")));
                using (var pdf = UglyToad.PdfPig.PdfDocument.Open(run.PathOf("image.pdf")))
                    Assert.Single(pdf.GetPage(1).GetImages());
                using (var pdf = UglyToad.PdfPig.PdfDocument.Open(run.PathOf("text.pdf")))
                {
                    var letter = pdf.GetPage(1).Letters[0];
                    Assert.Equal(100, letter.StartBaseLine.X, 0);
                    Assert.Contains("Courier", letter.FontName);
                }

                // A destination with another extension is refused, unlike the one without an
                // extension above.
                Assert.False(run.Run("[Create]\nConvertFrom=Text\nPDFDestination={0}/text.txt\nPDFText=x"));
                Assert.Contains("error " + FileError.PdfDestionationNotExist + ":", run.Output);

                // An existing file is kept when overwriting is off, also when the task goes on.
                Assert.True(run.Run("[Create]\nConvertFrom=Text\nPDFDestination={0}/html.pdf\nPDFText=Other words\nContinueOnError=true"));
                Assert.Equal(new[] { "Some bold words" }, PdfFiles.Text(run.PathOf("html.pdf")));
            }
        }

        [Fact]
        public void CreateSessionOnAnEncryptedFileKeepsItsOpenPasswordAndLevel()
        {
            using (var run = new TaskRun())
            {
                PdfFiles.Make(run, "a.pdf", false, "A1", "A2");
                // The document gets an open password and an owner password at AES-256. The session
                // is then opened with the owner password, page 1 is deleted and EndSession saves
                // the result back.
                Assert.True(run.Run("[Encrypt]\nExistingPDF={0}/a.pdf\nOpenPassword=secret\nIsSetPermission=true\nPermissionPassword=owner\nEncryptionLevel=AES_256\n" +
                                    "[CreateSession]\nSessionName=c\nPDFSessionType=Existing\nExistingPDF={0}/a.pdf\nPassword=owner\n" +
                                    "[PDFAction.Delete]\nUseSession=true\nSessionName=c\nPageNo=1\n" +
                                    "[EndSession]\nSessionName=c\nPDFEndSessionSave=PDFSave"));
                Assert.Equal(new[] { "A2" }, PdfFiles.Text(run.PathOf("a.pdf"), "secret"));
                // Without a password the saved file cannot be read, which shows the open password
                // survived the session.
                Assert.ThrowsAny<System.Exception>(() => PdfFiles.Text(run.PathOf("a.pdf")));
                var reader = new iTextSharp.text.pdf.PdfReader(run.PathOf("a.pdf"), System.Text.Encoding.ASCII.GetBytes("owner"));
                // The low three bits of the crypto mode hold the encryption type, with the flag
                // bits masked off; AES-256 here shows the level was kept.
                Assert.Equal(iTextSharp.text.pdf.PdfWriter.ENCRYPTION_AES_256, reader.GetCryptoMode() & 7);
                reader.Close();
            }
        }

        [Fact]
        public void SaveWritesTheSessionsDocumentAndKeepsTheSession()
        {
            using (var run = new TaskRun())
            {
                PdfFiles.Make(run, "a.pdf", false, "A1", "A2");
                // The New session starts from new.pdf, takes the pages of a.pdf by Merge, and
                // SaveAs writes them to copy.pdf.
                Assert.True(run.Run("[CreateSession]\nSessionName=n\nPDFSessionType=New\nNewPDF={0}/new.pdf\n" +
                                    "[Merge]\nUseSession=true\nSessionName=n\nMergePDF={0}/a.pdf\n" +
                                    "[Save]\nSessionName=n\nPDFEndSessionSaveMini=SaveAs\nPDFDestination={0}/copy.pdf"));
                Assert.Equal(new[] { "A1", "A2" }, PdfFiles.Text(run.PathOf("copy.pdf")));
                // SaveAs leaves new.pdf unwritten, and the session stays open for later steps.
                Assert.False(System.IO.File.Exists(run.PathOf("new.pdf")));
                Assert.Single(run.Action.Sessions);
            }
        }

        [Fact]
        public void EndSessionSavesToItsFileOrACopyAndEndsTheSession()
        {
            using (var run = new TaskRun())
            {
                PdfFiles.Make(run, "a.pdf", false, "A1", "A2", "A3");
                // SaveCopy writes the edited document to copy.pdf, leaves a.pdf untouched, and
                // ends the session.
                Assert.True(run.Run("[CreateSession]\nSessionName=c\nPDFSessionType=Existing\nExistingPDF={0}/a.pdf\n" +
                                    "[PDFAction.Delete]\nUseSession=true\nSessionName=c\nPageNo=1\n" +
                                    "[EndSession]\nSessionName=c\nPDFEndSessionSave=SaveCopy\nPDFDestination={0}/copy.pdf"));
                Assert.Equal(new[] { "A2", "A3" }, PdfFiles.Text(run.PathOf("copy.pdf")));
                Assert.Equal(new[] { "A1", "A2", "A3" }, PdfFiles.Text(run.PathOf("a.pdf")));
                Assert.Empty(run.Action.Sessions);

                // With Save the same kind of delete goes back into a.pdf; the name c is free again
                // because the previous session ended.
                Assert.True(run.Run("[CreateSession]\nSessionName=c\nPDFSessionType=Existing\nExistingPDF={0}/a.pdf\n" +
                                    "[PDFAction.Delete]\nUseSession=true\nSessionName=c\nPageNo=3\n" +
                                    "[EndSession]\nSessionName=c\nPDFEndSessionSave=Save"));
                Assert.Equal(new[] { "A1", "A2" }, PdfFiles.Text(run.PathOf("a.pdf")));
            }
        }

        [Fact]
        public void MergeAppendsAnotherPdfAndReportsAMissingOne()
        {
            using (var run = new TaskRun())
            {
                PdfFiles.Make(run, "a.pdf", false, "A1");
                PdfFiles.Make(run, "b.pdf", false, "B1", "B2");
                // Merge appends the pages of b.pdf after those of a.pdf and writes the result into
                // a.pdf itself.
                Assert.True(run.Run("[Merge]\nExistingPDF={0}/a.pdf\nMergePDF={0}/b.pdf"));
                Assert.Equal(new[] { "A1", "B1", "B2" }, PdfFiles.Text(run.PathOf("a.pdf")));

                Assert.False(run.Run("[Merge]\nExistingPDF={0}/a.pdf\nMergePDF={0}/none.pdf"));
                Assert.Contains("error " + FileError.FileNotExist + ":", run.Output);
            }
        }

        [Fact]
        public void InsertPutsListedPagesAtThePosition()
        {
            using (var run = new TaskRun())
            {
                PdfFiles.Make(run, "a.pdf", false, "A1", "A2");
                PdfFiles.Make(run, "b.pdf", false, "B1", "B2", "B3");
                // StartPageNo=2 puts the listed pages of b.pdf, 1 and 3, before page 2 of a.pdf,
                // giving A1, B1, B3, A2. run.Output serves as the failure message.
                Assert.True(run.Run("[Insert]\nExistingPDF={0}/a.pdf\nPDFSourcePort={0}/b.pdf\nStartPageNo=2\nPageType=Page\nPageNo=1,3"), run.Output);
                Assert.Equal(new[] { "A1", "B1", "B3", "A2" }, PdfFiles.Text(run.PathOf("a.pdf")));
            }
        }

        [Fact]
        public void DeleteRemovesListedPagesAndRefusesABadPageList()
        {
            using (var run = new TaskRun())
            {
                PdfFiles.Make(run, "a.pdf", false, "P1", "P2", "P3", "P4");
                // "1,3-4" takes page 1 and the range 3 to 4, so of P1 to P4 only P2 remains.
                Assert.True(run.Run("[PDFAction.Delete]\nExistingPDF={0}/a.pdf\nPageNo=1,3-4"));
                Assert.Equal(new[] { "P2" }, PdfFiles.Text(run.PathOf("a.pdf")));

                Assert.False(run.Run("[PDFAction.Delete]\nExistingPDF={0}/a.pdf\nPageNo=2-x"));
                // PDFError is an enum, so it is cast to int to match the numeric code written in
                // Output.
                Assert.Contains("error " + (int)PDFError.ErrorPageNoNotValid + ":", run.Output);
            }
        }

        [Fact]
        public void SplitWritesEveryNPagesIntoAFolder()
        {
            using (var run = new TaskRun())
            {
                PdfFiles.Make(run, "a.pdf", false, "P1", "P2", "P3");
                // With Page=2, the three pages split into a_1.pdf (P1, P2) and a_2.pdf (P3), each
                // named after the source and numbered from 1.
                Assert.True(run.Run("[Split]\nExistingPDF={0}/a.pdf\nPDFDestinationSplitFolder={0}/parts\nSplitType=EveryXPage\nPage=2"));
                Assert.Equal(new[] { "P1", "P2" }, PdfFiles.Text(run.PathOf("parts/a_1.pdf")));
                Assert.Equal(new[] { "P3" }, PdfFiles.Text(run.PathOf("parts/a_2.pdf")));
            }
        }

        [Fact]
        public void ExtractTakesTextImagesAndPages()
        {
            using (var run = new TaskRun())
            {
                PdfFiles.Make(run, "a.pdf", false, "P1", "P2 top\nP2 end", "P3");
                PdfFiles.Png(run, "red.png");
                // Text extraction joins the lines of pages 2 and 3 with Environment.NewLine, and
                // Pages extraction keeps the listed order, 3 then 1. The two image runs write into
                // the same folder, each with its format's extension.
                Assert.True(run.Run("[Extract]\nExistingPDF={0}/a.pdf\nExtractPDF=Text\nPageType=Page\nPageNo=2-3\nResultVariable=text\n" +
                                    "[Extract]\nExistingPDF={0}/a.pdf\nExtractPDF=Pages\nPageType=Page\nPageNo=3,1\nPDFDestinationExtract={0}/some.pdf\n" +
                                    "[Create]\nConvertFrom=File\nPDFSource={0}/red.png\nPDFDestination={0}/image.pdf\n" +
                                    "[Extract]\nExistingPDF={0}/image.pdf\nExtractPDF=Image\nImageFormate=Png\nPageType=All\nPDFDestinationExtract={0}/images\n" +
                                    "[Extract]\nExistingPDF={0}/image.pdf\nExtractPDF=Image\nImageFormate=Jpeg\nPageType=All\nPDFDestinationExtract={0}/images"));
                Assert.Equal(string.Join(System.Environment.NewLine, "P2 top", "P2 end", "P3"), run.Variable("text"));
                Assert.Equal(new[] { "P3", "P1" }, PdfFiles.Text(run.PathOf("some.pdf")));
                // A PNG file starts with byte 0x89 and a JPEG file with 0xFF, so these check each
                // image's real format and not only its name.
                Assert.Equal(0x89, System.IO.File.ReadAllBytes(run.PathOf("images/page1_image1.png"))[0]);
                Assert.Equal(0xFF, System.IO.File.ReadAllBytes(run.PathOf("images/page1_image1.jpg"))[0]);
            }
        }

        [Fact]
        public void SearchTextFindsPlainAndRegularExpressionHitsOnTheChosenPages()
        {
            using (var run = new TaskRun())
            {
                PdfFiles.Make(run, "a.pdf", false, "Invoice 123", "Invoice 456\nover");
                // "456over" spans the line break on page 2 and finds nothing, and "Invoice" hits
                // once on each page. The regular expression searches only page 2, so it returns
                // 456 and not 123.
                Assert.True(run.Run("[SearchText]\nExistingPDF={0}/a.pdf\nSearchText=456over\nPageType=All\nDataset=across\n" +
                                    "[SearchText]\nExistingPDF={0}/a.pdf\nSearchText=Invoice\nPageType=All\nDataset=all\n" +
                                    "[SearchText]\nExistingPDF={0}/a.pdf\nSearchText=\\d+\nRegularExpression=true\nPageType=Page\nPageNo=2\nDataset=numbers"));
                Assert.Equal(new object[] { 1, 2 }, run.Column("all", "Page"));
                Assert.Equal(new object[] { "456" }, run.Column("numbers", "Text"));
                // Each hit row also carries the font name of the matched text.
                Assert.Equal(new object[] { "Helvetica" }, run.Column("numbers", "FontName"));
                Assert.Empty(run.Dataset("across").Rows);
            }
        }

        [Fact]
        public void ReplaceTextDrawsTheNewTextWhereTheOldWas()
        {
            using (var run = new TaskRun())
            {
                PdfFiles.Make(run, "a.pdf", false, "Dear Alice", "Alice again");
                // Occurance=First replaces a single match, so only page 1 gets Bob and the Alice
                // on page 2 is left.
                Assert.True(run.Run("[ReplaceText]\nExistingPDF={0}/a.pdf\nSearchText=Alice\nReplaceText=Bob\nOccurance=First\nPageType=All"));
                using (var pdf = UglyToad.PdfPig.PdfDocument.Open(run.PathOf("a.pdf")))
                {
                    var page = pdf.GetPage(1);
                    var old = page.Letters.First(l => l.Value == "A");
                    var bob = page.Letters.First(l => l.Value == "B");
                    // The B of Bob starts at the x of the A of Alice, to one decimal place.
                    Assert.Equal(old.StartBaseLine.X, bob.StartBaseLine.X, 1);
                    Assert.DoesNotContain("Bob", pdf.GetPage(2).Text);
                }
            }
        }

        [Fact]
        public void StampPutsTextAnImageOrAnotherPageOnTheChosenPages()
        {
            using (var run = new TaskRun())
            {
                PdfFiles.Make(run, "a.pdf", false, "P1", "P2");
                PdfFiles.Make(run, "other.pdf", false, "Other page");
                PdfFiles.Png(run, "red.png");
                // The text stamp goes on page 2 only, the image stamp on every page as background,
                // and page 1 of other.pdf onto page 1 at Top 400.
                Assert.True(run.Run("[Stamp]\nExistingPDF={0}/a.pdf\nStampType=Text\nStampText=COPY\nPageType=Page\nPageNo=2\nTop=100\nLeft=50\nRotation=45\n" +
                                    "[Stamp]\nExistingPDF={0}/a.pdf\nStampType=Image\nImageFile={0}/red.png\nWidth=20\nHeight=20\nPageType=All\nTop=10\nLeft=10\nIsBackground=true\n" +
                                    "[Stamp]\nExistingPDF={0}/a.pdf\nStampType=Page\nPDFFile={0}/other.pdf\nPageIndex=1\nPageType=Page\nPageNo=1\nTop=400\nLeft=0"));
                string[] text = PdfFiles.Text(run.PathOf("a.pdf"));
                Assert.Contains("Other page", text[0]);
                Assert.DoesNotContain("COPY", text[0]);
                Assert.Contains("COPY", text[1]);
                using (var pdf = UglyToad.PdfPig.PdfDocument.Open(run.PathOf("a.pdf")))
                    Assert.Single(pdf.GetPage(2).GetImages());
            }
        }

        [Fact]
        public void AddHeaderFooterWritesOnEveryPage()
        {
            using (var run = new TaskRun())
            {
                PdfFiles.Make(run, "a.pdf", false, "P1", "P2");
                // The footer is right-aligned with CenterMargin=30; the asserts read the last
                // letter on each page as footer text with its baseline at y 30.
                Assert.True(run.Run("[AddHeaderFooter]\nExistingPDF={0}/a.pdf\nHeaderFooter=Footer\nHeaderFooterType=Text\nHeaderText=Confidential\nHorizontalAlignment=Right\nCenterMargin=30"));
                using (var pdf = UglyToad.PdfPig.PdfDocument.Open(run.PathOf("a.pdf")))
                {
                    foreach (var page in pdf.GetPages())
                    {
                        var letters = page.Letters.Where(l => "Confidential".Contains(l.Value)).ToList();
                        Assert.Contains("Confidential", page.Text);
                        Assert.Equal(30, page.Letters.Last().StartBaseLine.Y, 0);
                    }
                }
            }
        }

        [Fact]
        public void EncryptMakesTheDocumentNeedItsOpenPassword()
        {
            using (var run = new TaskRun())
            {
                PdfFiles.Make(run, "a.pdf", false, "Secret");
                Assert.True(run.Run("[Encrypt]\nExistingPDF={0}/a.pdf\nOpenPassword=open\nIsSetPermission=true\nPermissionPassword=owner\nPrintAllow=true\nEncryptionLevel=AES_128"));
                Assert.Equal(new[] { "Secret" }, PdfFiles.Text(run.PathOf("a.pdf"), "open"));
                // The AES-128 file reads with the open password and throws without it.
                Assert.ThrowsAny<System.Exception>(() => PdfFiles.Text(run.PathOf("a.pdf")));
            }
        }

        [Fact]
        public void DecryptTakesTheOpenPasswordOfAFileThatAllowsEverything()
        {
            using (var run = new TaskRun())
            {
                PdfFiles.Make(run, "a.pdf", false, "Secret");
                // Encrypt sets only an open password here; Decrypt with that password leaves a
                // file that reads with no password.
                Assert.True(run.Run("[Encrypt]\nExistingPDF={0}/a.pdf\nOpenPassword=open\n[Decrypt]\nExistingPDF={0}/a.pdf\nPassword=open"));
                Assert.Equal(new[] { "Secret" }, PdfFiles.Text(run.PathOf("a.pdf")));
            }
        }

        [Fact]
        public void GetPdfInformationTellsAValidFileFromARepairedOne()
        {
            using (var run = new TaskRun())
            {
                byte[] bytes = System.IO.File.ReadAllBytes(PdfFiles.Make(run, "a.pdf", false, "P1", "P2"));
                // Code page 1252 maps each byte to one character and back, so the binary PDF
                // survives the string edit.
                string text = System.Text.Encoding.GetEncoding(1252).GetString(bytes);
                int at = text.LastIndexOf("startxref");
                // Everything from the last startxref onward is replaced by a pointer to offset 12,
                // so the file no longer ends with its real cross-reference offset.
                System.IO.File.WriteAllText(run.PathOf("broken.pdf"), text.Substring(0, at) + "startxref\n12\n%%EOF\n", System.Text.Encoding.GetEncoding(1252));
                Assert.True(run.Run("[GetPDFInformation]\nExistingPDF={0}/a.pdf\nDataset=good\n[GetPDFInformation]\nExistingPDF={0}/broken.pdf\nDataset=bad"));
                // The valid file reports 2 pages, valid and not encrypted. The broken one still
                // yields a row, with IsValidPDF false, and Run succeeds.
                Assert.Equal(new object[] { 2, true, false }, new[] { "NumberOfPages", "IsValidPDF", "IsEncrypted" }.Select(c => run.Column("good", c).Single()));
                Assert.Equal(new object[] { false }, run.Column("bad", "IsValidPDF"));
            }
        }
    }
}
