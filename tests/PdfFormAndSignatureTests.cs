/*
 * Runs the PDF form, signature, attachment and annotation steps end to end. Each test builds its
 * input files with PdfFiles in a TaskRun folder and runs task text through TaskRun.Run. It then
 * checks the step's datasets and variables, or the resulting files as read back by PdfFiles. A
 * failing step is expected to make Run return false and print "error <code>:" to the output, so
 * the error tests match that prefix against PDFError or FileError. Signed and Attached are setup
 * helpers that return a TaskRun, which the test's using block disposes.
 */
using System.IO;
using System.Linq;
using BelveNex.Plugins.File.Actions;
using Xunit;

namespace BelveNex.Plugins.File.Tests
{
    public class PdfFormAndSignatureTests
    {
        /// <summary>
        /// Task text is a sequence of [Step] headers, each followed by key=value lines, with {0}
        /// replaced by the run's root folder. The constant ends in a newline so further keys, or a
        /// second copy of itself, can be appended.
        /// </summary>
        private const string Sign = "[AddSignature]\nExistingPDF={0}/a.pdf\nSignFile={0}/me.pfx\nCertPassword=secret\n";

        /// <summary>
        /// Signs a one-page a.pdf with a fresh certificate. With twice, the same signing section
        /// runs a second time, giving Signature1 and Signature2; the reason, location and contact
        /// keys belong to the first section only.
        /// </summary>
        private static TaskRun Signed(bool twice)
        {
            var run = new TaskRun();
            PdfFiles.Make(run, "a.pdf", false, "To sign");
            PdfFiles.Certificate(run, "me.pfx", "secret");
            Assert.True(run.Run(Sign + "SignReason=Approved\nSignLocation=Lab\nSignContact=me@example.com\n" + (twice ? Sign : "")));
            return run;
        }

        [Fact]
        public void GetListsTheFieldsOfTheChosenPages()
        {
            using (var run = new TaskRun())
            {
                PdfFiles.Make(run, "form.pdf", true, "Page one", "Page two");
                // PageType=SpecificPages with PageNo=2 limits the listing to the second page, so
                // only field2 with old2 is expected.
                Assert.True(run.Run("[PDFAction.Get]\nExistingPDF={0}/form.pdf\nAcroFormFileds=True\nPageType=SpecificPages\nPageNo=2\nDataset=fields"));
                Assert.Equal(new object[] { "field2" }, run.Column("fields", "FieldName"));
                Assert.Equal(new object[] { "old2" }, run.Column("fields", "FieldValue"));
            }
        }

        [Fact]
        public void GetFieldValueReadsOneFieldAndReportsAMissingOne()
        {
            using (var run = new TaskRun())
            {
                PdfFiles.Make(run, "form.pdf", true, "Page one", "Page two");
                Assert.True(run.Run("[GetFieldValue]\nExistingPDF={0}/form.pdf\nFieldName=field2\nResultVariable=value"));
                Assert.Equal("old2", run.Variable("value"));

                // A field name that is not in the form makes the step fail. Output is replaced on
                // each Run, so this check sees only this run's text.
                Assert.False(run.Run("[GetFieldValue]\nExistingPDF={0}/form.pdf\nFieldName=none\nResultVariable=value"));
                Assert.Contains("error " + (int)PDFError.GetFieldValueException + ":", run.Output);
            }
        }

        [Fact]
        public void SetFillsTheListedFields()
        {
            using (var run = new TaskRun())
            {
                PdfFiles.Make(run, "form.pdf", true, "Page one", "Page two");
                // ListItems.N pairs each name with the value at the same index. The read-back list
                // is sorted so the check does not depend on the order Fields returns.
                Assert.True(run.Run("[Set]\nExistingPDF={0}/form.pdf\nListItems.0.FieldNames=field1\nListItems.0.FieldValues=new one\n" +
                                    "ListItems.1.FieldNames=field2\nListItems.1.FieldValues=new two"));
                Assert.Equal(new[] { "field1=new one", "field2=new two" }, PdfFiles.Fields(run.PathOf("form.pdf")).OrderBy(f => f));
            }
        }

