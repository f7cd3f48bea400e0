/*
 * Creates the input files the PDF step tests work on, each inside a TaskRun's folder through
 * PathOf, and reads the resulting PDFs back for assertions. Make writes an A4 PDF with iTextSharp
 * and can add one text field per page. Png writes a fixed base64 image constant to disk.
 * Certificate generates an RSA key and a self-signed certificate with BouncyCastle, and stores
 * both in a password-protected PKCS#12 file. Fields, Signatures and Annotations inspect a file
 * with iTextSharp's PdfReader, while Attachments and Text read it with PdfPig.
 */
using System;
using System.IO;
using System.Linq;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using UglyToad.PdfPig;

namespace BelveNex.Plugins.File.Tests
{
    /// <summary>Throw-away PDFs, images and certificates for the PDF step tests, and reading PDFs back.</summary>
    public static class PdfFiles
    {
        /// <summary>A 2x2 red PNG.</summary>
        public const string RedPng = "iVBORw0KGgoAAAANSUhEUgAAAAIAAAACCAIAAAD91JpzAAAAEElEQVR4nGP4z8AARAwQCgAf7gP9i18U1AAAAABJRU5ErkJggg==";

        /// <summary>A PDF with one page per text; with fields, page n also holds a text field "field{n}" holding "old{n}".</summary>
        public static string Make(TaskRun run, string name, bool fields, params string[] pages)
        {
            string path = run.PathOf(name);
            // FileMode.Create truncates an existing file, so calling Make again with the same name
            // replaces the PDF.
            using (var output = new FileStream(path, FileMode.Create))
                Write(output, fields, pages);
            return path;
        }

        private static void Write(Stream output, bool fields, string[] pages)
        {
            var document = new Document(PageSize.A4);
            PdfWriter writer = PdfWriter.GetInstance(document, output);
            // Open must come before any Add or NewPage call.
            document.Open();
            for (int i = 0; i < pages.Length; i++)
            {
                // The first page exists once the document is open, so a new page is started only
                // from the second text onward.
                if (i > 0)
                    document.NewPage();
                document.Add(new Paragraph(pages[i]));
                if (fields)
                {
                    // Every field sits in the same rectangle on its own page (x 100 to 300, y 700
                    // to 720 points from the bottom left). Names and values are 1-based, so i = 1
                    // yields field2 holding old2, which the Get and GetFieldValue tests look for.
                    var field = new TextField(writer, new Rectangle(100, 700, 300, 720), "field" + (i + 1)) { Text = "old" + (i + 1) };
                    // AddAnnotation attaches the widget to the page currently being written, which
                    // is why it runs after NewPage.
                    writer.AddAnnotation(field.GetTextField());
                }
            }
            document.Close();
        }

        public static string Png(TaskRun run, string name)
        {
            string path = run.PathOf(name);
            // The decoded RedPng bytes are written unchanged, as the image for the
            // visible-signature test.
            System.IO.File.WriteAllBytes(path, Convert.FromBase64String(RedPng));
            return path;
        }

        /// <summary>A self-signed certificate with its key in a .pfx file.</summary>
        public static string Certificate(TaskRun run, string name, string password)
        {
            var keys = new RsaKeyPairGenerator();
            // A 2048-bit RSA key drawn from a fresh SecureRandom, so each call yields a different
            // key and certificate.
            keys.Init(new Org.BouncyCastle.Crypto.KeyGenerationParameters(new SecureRandom(), 2048));
            var pair = keys.GenerateKeyPair();
            var generator = new X509V3CertificateGenerator();
            // Issuer and subject are the same name, which makes the certificate self-signed; the
            // GetSignature test expects this common name back.
            var subject = new X509Name("CN=Test Signer");
            generator.SetSerialNumber(BigInteger.One);
            generator.SetIssuerDN(subject);
            generator.SetSubjectDN(subject);
            // Validity runs from one day before now to thirty days after, so the certificate is
            // current when the tests sign and verify.
            generator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            generator.SetNotAfter(DateTime.UtcNow.AddDays(30));
            generator.SetPublicKey(pair.Public);
            X509Certificate certificate = generator.Generate(new Asn1SignatureFactory("SHA256WithRSA", pair.Private));
            var store = new Pkcs12StoreBuilder().Build();
            // The private key is stored under the alias signer, with the certificate as its
            // one-element chain.
            store.SetKeyEntry("signer", new AsymmetricKeyEntry(pair.Private), new[] { new X509CertificateEntry(certificate) });
            string path = run.PathOf(name);
            // The password protects the store; AddSignature gets the same text through
            // CertPassword, and a different one makes the step fail.
            using (var output = System.IO.File.Create(path))
                store.Save(output, password.ToCharArray(), new SecureRandom());
            return path;
        }

        /// <summary>Each form field as "name=value".</summary>
        public static string[] Fields(string path)
        {
            var reader = new PdfReader(path);
            // ToArray runs the lazy Select before Close, because the query reads from the reader.
            // GetField returns each field's value as text.
            string[] fields = reader.AcroFields.Fields.Keys.Select(name => name + "=" + reader.AcroFields.GetField(name)).ToArray();
            reader.Close();
            return fields;
        }

        /// <summary>Each signature as "name:verified".</summary>
        public static string[] Signatures(string path)
        {
            var reader = new PdfReader(path);
            AcroFields fields = reader.AcroFields;
            // VerifySignature checks the named signature and Verify tests its digest, giving
            // strings such as Signature1:True.
            string[] signatures = fields.GetSignatureNames().Select(name => name + ":" + fields.VerifySignature(name).Verify()).ToArray();
            reader.Close();
            return signatures;
        }

        /// <summary>The file names of the attachments, sorted.</summary>
        public static string[] Attachments(string path)
        {
            // TryGetEmbeddedFiles returns false when there are no embedded files, and that is
            // mapped to an empty array so Assert.Empty works after every attachment is deleted.
            using (var pdf = UglyToad.PdfPig.PdfDocument.Open(path))
                return pdf.Advanced.TryGetEmbeddedFiles(out var files) ? files.Select(f => f.FileSpecification).OrderBy(f => f).ToArray() : new string[0];
        }

        /// <summary>Each annotation of a page as "subtype title default-appearance".</summary>
        public static string[] Annotations(string path, int page)
        {
            var reader = new PdfReader(path);
            // A page without an /Annots entry yields an empty array instead of null; page is
            // 1-based.
            PdfArray annotations = reader.GetPageN(page).GetAsArray(PdfName.Annots) ?? new PdfArray();
            // Missing entries concatenate as empty strings and Trim drops the trailing spaces. A
            // text note titled Note with no /DA gives /Text Note, and a free-text one gives
            // /FreeText Free /TiRo 14 Tf.
            string[] result = Enumerable.Range(0, annotations.Size).Select(annotations.GetAsDict)
                .Select(a => (a.GetAsName(PdfName.Subtype) + " " + a.GetAsString(PdfName.T) + " " + a.GetAsString(PdfName.Da)).Trim()).ToArray();
            reader.Close();
            return result;
        }

        /// <summary>The text of each page.</summary>
        public static string[] Text(string path, string password = null)
        {
            // With no password given, PdfPig gets an empty one; the page texts come back in page
            // order.
            using (var pdf = UglyToad.PdfPig.PdfDocument.Open(path, new ParsingOptions { Password = password ?? string.Empty }))
                return pdf.GetPages().Select(p => p.Text).ToArray();
        }
    }
}
