using System.IO;
using System.Linq;
using BelveNex.Plugins.File.Actions;
using Xunit;

namespace BelveNex.Plugins.File.Tests
{
    public class PdfFormAndSignatureTests
    {
        [Fact]
        public void FormFieldsAreListedReadFilledAndFlattened()
        {
            using (var run = new TaskRun())
            {
                PdfFiles.Make(run, "form.pdf", true, "Page one", "Page two");
                Assert.True(run.Run("[PDFAction.Get]\nExistingPDF={0}/form.pdf\nAcroFormFileds=True\nPageType=SpecificPages\nPageNo=2\nDataset=fields\n" +
                                    "[Set]\nExistingPDF={0}/form.pdf\nListItems.0.FieldNames=field1\nListItems.0.FieldValues=new one\n" +
                                    "ListItems.1.FieldNames=field2\nListItems.1.FieldValues=new two\n" +
                                    "[GetFieldValue]\nExistingPDF={0}/form.pdf\nFieldName=field2\nResultVariable=value\n" +
                                    "[Flatten]\nExistingPDF={0}/form.pdf\nAcroFormFileds=False\nFieldName=field1\n" +
                                    "[PDFAction.Get]\nExistingPDF={0}/form.pdf\nAcroFormFileds=True\nPageType=All\nDataset=left"));
                Assert.Equal(new object[] { "field2" }, run.Column("fields", "FieldName"));
                Assert.Equal(new object[] { "old2" }, run.Column("fields", "FieldValue"));
                Assert.Equal("new two", run.Variable("value"));
                Assert.Equal(new object[] { "field2" }, run.Column("left", "FieldName"));
                Assert.Contains("new one", PdfFiles.Text(run.PathOf("form.pdf"))[0]);
            }
        }

        [Fact]
        public void SignaturesAreAddedReadVerifiedAndCleared()
        {
            using (var run = new TaskRun())
            {
                PdfFiles.Make(run, "a.pdf", false, "To sign", "Second");
                PdfFiles.Certificate(run, "me.pfx", "secret");
                PdfFiles.Png(run, "red.png");
                Assert.True(run.Run("[AddSignature]\nExistingPDF={0}/a.pdf\nSignFile={0}/me.pfx\nCertPassword=secret\nSignReason=Approved\n" +
                                    "SignLocation=Lab\nSignContact=me@example.com\nIsVisible=true\nIsSetImage=true\nSignImage={0}/red.png\n" +
                                    "LeftMargin=100\nCenterMargin=100\nWidth=150\nHeight=50\nPage=2\n" +
                                    "[GetSignature]\nExistingPDF={0}/a.pdf\nDataset=signatures\n" +
                                    "[VerifySignature]\nExistingPDF={0}/a.pdf\nSignName=Signature1\nDataset=verified\n" +
                                    "[ClearSignature]\nExistingPDF={0}/a.pdf\nRemoveSignature=SingleSignature\nSignName=Signature1\n" +
                                    "PDFEndSessionSaveMini=SaveCopy\nPDFDestination={0}/cleared.pdf\n" +
                                    "[GetSignature]\nExistingPDF={0}/cleared.pdf\nDataset=none"));
                object[] row = run.Dataset("signatures").Rows.Single();
                Assert.Equal(new object[] { "Signature1", true, "Approved", "Lab" }, row.Skip(1).Take(4));
                Assert.Equal(new object[] { "Test Signer", "me@example.com", true }, row.Skip(6).Take(3));
                Assert.Equal(new object[] { true }, run.Column("verified", "Verify"));
                Assert.Empty(run.Dataset("none").Rows);

                Assert.False(run.Run("[AddSignature]\nExistingPDF={0}/a.pdf\nSignFile={0}/me.pfx\nCertPassword=wrong"));
                Assert.Contains("error " + (int)PDFError.ErrorSignPDF + ":", run.Output);
            }
        }

        [Fact]
        public void AttachmentsAreAddedListedExtractedAndDeleted()
        {
            using (var run = new TaskRun())
            {
                PdfFiles.Make(run, "a.pdf", false, "Carrier");
                run.Write("in/one.txt", "first");
                run.Write("in/two.txt", "second");
                Assert.True(run.Run("[AddPDFAttachments]\nExistingPDF={0}/a.pdf\nFileName={0}/in/*.txt\nDescription=Notes\n" +
                                    "[GetAttachmentInformation]\nExistingPDF={0}/a.pdf\nDataset=files\n" +
                                    "[ExtractPDFAttachments]\nExistingPDF={0}/a.pdf\nAttachmentType=FileName\nFileName=two.txt\nDestination={0}/out\n" +
                                    "[DeletePDFAttachments]\nExistingPDF={0}/a.pdf\nAttachmentType=FileName\nFileName=one.txt\n" +
                                    "[GetAttachmentInformation]\nExistingPDF={0}/a.pdf\nDataset=left"));
                Assert.Equal(new object[] { "one.txt", "two.txt" }, run.Column("files", "File").OrderBy(f => f));
                Assert.Equal(new object[] { "Notes", "Notes" }, run.Column("files", "Description"));
                Assert.Equal(new[] { "two.txt" }, Directory.GetFiles(run.PathOf("out")).Select(Path.GetFileName));
                Assert.Equal("second", System.IO.File.ReadAllText(run.PathOf("out/two.txt")));
                Assert.Equal(new object[] { "two.txt" }, run.Column("left", "File"));
            }
        }

        [Fact]
        public void AnnotationsAreAddedListedAndDeletedByTitle()
        {
            using (var run = new TaskRun())
            {
                PdfFiles.Make(run, "a.pdf", false, "P1", "P2");
                Assert.True(run.Run("[AddAnnotation]\nExistingPDF={0}/a.pdf\nAnnotationType=Text\nTitle=Note A\nContent=Hello\nPageNo=1\nLeft=100\nBottom=500\n" +
                                    "[AddAnnotation]\nExistingPDF={0}/a.pdf\nAnnotationType=Linear_Line\nTitle=Line B\nContent=A line\nPageNo=2\nLeft=100\nBottom=400\n" +
                                    "[AddAnnotation]\nExistingPDF={0}/a.pdf\nAnnotationType=Square\nTitle=Box C\nContent=A box\nPageNo=2\nWidth=50\nHeight=50\nOpacity=0.5\n" +
                                    "[ListAnnotations]\nExistingPDF={0}/a.pdf\nPageType=All\nDataset=all\n" +
                                    "[DeletePDFAnnotations]\nExistingPDF={0}/a.pdf\nAnnotationType=Text\nRemoveAnnotationType=ByTitle\nAnnotationTitle=Note A\nPageType=All\n" +
                                    "[ListAnnotations]\nExistingPDF={0}/a.pdf\nPageType=PageNumber\nPageNo=2\nDataset=page2\n" +
                                    "[ListAnnotations]\nExistingPDF={0}/a.pdf\nPageType=PageNumber\nPageNo=1\nDataset=page1"));
                Assert.Equal(new object[] { "Note A", "Line B", "Box C" }, run.Column("all", "Title"));
                Assert.Equal(new object[] { "Line B", "Box C" }, run.Column("page2", "Title"));
                Assert.Empty(run.Dataset("page1").Rows);

                Assert.False(run.Run("[ListAnnotations]\nExistingPDF={0}/a.pdf\nPageType=PageNumber\nPageNo=one\nDataset=x"));
                Assert.Contains("error " + FileError.ErrorPageNoNotValid + ":", run.Output);
            }
        }
    }
}