        [Fact]
        public void FlattenTurnsOneFieldIntoPageContent()
        {
            using (var run = new TaskRun())
            {
                PdfFiles.Make(run, "form.pdf", true, "Page one", "Page two");
                // With AcroFormFileds=False only the named field is flattened: field1 leaves the
                // form and its value old1 becomes text on page one, while field2 stays a live
                // field.
                Assert.True(run.Run("[Flatten]\nExistingPDF={0}/form.pdf\nAcroFormFileds=False\nFieldName=field1"));
                Assert.Equal(new[] { "field2=old2" }, PdfFiles.Fields(run.PathOf("form.pdf")));
                Assert.Contains("old1", PdfFiles.Text(run.PathOf("form.pdf"))[0]);
            }
        }

        [Fact]
        public void AddSignatureSignsVisiblyWithAnImageAndRefusesAWrongCertificatePassword()
        {
            using (var run = new TaskRun())
            {
                PdfFiles.Make(run, "a.pdf", false, "To sign", "Second");
                PdfFiles.Certificate(run, "me.pfx", "secret");
                PdfFiles.Png(run, "red.png");
                // The visible signature goes on page 2 with the given placement and size, and the
                // PNG becomes its image.
                Assert.True(run.Run(Sign + "IsVisible=true\nIsSetImage=true\nSignImage={0}/red.png\nLeftMargin=100\nCenterMargin=100\nWidth=150\nHeight=50\nPage=2"));
                Assert.Equal(new[] { "Signature1:True" }, PdfFiles.Signatures(run.PathOf("a.pdf")));
                // The signature's widget is the only annotation on page 2, which shows the
                // signature is drawn on that page.
                Assert.Equal("/Widget", PdfFiles.Annotations(run.PathOf("a.pdf"), 2).Single().Split(' ')[0]);

                // Same file and store but a wrong password, so opening the certificate fails and
                // the step reports ErrorSignPDF.
                Assert.False(run.Run("[AddSignature]\nExistingPDF={0}/a.pdf\nSignFile={0}/me.pfx\nCertPassword=wrong"));
                Assert.Contains("error " + (int)PDFError.ErrorSignPDF + ":", run.Output);
            }
        }

        [Fact]
        public void GetSignatureDescribesEachSignature()
        {
            using (var run = Signed(false))
            {
                Assert.True(run.Run("[GetSignature]\nExistingPDF={0}/a.pdf\nDataset=signatures"));
                // Single requires exactly one signature. Columns 1 to 4 hold the name, a true
                // flag, the reason and the location; columns 6 to 8 hold the signer's common name,
                // the contact and another true flag. Columns 0 and 5 are not checked.
                object[] row = run.Dataset("signatures").Rows.Single();
                Assert.Equal(new object[] { "Signature1", true, "Approved", "Lab" }, row.Skip(1).Take(4));
                Assert.Equal(new object[] { "Test Signer", "me@example.com", true }, row.Skip(6).Take(3));
            }
        }

        [Fact]
        public void VerifySignatureChecksTheNamedSignature()
        {
            using (var run = Signed(false))
            {
                // The Verify column holds a single true for the named signature.
                Assert.True(run.Run("[VerifySignature]\nExistingPDF={0}/a.pdf\nSignName=Signature1\nDataset=verified"));
                Assert.Equal(new object[] { true }, run.Column("verified", "Verify"));

                // A name with no matching signature, such as Signature9, fails with
                // VerifySignatureException.
                Assert.False(run.Run("[VerifySignature]\nExistingPDF={0}/a.pdf\nSignName=Signature9\nDataset=verified"));
                Assert.Contains("error " + (int)PDFError.VerifySignatureException + ":", run.Output);
            }
        }

        [Fact]
        public void ClearSignatureRemovesTheNamedSignatureAndKeepsTheOthersValid()
        {
            using (var run = Signed(true))
            {
                // The first step removes Signature2 and writes back to a.pdf. The second removes
                // every signature but, with SaveCopy, writes the result to none.pdf. Signature1
                // still verifying in a.pdf shows that removing the later signature left the
                // earlier one intact.
                Assert.True(run.Run("[ClearSignature]\nExistingPDF={0}/a.pdf\nRemoveSignature=SingleSignature\nSignName=Signature2\n" +
                                    "[ClearSignature]\nExistingPDF={0}/a.pdf\nRemoveSignature=AllSignatures\n" +
                                    "PDFEndSessionSaveMini=SaveCopy\nPDFDestination={0}/none.pdf"));
                Assert.Equal(new[] { "Signature1:True" }, PdfFiles.Signatures(run.PathOf("a.pdf")));
                Assert.Empty(PdfFiles.Signatures(run.PathOf("none.pdf")));
            }
        }

        /// <summary>
        /// Attaches in/one.txt and in/two.txt to a one-page a.pdf through a wildcard, both with the
        /// description Notes; the caller disposes the returned run.
        /// </summary>
        private static TaskRun Attached()
        {
            var run = new TaskRun();
            PdfFiles.Make(run, "a.pdf", false, "Carrier");
            run.Write("in/one.txt", "first");
            run.Write("in/two.txt", "second");
            Assert.True(run.Run("[AddPDFAttachments]\nExistingPDF={0}/a.pdf\nFileName={0}/in/*.txt\nDescription=Notes"));
            return run;
        }

        [Fact]
        public void AddPdfAttachmentsEmbedsEachMatchingFile()
        {
            using (var run = Attached())
            {
                // Attachments come back sorted, so the order of embedding does not matter.
                Assert.Equal(new[] { "one.txt", "two.txt" }, PdfFiles.Attachments(run.PathOf("a.pdf")));
                // An empty FileName makes the step fail with ErrorFileSystemFailed.
                Assert.False(run.Run("[AddPDFAttachments]\nExistingPDF={0}/a.pdf\nFileName="));
                Assert.Contains("error " + FileError.ErrorFileSystemFailed + ":", run.Output);
            }
        }

        [Fact]
        public void GetAttachmentInformationListsNamesAndDescriptions()
        {
            using (var run = Attached())
            {
                Assert.True(run.Run("[GetAttachmentInformation]\nExistingPDF={0}/a.pdf\nDataset=files"));
                // The file names are sorted before comparing; the descriptions need no sort
                // because both are Notes.
                Assert.Equal(new object[] { "one.txt", "two.txt" }, run.Column("files", "File").OrderBy(f => f));
                Assert.Equal(new object[] { "Notes", "Notes" }, run.Column("files", "Description"));
            }
        }

        [Fact]
        public void ExtractPdfAttachmentsWritesTheNamedAttachment()
        {
            using (var run = Attached())
            {
                // AttachmentType=FileName extracts only the attachment with that name, so out
                // holds just two.txt with its original content.
                Assert.True(run.Run("[ExtractPDFAttachments]\nExistingPDF={0}/a.pdf\nAttachmentType=FileName\nFileName=two.txt\nDestination={0}/out"));
                Assert.Equal(new[] { "two.txt" }, Directory.GetFiles(run.PathOf("out")).Select(Path.GetFileName));
                Assert.Equal("second", System.IO.File.ReadAllText(run.PathOf("out/two.txt")));

                run.Write("name.txt", "one.txt");
                // The name is read from a file into the variable name and passed as %name%, which
                // checks that the step expands variables in FileName.
                Assert.True(run.Run("[ReadFromFile]\nFile={0}/name.txt\nResultVariable=name\n" +
                                    "[ExtractPDFAttachments]\nExistingPDF={0}/a.pdf\nAttachmentType=FileName\nFileName=%name%\nDestination={0}/byname"));
                Assert.Equal("first", System.IO.File.ReadAllText(run.PathOf("byname/one.txt")));
            }
        }

        [Fact]
        public void DeletePdfAttachmentsRemovesTheNamedOneOrAll()
        {
            using (var run = Attached())
            {
                // Deleting by name leaves the other attachment; AttachmentType=All then removes
                // the rest, after which PdfPig reports no embedded files.
                Assert.True(run.Run("[DeletePDFAttachments]\nExistingPDF={0}/a.pdf\nAttachmentType=FileName\nFileName=one.txt"));
                Assert.Equal(new[] { "two.txt" }, PdfFiles.Attachments(run.PathOf("a.pdf")));
                Assert.True(run.Run("[DeletePDFAttachments]\nExistingPDF={0}/a.pdf\nAttachmentType=All"));
                Assert.Empty(PdfFiles.Attachments(run.PathOf("a.pdf")));
            }
        }

        [Fact]
        public void AddAnnotationAddsFreeTextInTheChosenFontAndSize()
        {
            using (var run = new TaskRun())
            {
                PdfFiles.Make(run, "a.pdf", false, "P1");
                // The free-text annotation takes a font and size; the text note is placed with
                // Left and Bottom instead.
                Assert.True(run.Run("[AddAnnotation]\nExistingPDF={0}/a.pdf\nAnnotationType=FreeText\nTitle=Free\nContent=Words\nPageNo=1\nFont=Times-Roman\nSize=14\n" +
                                    "[AddAnnotation]\nExistingPDF={0}/a.pdf\nAnnotationType=Text\nTitle=Note\nContent=Hello\nPageNo=1\nLeft=100\nBottom=500"));
                // /TiRo 14 Tf in the free-text default appearance names the Times-Roman resource
                // at size 14. The text note has no /DA entry, so only its subtype and title show,
                // in the order the annotations were added.
                Assert.Equal(new[] { "/FreeText Free /TiRo 14 Tf", "/Text Note" }, PdfFiles.Annotations(run.PathOf("a.pdf"), 1));
            }
        }

        [Fact]
        public void ListAnnotationsListsAllOrTheChosenPagesAndRefusesABadPageList()
        {
            using (var run = new TaskRun())
            {
                PdfFiles.Make(run, "a.pdf", false, "P1", "P2");
                // Adds a note on page 1 and a line and a square on page 2, then lists all pages
                // and page 2 alone. Titles are expected in the order the annotations were added.
                Assert.True(run.Run("[AddAnnotation]\nExistingPDF={0}/a.pdf\nAnnotationType=Text\nTitle=Note A\nContent=Hello\nPageNo=1\n" +
                                    "[AddAnnotation]\nExistingPDF={0}/a.pdf\nAnnotationType=Linear_Line\nTitle=Line B\nContent=A line\nPageNo=2\nLeft=100\nBottom=400\n" +
                                    "[AddAnnotation]\nExistingPDF={0}/a.pdf\nAnnotationType=Square\nTitle=Box C\nContent=A box\nPageNo=2\nWidth=50\nHeight=50\nOpacity=0.5\n" +
                                    "[ListAnnotations]\nExistingPDF={0}/a.pdf\nPageType=All\nDataset=all\n" +
                                    "[ListAnnotations]\nExistingPDF={0}/a.pdf\nPageType=PageNumber\nPageNo=2\nDataset=page2"));
                Assert.Equal(new object[] { "Note A", "Line B", "Box C" }, run.Column("all", "Title"));
                Assert.Equal(new object[] { "Line B", "Box C" }, run.Column("page2", "Title"));

                // A page number that is not numeric fails with ErrorPageNoNotValid.
                Assert.False(run.Run("[ListAnnotations]\nExistingPDF={0}/a.pdf\nPageType=PageNumber\nPageNo=one\nDataset=x"));
                Assert.Contains("error " + FileError.ErrorPageNoNotValid + ":", run.Output);
            }
        }

        [Fact]
        public void DeletePdfAnnotationsRemovesTheTitledOnes()
        {
            using (var run = new TaskRun())
            {
                PdfFiles.Make(run, "a.pdf", false, "P1");
                // Two notes titled A and B; deleting by title across all pages removes only A.
                Assert.True(run.Run("[AddAnnotation]\nExistingPDF={0}/a.pdf\nAnnotationType=Text\nTitle=A\nContent=x\nPageNo=1\n" +
                                    "[AddAnnotation]\nExistingPDF={0}/a.pdf\nAnnotationType=Text\nTitle=B\nContent=y\nPageNo=1\n" +
                                    "[DeletePDFAnnotations]\nExistingPDF={0}/a.pdf\nAnnotationType=Text\nRemoveAnnotationType=ByTitle\nAnnotationTitle=A\nPageType=All"));
                Assert.Equal(new[] { "/Text B" }, PdfFiles.Annotations(run.PathOf("a.pdf"), 1));
            }
        }
    }
}
