/*
 * Holds one PDF as a byte array and carries out each step on it, with iTextSharp for structure,
 * forms, signatures and encryption and PdfPig for text and images. Page-order changes go through
 * Copy and CopyPages; content, form and attachment changes go through Rewrite. Each of these
 * replaces the bytes and sets modified. Reading methods open a new reader on the current bytes and
 * close it again. For an existing file, CreateSession must run first to load the bytes and
 * password; a new document stays null until pages are copied in. Encryption is applied only in
 * Output: a pending Encrypt, else the file's kept encryption, else none. Save decides where the
 * result goes and whether anything is written.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using BelveNex.Plugins.Common;
using BelveNex.Plugins.File.Actions;
using BelveNex.Plugins.File.Constructs;
using BelveNex.Plugins.File.PDFUtility;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.X509;
using Annotation = BelveNex.Plugins.Common.Annotation;
using HeaderFooter = BelveNex.Plugins.File.Actions.HeaderFooter;
using PigDocument = UglyToad.PdfPig.PdfDocument;
using PigOptions = UglyToad.PdfPig.ParsingOptions;
using PigPage = UglyToad.PdfPig.Content.Page;
using PigLetter = UglyToad.PdfPig.Content.Letter;

namespace BelveNex.Plugins.File.Core
{
    /// <summary>
    /// One PDF document that steps work on, directly or through a session. The document is kept in
    /// memory; every change rewrites it there, and EndSession or Save writes it out.
    /// </summary>
    public class PDFClient
    {
        /// <summary>
        /// Flags for reaching iTextSharp's non-public members by reflection, used to capture and
        /// reapply the file's own encryption.
        /// </summary>
        private const BindingFlags Hidden = BindingFlags.Instance | BindingFlags.NonPublic;

        /// <summary>
        /// The standard Type 1 font names. SearchText reports text in these fonts as accessible
        /// even when the font is not embedded.
        /// </summary>
        private static readonly string[] StandardFonts =
        {
            "Courier", "Courier-Bold", "Courier-Oblique", "Courier-BoldOblique", "Helvetica", "Helvetica-Bold",
            "Helvetica-Oblique", "Helvetica-BoldOblique", "Times-Roman", "Times-Bold", "Times-Italic",
            "Times-BoldItalic", "Symbol", "ZapfDingbats"
        };

        /// <summary>The document's bytes; null for a new document that has no pages yet.</summary>
        private byte[] document;
        /// <summary>
        /// The password the session opened the file with. Every reader and PdfPig document of this
        /// class uses it.
        /// </summary>
        private string password;
        /// <summary>The encryption the document gets when it is written; null writes it unencrypted.</summary>
        private EncryptionConstruct encryption;
        /// <summary>
        /// The encryption of the file the session opened, kept as it is (open password, level,
        /// permissions) while no Encrypt or Decrypt changes it.
        /// </summary>
        private PdfEncryption kept;
        /// <summary>
        /// Set by every change and reset by a default save, so PDFSave, AutoSave and Save write
        /// only changed documents.
        /// </summary>
        private bool modified;

        public PDFClient(PDFConfigContruct construct)
        {
            Construct = construct;
        }

        public PDFConfigContruct Construct { get; }

        /// <summary>
        /// A new session reads nothing and marks the document modified, so its first default save
        /// writes a file even with no change.
        /// </summary>
        public void CreateSession()
        {
            if (Construct.PDFSessionType == PDFSessionType.New)
            {
                modified = true;
                return;
            }
            document = System.IO.File.ReadAllBytes(Construct.PDF);
            password = Construct.Password;
            // The open password of an AES-256 file cannot be worked out from the owner password, so
            // the file's own encryption is kept. The library holds it out of public reach, and its
            // reading leaves out the AES-256 entries that writing needs: they come from the file's
            // encryption dictionary, which only a partial reader keeps.
            var reader = new PdfReader(new RandomAccessFileOrArray(document), Bytes(password));
            // Only encrypted files keep their encryption; for a plain file kept stays null and
            // Output writes it plain unless Encrypt was called.
            if (reader.IsEncrypted())
            {
                // The reader's non-public Decrypt property holds the encryption it opened the file
                // with.
                kept = (PdfEncryption)typeof(PdfReader).GetProperty("Decrypt", Hidden).GetValue(reader);
                var dictionary = (PdfDictionary)PdfReader.GetPdfObject(reader.Trailer.Get(PdfName.Encrypt));
                // Copies the OE, UE and Perms strings from the file's encryption dictionary into
                // the fields of that name, when the dictionary has them.
                foreach (var entry in new Dictionary<string, PdfName> { { "_oeKey", PdfName.OE }, { "_ueKey", PdfName.UE }, { "_perms", PdfName.Perms } })
                {
                    if (dictionary.Contains(entry.Value))
                        typeof(PdfEncryption).GetField(entry.Key, Hidden).SetValue(kept, dictionary.GetAsString(entry.Value).GetOriginalBytes());
                }
            }
            // The reader was needed only to capture the encryption; the bytes stay in document.
            reader.Close();
        }

        /// <summary>Writes the document as the mode says and lets it go.</summary>
        public void EndSession(PDFClosingContruct closing)
        {
            // Saves first. Once document is null, Reader and Pig throw and Output would produce a
            // blank page.
            Save(closing);
            document = null;
        }

        /// <summary>
        /// PDFSave, AutoSave and Save write a changed document to its own file; SaveCopy and SaveAs
        /// write it to closing.PDF; Cancel writes nothing, and the changes stay in the session.
        /// </summary>
        public void Save(PDFClosingContruct closing)
        {
            // Cancel also leaves modified as it is, so a later default save still writes the
            // changes.
            switch (closing.PDFEndSessionSave)
            {
                case PDFEndSessionSave.Cancel:
                    return;
                case PDFEndSessionSave.SaveCopy:
                case PDFEndSessionSave.SaveAs:
                    // Written whether or not anything changed; modified and Construct.PDF stay as
                    // they are, so a later default save still writes the original file.
                    System.IO.File.WriteAllBytes(closing.PDF, Output());
                    return;
                default:
                    if (modified)
                        System.IO.File.WriteAllBytes(Construct.PDF, Output());
                    modified = false;
                    return;
            }
        }

        public void Merge(string file, string mergePassword)
        {
            var other = new PdfReader(file, Bytes(mergePassword));
            // Result: all of this document's pages, then every page of the other file, opened with
            // its own password.
            Copy(Pages().Select(p => Tuple.Create((PdfReader)null, p))
                .Concat(Enumerable.Range(1, other.NumberOfPages).Select(p => Tuple.Create(other, p))));
            other.Close();
        }

        /// <summary>Puts pages of Source (all, or PageNo with PageType.Page) in front of page number Page.</summary>
        public void Insert(SplitContruct construct)
        {
            var other = new PdfReader(construct.Source, Bytes(construct.Password));
            IEnumerable<int> inserted = construct.PageType == PageType.Page ? construct.PageNo : Enumerable.Range(1, other.NumberOfPages);
            List<int> own = Pages();
            // Clamped to 1 through count + 1, with 1 as the fallback given to PDFStyle.Number.
            // With 10 pages, Page "20" gives 11 (append at the end) and "0" gives 1 (insert in
            // front).
            int before = Math.Max(1, Math.Min((int)PDFStyle.Number(construct.Page, 1), own.Count + 1));
            Copy(own.Take(before - 1).Select(p => Tuple.Create((PdfReader)null, p))
                .Concat(inserted.Select(p => Tuple.Create(other, p)))
                .Concat(own.Skip(before - 1).Select(p => Tuple.Create((PdfReader)null, p))));
            other.Close();
        }

        public void DeltePages(List<int> pages)
        {
            // Keeps every page not listed; listed numbers the document lacks change nothing.
            Copy(Pages().Where(p => !pages.Contains(p)).Select(p => Tuple.Create((PdfReader)null, p)));
        }

        /// <summary>Writes every Page pages as &lt;name&gt;_1.pdf, &lt;name&gt;_2.pdf, ... into Destination.</summary>
        public void Split(SplitContruct construct)
        {
            // Example: 7 pages with Page "3" give parts _1 (pages 1-3), _2 (4-6) and _3 (7). At
            // least one page goes into each part.
            int size = Math.Max(1, (int)PDFStyle.Number(construct.Page, 1));
            List<int> pages = Pages();
            Directory.CreateDirectory(construct.Destination);
            for (int part = 0; part * size < pages.Count; part++)
            {
                string target = Path.Combine(construct.Destination,
                    Path.GetFileNameWithoutExtension(Construct.PDF) + "_" + (part + 1) + ".pdf");
                // CopyPages returns new bytes and leaves this document as it is.
                System.IO.File.WriteAllBytes(target, CopyPages(pages.Skip(part * size).Take(size).Select(p => Tuple.Create((PdfReader)null, p))));
            }
        }

        public string ExtractString(ExtractConstruct construct)
        {
            using (PigDocument pdf = Pig())
                return string.Join(Environment.NewLine, PigPages(pdf, construct.PageType == PageType.Page ? construct.pageInt : null)
                    .Select(p => Lines(p).Item1.Replace("\n", Environment.NewLine)));
        }

        /// <summary>Images of the chosen pages into the PDFDestinationExtract folder, or the chosen pages into that PDF file.</summary>
        public void Extract(ExtractConstruct construct)
        {
            // null means every page, both here and in PigPages.
            List<int> pages = construct.PageType == PageType.Page ? construct.pageInt : null;
            // For anything but Image, PDFDestinationExtract is a file that gets the chosen pages;
            // for Image it is a folder.
            if (construct.ExtractPDF != ExtractPDF.Image)
            {
                System.IO.File.WriteAllBytes(construct.PDFDestinationExtract,
                    CopyPages((pages ?? Pages()).Select(p => Tuple.Create((PdfReader)null, p))));
                return;
            }
            Directory.CreateDirectory(construct.PDFDestinationExtract);
            using (PigDocument pdf = Pig())
            {
                foreach (PigPage page in PigPages(pdf, pages))
                {
                    int index = 0;
                    foreach (var image in page.GetImages())
                    {
                        index++;
                        byte[] bytes = image.RawBytes.ToArray();
                        // Stored JPEG data starts with the JPEG start-of-image marker; anything
                        // else must be convertible to PNG by PdfPig.
                        bool jpeg = bytes.Length > 2 && bytes[0] == 0xFF && bytes[1] == 0xD8;
                        if (!jpeg && !image.TryGetPng(out bytes))
                            throw new NotSupportedException(string.Format("Image {0} of page {1} cannot be written as {2}", index, page.Number, construct.ImageFormate));
                        bool wantJpeg = construct.ImageFormate == ImageFormate.Jpeg;
                        // Images are numbered per page from 1, e.g. page3_image2.png.
                        string name = Path.Combine(construct.PDFDestinationExtract, string.Format(CultureInfo.InvariantCulture,
                            "page{0}_image{1}.{2}", page.Number, index, wantJpeg ? "jpg" : "png"));
                        // When the stored format matches the wanted one, the bytes are written as
                        // they are.
                        if (jpeg == wantJpeg)
                            System.IO.File.WriteAllBytes(name, bytes);
                        else
                        {
                            // The image is stored in the other format: System.Drawing converts it.
                            using (var picture = System.Drawing.Image.FromStream(new MemoryStream(bytes)))
                                picture.Save(name, wantJpeg ? System.Drawing.Imaging.ImageFormat.Jpeg : System.Drawing.Imaging.ImageFormat.Png);
                        }
                    }
                }
            }
        }

        /// <summary>One row per hit on all pages, or on the listed pages when allPages is false.</summary>
        public BelveNex.Plugins.DataSet SearchText(string text, bool regex, List<int> pages, bool allPages)
        {
            var table = new BelveNex.Plugins.DataSet("Text", "Page", "XIndent", "YIndent", "FontName", "FontIsAccessible",
                "FontIsEmbedded", "FontIsSubset", "FontSize", "ForegroundColor");
            // iTextSharp supplies the font embedding data; PdfPig supplies letters, positions,
            // sizes and colours.
            PdfReader reader = Reader();
            using (PigDocument pdf = Pig())
            {
                foreach (PigPage page in PigPages(pdf, allPages ? null : pages))
                {
                    Dictionary<string, bool> embedded = EmbeddedFonts(reader, page.Number);
                    foreach (var hit in Find(page, text, regex))
                    {
                        PigLetter first = hit.Item2;
                        string font = first.FontName ?? string.Empty;
                        // A font missing from the page's resources counts as not embedded.
                        bool isEmbedded = embedded.TryGetValue(font, out isEmbedded) && isEmbedded;
                        var rgb = first.Color.ToRGBValues();
                        // FontIsSubset means the name starts with six capitals and '+', the subset
                        // tag. The colour turns components from 0 to 1 into hex; (1, 0, 0.5) gives
                        // #ff007f.
                        table.AddRow(hit.Item1, page.Number, first.StartBaseLine.X, first.StartBaseLine.Y, font,
                            isEmbedded || StandardFonts.Contains(font), isEmbedded, Regex.IsMatch(font, "^[A-Z]{6}\\+"),
                            first.PointSize, string.Format("#{0:x2}{1:x2}{2:x2}", (int)(rgb.Item1 * 255), (int)(rgb.Item2 * 255), (int)(rgb.Item3 * 255)));
                    }
                }
            }
            reader.Close();
            return table;
        }

        /// <summary>Covers each hit with the background colour and draws the new text in its place.</summary>
        public void ReplaceText(ReplaceTextConstruct construct)
        {
            // Each hit: the page, its first letter, and its width from the first letter's start to
            // the last letter's end.
            var hits = new List<Tuple<int, PigLetter, float>>();
            using (PigDocument pdf = Pig())
            {
                foreach (PigPage page in PigPages(pdf, construct.PageType == PageType.Page ? construct.pageInt : null))
                {
                    foreach (var hit in Find(page, construct.SearchText, construct.Regex))
                        hits.Add(Tuple.Create(page.Number, hit.Item2, (float)(hit.Item3.StartBaseLine.X + hit.Item3.Width - hit.Item2.StartBaseLine.X)));
                }
            }
            // First keeps only the earliest hit of all, in page order and then in text order.
            if (construct.Occurance == Occurance.First)
                hits = hits.Take(1).ToList();
            Rewrite((reader, stamper) =>
            {
                foreach (var hit in hits)
                {
                    PigLetter first = hit.Item2;
                    float size = construct.IsSetFont ? PDFStyle.Number(construct.Size, (float)first.PointSize) : (float)first.PointSize;
                    PdfContentByte canvas = stamper.GetOverContent(hit.Item1);
                    canvas.SaveState();
                    canvas.SetColorFill(PDFStyle.Color(construct.ColorBackground, BaseColor.White));
                    // The cover starts 1 point left of the text and 0.25 of the size below the
                    // baseline; it is 2 points wider and 1.2 sizes high. At size 12 it starts 3
                    // below and is 14.4 high.
                    canvas.Rectangle((float)first.StartBaseLine.X - 1, (float)first.StartBaseLine.Y - size * 0.25f, hit.Item3 + 2, size * 1.2f);
                    canvas.Fill();
                    canvas.RestoreState();
                    // Without IsSetFont the new text keeps the found letter's point size, in the
                    // style's default font and colour.
                    Font font = construct.IsSetFont ? PDFStyle.Font(construct.Font, construct.Size, construct.ColorForground) : PDFStyle.Font(null, size.ToString(CultureInfo.InvariantCulture), null);
                    // The new text starts on the old baseline, where the old first letter began.
                    ColumnText.ShowTextAligned(canvas, Element.ALIGN_LEFT, new Phrase(construct.ReplaceText ?? string.Empty, font),
                        (float)first.StartBaseLine.X, (float)first.StartBaseLine.Y, 0);
                }
            });
        }

        /// <summary>Text, an image or a page of another PDF, Left and Top points from the page's top left corner.</summary>
        public void Stamp(StampContruct construct)
        {
            // Only a Page stamp needs the other PDF; it is opened without a password.
            PdfReader other = construct.StampType == StampType.Page ? new PdfReader(construct.PDFFile) : null;
            Rewrite((reader, stamper) =>
            {
                IEnumerable<int> pages = construct.PageType == PageType.Page ? construct.pageInt : Enumerable.Range(1, reader.NumberOfPages);
                float rotation = PDFStyle.Number(construct.Rotate, 0);
                foreach (int page in pages)
                {
                    // Background draws under the page's own content, otherwise over it.
                    PdfContentByte canvas = construct.Background ? stamper.GetUnderContent(page) : stamper.GetOverContent(page);
                    Rectangle size = reader.GetPageSize(page);
                    float x = PDFStyle.Number(construct.Left, 0);
                    // PDF coordinates start at the bottom left, so Top is measured down from the
                    // page height. With a height of 842 and Top 100, top is 742. Text then sits
                    // one font size lower so its top is near Top.
                    float top = size.Height - PDFStyle.Number(construct.Top, 0);
                    if (construct.StampType == StampType.Text)
                    {
                        Font font = PDFStyle.Font(construct.Font, construct.Size, construct.ColorForground);
                        var chunk = new Chunk(construct.StampText ?? string.Empty, font);
                        if (!string.IsNullOrEmpty(construct.ColorBackground))
                            chunk.SetBackground(PDFStyle.Color(construct.ColorBackground, BaseColor.White));
                        ColumnText.ShowTextAligned(canvas, Element.ALIGN_LEFT, new Phrase(chunk), x, top - font.Size, rotation);
                    }
                    else if (construct.StampType == StampType.Image)
                    {
                        Image image = Image.GetInstance(construct.ImageFile);
                        if (!string.IsNullOrEmpty(construct.Width) || !string.IsNullOrEmpty(construct.Height))
                            image.ScaleAbsolute(PDFStyle.Number(construct.Width, image.Width), PDFStyle.Number(construct.Height, image.Height));
                        image.RotationDegrees = rotation;
                        // The image's top edge is placed at Top.
                        image.SetAbsolutePosition(x, top - image.ScaledHeight);
                        canvas.AddImage(image);
                    }
                    else
                    {
                        PdfImportedPage imported = stamper.GetImportedPage(other, (int)PDFStyle.Number(construct.PageIndex, 1));
                        // The matrix turns the imported page by the rotation, in degrees, about
                        // its lower left corner, which sits at x and top minus its height.
                        double angle = rotation * Math.PI / 180;
                        float cos = (float)Math.Cos(angle), sin = (float)Math.Sin(angle);
                        canvas.AddTemplate(imported, cos, sin, -sin, cos, x, top - imported.Height);
                    }
                }
            });
            // The other reader stays open until Rewrite has finished copying from it.
            other?.Close();
        }

        /// <summary>Text or an image in the header or footer of every page, aligned left, centre or right.</summary>
        public void AddHeaderFooter(HeaderFooterContruct construct)
        {
            Rewrite((reader, stamper) =>
            {
                for (int page = 1; page <= reader.NumberOfPages; page++)
                {
                    Rectangle size = reader.GetPageSize(page);
                    PdfContentByte canvas = stamper.GetOverContent(page);
                    // 36 points in from the left or right edge, or the page centre.
                    float x = construct.HorizontalAlignment == HorizontalAlignment.Left ? 36
                        : construct.HorizontalAlignment == HorizontalAlignment.Right ? size.Width - 36 : size.Width / 2;
                    bool header = construct.HeaderFooter == HeaderFooter.Header;
                    if (construct.HFType == HeaderFooterType.Text)
                    {
                        Font font = PDFStyle.Font(construct.Font, construct.Size, construct.ColorForground);
                        var chunk = new Chunk(construct.HeaderText ?? string.Empty, font);
                        if (!string.IsNullOrEmpty(construct.ColorBackground))
                            chunk.SetBackground(PDFStyle.Color(construct.ColorBackground, BaseColor.White));
                        // For a header the baseline sits margin plus one font size below the top
                        // edge; for a footer it sits margin above the bottom edge. The default
                        // margin is 20.
                        float margin = PDFStyle.Number(construct.CenterMargin, 20);
                        int align = construct.HorizontalAlignment == HorizontalAlignment.Left ? Element.ALIGN_LEFT
                            : construct.HorizontalAlignment == HorizontalAlignment.Right ? Element.ALIGN_RIGHT : Element.ALIGN_CENTER;
                        ColumnText.ShowTextAligned(canvas, align, new Phrase(chunk), x, header ? size.Height - margin - font.Size : margin, 0);
                    }
                    else
                    {
                        Image image = Image.GetInstance(construct.ImageFile);
                        image.ScaleAbsolute(PDFStyle.Number(construct.Width, image.Width), PDFStyle.Number(construct.Height, image.Height));
                        // Images use BottomMargin instead of CenterMargin, for headers too.
                        float margin = PDFStyle.Number(construct.BottomMargin, 20);
                        // Shifts the image so that its left edge, right edge or centre falls on x.
                        float left = construct.HorizontalAlignment == HorizontalAlignment.Left ? x
                            : construct.HorizontalAlignment == HorizontalAlignment.Right ? x - image.ScaledWidth : x - image.ScaledWidth / 2;
                        image.SetAbsolutePosition(left, header ? size.Height - margin - image.ScaledHeight : margin);
                        canvas.AddImage(image);
                    }
                }
            });
        }

        /// <summary>
        /// The document is written encrypted from now on; without permissions set, everything is
        /// allowed and the open password is the owner password too, so it can decrypt the file.
        /// </summary>
        public void Encrypt(EncryptionConstruct construct)
        {
            if (!construct.IsSetPermission)
            {
                // This also changes the construct passed in: the owner password becomes the open
                // password and all three permissions are allowed.
                construct.PermissionPassword = construct.OpenPassword;
                construct.PrintAllow = construct.ChangeAllow = construct.CopyAllow = true;
            }
            // Nothing is encrypted yet; Output applies it on the next write, and modified makes a
            // default save write.
            encryption = construct;
            modified = true;
        }

        /// <summary>The document is written unencrypted from now on; opening it for that needs the owner password.</summary>
        public void Decrypt()
        {
            // Passes the document once through a stamper without any change. Clearing both
            // settings makes Output write it unencrypted.
            Rewrite((reader, stamper) => { });
            encryption = null;
            kept = null;
        }

        public void FillAcroFormField(AcroFormContruct construct)
        {
            Rewrite((reader, stamper) =>
            {
                // Names and values are paired by index. An unknown name throws inside Rewrite
                // before the bytes are replaced, so the document stays as it was.
                for (int i = 0; i < construct.FieldNames.Count; i++)
                {
                    if (!stamper.AcroFields.SetField(construct.FieldNames[i], construct.FieldValues[i]))
                        throw new ArgumentException("The form has no field " + construct.FieldNames[i]);
                }
            });
        }

        public void FlattenAcroFormFieldInfo(AcroFormContruct construct)
        {
            Rewrite((reader, stamper) =>
            {
                // In False mode only the named field is flattened, and an unknown name is an
                // error. With no field marked partial, FormFlattening flattens every field.
                if (construct.AcroFormFileds == AcroFormFileds.False && !stamper.PartialFormFlattening(construct.FieldName))
                    throw new ArgumentException("The form has no field " + construct.FieldName);
                stamper.FormFlattening = true;
            });
        }

        public BelveNex.Plugins.DataSet GetAcroFormFieldInfo(AcroFormContruct construct)
        {
            var table = new BelveNex.Plugins.DataSet("FieldName", "FieldValue", "FieldType", "X", "Y", "Width", "Height", "PageNumber");
            PdfReader reader = Reader();
            AcroFields fields = reader.AcroFields;
            foreach (string name in fields.Fields.Keys)
            {
                if (construct.AcroFormFileds == AcroFormFileds.False && name != construct.FieldName)
                    continue;
                // Positions come in groups of five: page, left, bottom, right, top. One row per
                // widget, so [1, 100, 200, 300, 220] gives page 1, X 100, Y 200, width 200, height
                // 20.
                float[] positions = fields.GetFieldPositions(name) ?? new float[0];
                for (int i = 0; i + 4 < positions.Length; i += 5)
                {
                    int page = (int)positions[i];
                    // With SpecificPages, widgets on pages not listed in PageNo are left out.
                    if (construct.PageType == PageType.SpecificPages && !construct.PageNo.Contains(page))
                        continue;
                    table.AddRow(name, fields.GetField(name), FieldType(fields.GetFieldType(name)), positions[i + 1], positions[i + 2],
                        positions[i + 3] - positions[i + 1], positions[i + 4] - positions[i + 2], page);
                }
            }
            reader.Close();
            return table;
        }

        public string GetFieldValue(string name)
        {
            PdfReader reader = Reader();
            string value = reader.AcroFields.GetField(name);
            reader.Close();
            // A null value means the form has no such field, which is treated as an error.
            if (value == null)
                throw new ArgumentException("The form has no field " + name);
            return value;
        }

        public BelveNex.Plugins.DataSet GetSignature()
        {
            return Signatures(null);
        }

        public BelveNex.Plugins.DataSet Verify(string signName)
        {
            return Signatures(signName);
        }

        /// <summary>Signs with the key of a .pfx/.p12 file; with Visible, in a box on Page, with SignImage when ISSignImage.</summary>
        public void Sign(SignatureConstruct construct)
        {
            var store = new Pkcs12StoreBuilder().Build();
            using (var input = System.IO.File.OpenRead(construct.SignFile))
                store.Load(input, (construct.Password ?? string.Empty).ToCharArray());
            // Signs with the first alias that holds a private key; First throws if the store has
            // none.
            string alias = store.Aliases.Cast<string>().First(store.IsKeyEntry);
            X509Certificate[] chain = store.GetCertificateChain(alias).Select(c => c.Certificate).ToArray();

            PdfReader reader = Reader();
            var output = new MemoryStream();
            // Opened to append, so the signature is added as an incremental save and earlier
            // signatures stay valid. '\0' keeps the file's PDF version.
            PdfStamper stamper = PdfStamper.CreateSignature(reader, output, '\0', null, true);
            PdfSignatureAppearance appearance = stamper.SignatureAppearance;
            appearance.SetCrypto(store.GetKey(alias).Key, chain, null, PdfSignatureAppearance.WincerSigned);
            appearance.Reason = construct.SignReason;
            appearance.Location = construct.SignLocation;
            appearance.Contact = construct.SignContact;
            // A certified signature allows no later changes to the document.
            if (construct.SignatureType == SignatureType.Certified)
                appearance.CertificationLevel = PdfSignatureAppearance.CERTIFIED_NO_CHANGES_ALLOWED;
            // Numbered after the existing signatures: with two present, the new field is
            // Signature3.
            string field = "Signature" + (reader.AcroFields.GetSignatureNames().Count + 1);
            if (construct.Visible)
            {
                // Defaults to a 200 by 50 point box at 36, 36 on page 1.
                float x = PDFStyle.Number(construct.X, 36), y = PDFStyle.Number(construct.Y, 36);
                var box = new Rectangle(x, y, x + PDFStyle.Number(construct.Width, 200), y + PDFStyle.Number(construct.Height, 50));
                if (construct.ISSignImage)
                    appearance.Image = Image.GetInstance(construct.SignImage);
                appearance.SetVisibleSignature(box, (int)PDFStyle.Number(construct.Page, 1), field);
            }
            else
                appearance.SetVisibleSignature(new Rectangle(0, 0, 0, 0), 1, field);
            stamper.Close();
            // The signed bytes replace the document directly, without going through Rewrite.
            document = output.ToArray();
            modified = true;
        }

        /// <summary>
        /// Removes the named signature in an incremental save, so the others stay valid, or every
        /// signature when the name is empty.
        /// </summary>
        public void RemoveSignature(string name)
        {
            bool single = !string.IsNullOrEmpty(name);
            Rewrite(single, (reader, stamper) =>
            {
                // A copy of the names, because removing fields changes the collection being
                // walked.
                foreach (string signature in stamper.AcroFields.GetSignatureNames().ToList())
                {
                    if (!single || signature == name)
                        stamper.AcroFields.RemoveField(signature);
                }
                if (!single)
                    return;
                // The form's field list sits in the catalog or in the form dictionary, which the
                // library leaves out of an incremental save: both are written again.
                PdfObject form = reader.Catalog.Get(PdfName.Acroform);
                // Writes the catalog again under its original reference, taken from the trailer's
                // Root entry.
                stamper.Writer.AddToBody(reader.Catalog, (PdfIndirectReference)reader.Trailer.Get(PdfName.Root));
                // A form dictionary that is its own object is written again too; a direct one is
                // written as part of the catalog.
                if (form.IsIndirect())
                    stamper.Writer.AddToBody(PdfReader.GetPdfObject(form), (PdfIndirectReference)form);
            });
        }

        public void AddAttachments(List<string> files, string description)
        {
            Rewrite((reader, stamper) =>
            {
                // Every file gets the same description; its path is passed as the file path and
                // only its name as the shown name.
                foreach (string file in files)
                    stamper.AddFileAttachment(description, System.IO.File.ReadAllBytes(file), file, Path.GetFileName(file));
            });
        }

        /// <summary>Deletes the attachment named file in FileName mode, otherwise every attachment.</summary>
        public void DeleteAttachments(AttachmentType type, string file)
        {
            Rewrite((reader, stamper) =>
            {
                PdfDictionary names = reader.Catalog.GetAsDict(PdfName.Names);
                PdfDictionary tree = names?.GetAsDict(PdfName.Embeddedfiles);
                // Without embedded files nothing is removed, but Rewrite still rewrites the bytes
                // and marks them modified.
                if (tree == null)
                    return;
                // The entries that survive; whatever is removed from this map is left out of the
                // rebuilt tree.
                var kept = PdfNameTree.ReadTree(tree);
                foreach (string key in kept.Keys.ToList())
                {
                    // Files are matched by their shown name (UF, then F, then the tree key), not
                    // by the key alone.
                    if (type != AttachmentType.FileName || AttachmentName(key, kept[key]) == file)
                        kept.Remove(key);
                }
                // An empty tree is dropped from the names dictionary; otherwise a new tree
                // replaces the old one.
                if (kept.Count == 0)
                    names.Remove(PdfName.Embeddedfiles);
                else
                    names.Put(PdfName.Embeddedfiles, stamper.Writer.AddToBody(PdfNameTree.WriteTree(kept, stamper.Writer)).IndirectReference);
            });
        }

        /// <summary>Writes every attachment, or the one named file in FileName mode, into destFolder.</summary>
        public void ExtractAttachments(string destFolder, AttachmentType type, string file)
        {
            Directory.CreateDirectory(destFolder);
            foreach (var attachment in Attachments())
            {
                if (type == AttachmentType.FileName && attachment.Item1 != file)
                    continue;
                // Only the file-name part of the stored name is used, so every attachment lands
                // directly in destFolder.
                System.IO.File.WriteAllBytes(Path.Combine(destFolder, Path.GetFileName(attachment.Item1)), attachment.Item3);
            }
        }

        public BelveNex.Plugins.DataSet GetAttachmentsInfo()
        {
            var table = new BelveNex.Plugins.DataSet("File", "Description");
            foreach (var attachment in Attachments())
                table.AddRow(attachment.Item1, attachment.Item2);
            return table;
        }

        public BelveNex.Plugins.DataSet GetPDFInfo()
        {
            var table = new BelveNex.Plugins.DataSet("File", "Title", "Author", "Subject", "Keywords", "CreationDate", "ModificationDate",
                "Application", "NumberOfPages", "Producer", "PdfVersion", "IsValidPDF", "IsEncrypted", "IsSign");
            PdfReader reader = Reader();
            // A missing Info entry reads as an empty string, which Date also keeps as an empty
            // string.
            Func<string, string> info = key => reader.Info.ContainsKey(key) ? reader.Info[key] : string.Empty;
            // PdfVersion is the digit after "1.", so '7' is reported as "1.7". IsValidPDF is false
            // when the reader had to rebuild the file's cross-reference table.
            table.AddRow(Construct.PDF, info("Title"), info("Author"), info("Subject"), info("Keywords"), Date(info("CreationDate")),
                Date(info("ModDate")), info("Creator"), reader.NumberOfPages, info("Producer"), "1." + reader.PdfVersion, !reader.IsRebuilt(),
                reader.IsEncrypted(), reader.AcroFields.GetSignatureNames().Count > 0);
            reader.Close();
            return table;
        }

        /// <summary>Adds an annotation at Left, Bottom on page PageNo; a line runs Width to the right and Height up.</summary>
        public void AddAnnotation(AnnotationConstruct construct)
        {
            Rewrite((reader, stamper) =>
            {
                // Defaults: a 100 by 20 point box with its lower left corner at 36, 36.
                float left = PDFStyle.Number(construct.Left, 36), bottom = PDFStyle.Number(construct.Bottom, 36);
                float width = PDFStyle.Number(construct.Width, 100), height = PDFStyle.Number(construct.Height, 20);
                var box = new Rectangle(left, bottom, left + width, bottom + height);
                PdfWriter writer = stamper.Writer;
                PdfAnnotation annotation;
                switch (construct.AnnotationType)
                {
                    case Annotation.Text:
                        annotation = PdfAnnotation.CreateText(writer, box, construct.Title, construct.Content, false, "Comment");
                        break;
                    case Annotation.FreeText:
                        Font font = PDFStyle.Font(construct.Font, construct.Size, null);
                        // A free-text annotation gets an appearance the size of the box, set to
                        // the chosen font and size.
                        PdfAppearance appearance = PdfAppearance.CreateAppearance(writer, width, height);
                        appearance.SetFontAndSize(font.GetCalculatedBaseFont(false), font.Size);
                        annotation = PdfAnnotation.CreateFreeText(writer, box, construct.Content, appearance);
                        break;
                    case Annotation.Linear_Line:
                        // A line runs from the box's lower left corner to its upper right corner.
                        annotation = PdfAnnotation.CreateLine(writer, box, construct.Content, left, bottom, left + width, bottom + height);
                        break;
                    case Annotation.Square:
                    case Annotation.Circle:
                        annotation = PdfAnnotation.CreateSquareCircle(writer, box, construct.Content, construct.AnnotationType == Annotation.Square);
                        break;
                    case Annotation.Highlight:
                        annotation = PdfAnnotation.CreateMarkup(writer, box, construct.Content, PdfAnnotation.MARKUP_HIGHLIGHT,
                            new[] { box.Left, box.Top, box.Right, box.Top, box.Left, box.Bottom, box.Right, box.Bottom });
                        break;
                    // Every other type becomes an Approved stamp.
                    default:
                        annotation = PdfAnnotation.CreateStamp(writer, box, construct.Content, "Approved");
                        break;
                }
                annotation.Title = construct.Title;
                // Red unless a colour is given. Opacity is stored under CA only when set.
                annotation.Color = PDFStyle.Color(construct.ForegroundColor, BaseColor.Red);
                if (!string.IsNullOrEmpty(construct.Opacity))
                    annotation.Put(PdfName.CA, new PdfNumber(PDFStyle.Number(construct.Opacity, 1)));
                stamper.AddAnnotation(annotation, (int)PDFStyle.Number(construct.PageNo, 1));
            });
        }

        /// <summary>Deletes the annotations of the type; empty titles or pages mean any title or page.</summary>
        public void DeleteAnnotations(Annotation type, List<string> titles, List<int> pages)
        {
            Rewrite((reader, stamper) =>
            {
                for (int page = 1; page <= reader.NumberOfPages; page++)
                {
                    PdfArray annotations = reader.GetPageN(page).GetAsArray(PdfName.Annots);
                    // An empty page list means every page.
                    if (annotations == null || (pages.Count > 0 && !pages.Contains(page)))
                        continue;
                    // Walks backwards, so removing item i does not shift the items still to be
                    // checked.
                    for (int i = annotations.Size - 1; i >= 0; i--)
                    {
                        PdfDictionary annotation = annotations.GetAsDict(i);
                        PdfString title = annotation.GetAsString(PdfName.T);
                        // Subtypes outside the enum give null and so never match. An empty title
                        // list matches any title, including none.
                        if (AnnotationType(annotation) == type && (titles.Count == 0 || (title != null && titles.Contains(title.ToUnicodeString()))))
                            annotations.Remove(i);
                    }
                }
            });
        }

        public BelveNex.Plugins.DataSet GetAnnotationsInfo(ListAnnotationsConstruct construct)
        {
            var table = new BelveNex.Plugins.DataSet("PageNo", "AnnotationType", "Title", "Content", "Left", "Bottom", "Width", "Height");
            PdfReader reader = Reader();
            for (int page = 1; page <= reader.NumberOfPages; page++)
            {
                PdfArray annotations = reader.GetPageN(page).GetAsArray(PdfName.Annots);
                if (annotations == null || (construct.PageType == PageType.PageNumber && !construct.PageNumbers.Contains(page)))
                    continue;
                for (int i = 0; i < annotations.Size; i++)
                {
                    PdfDictionary annotation = annotations.GetAsDict(i);
                    // Popups are skipped; they show another annotation's note rather than standing
                    // alone.
                    if (PdfName.Popup.Equals(annotation.GetAsName(PdfName.Subtype)))
                        continue;
                    PdfArray box = annotation.GetAsArray(PdfName.Rect);
                    // Rect holds left, bottom, right and top; width and height are the
                    // differences.
                    float left = box.GetAsNumber(0).FloatValue, bottom = box.GetAsNumber(1).FloatValue;
                    table.AddRow(page, AnnotationType(annotation), annotation.GetAsString(PdfName.T)?.ToUnicodeString(),
                        annotation.GetAsString(PdfName.Contents)?.ToUnicodeString(), left, bottom,
                        box.GetAsNumber(2).FloatValue - left, box.GetAsNumber(3).FloatValue - bottom);
                }
            }
            reader.Close();
            return table;
        }

        private PdfReader Reader()
        {
            // A new document with no pages yet cannot be read.
            if (document == null)
                throw new InvalidOperationException("The document has no pages yet");
            return new PdfReader(document, Bytes(password));
        }

        private PigDocument Pig()
        {
            if (document == null)
                throw new InvalidOperationException("The document has no pages yet");
            // PdfPig gets an empty password when the session has none.
            return PigDocument.Open(document, new PigOptions { Password = password ?? string.Empty });
        }

        private static byte[] Bytes(string text)
        {
            // The Windows-1252 bytes of the text. Null or empty gives null, meaning no password.
            return string.IsNullOrEmpty(text) ? null : Encoding.GetEncoding(1252).GetBytes(text);
        }

        private List<int> Pages()
        {
            // A new document has no pages, so Merge and Insert then start from the other file's
            // pages alone.
            if (document == null)
                return new List<int>();
            PdfReader reader = Reader();
            int count = reader.NumberOfPages;
            reader.Close();
            return Enumerable.Range(1, count).ToList();
        }

        private static IEnumerable<PigPage> PigPages(PigDocument pdf, List<int> pages)
        {
            // null selects every page; numbers are 1-based, as PdfPig's GetPage expects.
            return (pages ?? Enumerable.Range(1, pdf.NumberOfPages).ToList()).Select(pdf.GetPage);
        }

        /// <summary>Changes the document through a stamper.</summary>
        private void Rewrite(Action<PdfReader, PdfStamper> change)
        {
            Rewrite(false, change);
        }

        /// <summary>Changes the document through a stamper; with append the change is added as an incremental save.</summary>
        private void Rewrite(bool append, Action<PdfReader, PdfStamper> change)
        {
            PdfReader reader = Reader();
            var output = new MemoryStream();
            // '\0' keeps the PDF version. With append, the change is written as an incremental
            // save after the existing bytes.
            var stamper = new PdfStamper(reader, output, '\0', append);
            change(reader, stamper);
            stamper.Close();
            reader.Close();
            // The bytes are replaced only after the change and the close have succeeded; an
            // exception in change leaves the document as it was.
            document = output.ToArray();
            modified = true;
        }

        /// <summary>Makes the document of the given pages, in order; a null reader means this document.</summary>
        private void Copy(IEnumerable<Tuple<PdfReader, int>> pages)
        {
            document = CopyPages(pages);
            modified = true;
        }

        private byte[] CopyPages(IEnumerable<Tuple<PdfReader, int>> pages)
        {
            // This document is read only when it exists; the tuples with a null reader need it.
            PdfReader own = document == null ? null : Reader();
            var output = new MemoryStream();
            var copy = new Document();
            var writer = new PdfCopy(copy, output);
            copy.Open();
            foreach (var page in pages)
            {
                PdfReader source = page.Item1 ?? own;
                // Each page is imported from its own reader by its 1-based number, in the order
                // given.
                writer.AddPage(writer.GetImportedPage(source, page.Item2));
            }
            copy.Close();
            // The readers are closed only after the copy is complete.
            own?.Close();
            return output.ToArray();
        }

        /// <summary>The bytes to write: a document with no pages gets one blank page; the encryption is applied.</summary>
        private byte[] Output()
        {
            byte[] bytes = document;
            if (bytes == null)
            {
                var output = new MemoryStream();
                var blank = new Document(PageSize.A4);
                PdfWriter writer = PdfWriter.GetInstance(blank, output);
                blank.Open();
                // Marking the page as not empty makes NewPage emit it, so the file gets one blank
                // A4 page.
                writer.PageEmpty = false;
                blank.NewPage();
                blank.Close();
                bytes = output.ToArray();
            }
            // With neither setting the bytes are written unencrypted, as they are.
            if (encryption == null && kept == null)
                return bytes;
            // Opens the document again with the session password so it can be written with its
            // encryption.
            var reader = new PdfReader(bytes, Bytes(password));
            var encrypted = new MemoryStream();
            var stamper = new PdfStamper(reader, encrypted);
            if (encryption == null)
            {
                // Places the file's own captured encryption into the writer's non-public Crypto
                // field, so the output keeps the original passwords, level and permissions.
                typeof(PdfWriter).GetField("Crypto", Hidden).SetValue(stamper.Writer, kept);
                stamper.Close();
                return encrypted.ToArray();
            }
            // Example: printing and copying allowed give AllowPrinting | AllowCopy, with content
            // changes forbidden.
            int permissions = (encryption.PrintAllow ? PdfWriter.AllowPrinting : 0)
                | (encryption.ChangeAllow ? PdfWriter.AllowModifyContents : 0) | (encryption.CopyAllow ? PdfWriter.AllowCopy : 0);
            // Any level other than the three named ones gets AES-128.
            int level = encryption.EncryptionLevel == EncryptionLevel.RC4_40 ? PdfWriter.STANDARD_ENCRYPTION_40
                : encryption.EncryptionLevel == EncryptionLevel.RC4_128 ? PdfWriter.STANDARD_ENCRYPTION_128
                : encryption.EncryptionLevel == EncryptionLevel.AES_256 ? PdfWriter.ENCRYPTION_AES_256 : PdfWriter.ENCRYPTION_AES_128;
            stamper.SetEncryption(Bytes(encryption.OpenPassword), Bytes(encryption.PermissionPassword), permissions, level);
            stamper.Close();
            return encrypted.ToArray();
        }

        /// <summary>Each hit within one line: its text, its first letter and its last letter.</summary>
        private static IEnumerable<Tuple<string, PigLetter, PigLetter>> Find(PigPage page, string text, bool regex)
        {
            var lines = Lines(page);
            string content = lines.Item1;
            // Empty regex matches are dropped; plain text is found by Occurrences.
            var matches = regex
                ? Regex.Matches(content, text).Cast<Match>().Where(m => m.Length > 0).Select(m => Tuple.Create(m.Index, m.Length))
                : Occurrences(content, text);
            // A match that contains a line break spans two lines and is dropped. Its start and end
            // index into the letter list, which runs in step with the text.
            foreach (var match in matches.Where(m => content.IndexOf('\n', m.Item1, m.Item2) < 0))
                yield return Tuple.Create(content.Substring(match.Item1, match.Item2), lines.Item2[match.Item1], lines.Item2[match.Item1 + match.Item2 - 1]);
        }

        /// <summary>
        /// The page's text with a line break wherever the baseline moves by half a letter's size or
        /// more, and the letter at each position of it (a break stands at the letter after it).
        /// </summary>
        private static Tuple<string, List<PigLetter>> Lines(PigPage page)
        {
            var content = new StringBuilder();
            var at = new List<PigLetter>();
            PigLetter previous = null;
            foreach (PigLetter letter in page.Letters)
            {
                // A new line starts when the baseline moves by half the previous letter's size or
                // more: for a 12 point letter, a move of 6 or more.
                if (previous != null && Math.Abs(letter.StartBaseLine.Y - previous.StartBaseLine.Y) >= previous.PointSize / 2)
                {
                    content.Append('\n');
                    // The break gets the letter after it, so each position of the text still has a
                    // letter.
                    at.Add(letter);
                }
                // A letter whose value is more than one character (a ligature, for instance)
                // becomes a single U+FFFD, keeping text and letters aligned; such letters never
                // match plain search text.
                content.Append(letter.Value.Length == 1 ? letter.Value : "\uFFFD");
                at.Add(letter);
                previous = letter;
            }
            return Tuple.Create(content.ToString(), at);
        }

        private static IEnumerable<Tuple<int, int>> Occurrences(string content, string text)
        {
            // Finds matches that do not overlap: "aa" in "aaaa" gives 0 and 2. Empty text gives no
            // match.
            for (int at = string.IsNullOrEmpty(text) ? -1 : content.IndexOf(text, StringComparison.Ordinal); at >= 0;
                 at = content.IndexOf(text, at + text.Length, StringComparison.Ordinal))
                yield return Tuple.Create(at, text.Length);
        }

        /// <summary>The fonts of a page by name, and whether the file holds their program.</summary>
        private static Dictionary<string, bool> EmbeddedFonts(PdfReader reader, int page)
        {
            var fonts = new Dictionary<string, bool>();
            // Only the fonts listed in the page's own resources are considered.
            PdfDictionary resources = reader.GetPageN(page).GetAsDict(PdfName.Resources)?.GetAsDict(PdfName.Font);
            if (resources == null)
                return fonts;
            foreach (PdfName key in resources.Keys)
            {
                PdfDictionary font = resources.GetAsDict(key);
                PdfName name = font?.GetAsName(PdfName.Basefont);
                if (name == null)
                    continue;
                PdfDictionary descriptor = font.GetAsDict(PdfName.Fontdescriptor);
                PdfArray descendants = font.GetAsArray(PdfName.Descendantfonts);
                // A composite font keeps its descriptor in its first descendant font.
                if (descriptor == null && descendants != null)
                    descriptor = descendants.GetAsDict(0)?.GetAsDict(PdfName.Fontdescriptor);
                // The name is decoded from PDF name escapes so that it can match PdfPig's
                // FontName. The font counts as embedded when its descriptor holds any of the three
                // font-file streams.
                fonts[PdfName.DecodeName(name.ToString())] = descriptor != null &&
                    (descriptor.Contains(PdfName.Fontfile) || descriptor.Contains(PdfName.Fontfile2) || descriptor.Contains(PdfName.Fontfile3));
            }
            return fonts;
        }

        private BelveNex.Plugins.DataSet Signatures(string only)
        {
            var table = new BelveNex.Plugins.DataSet("FileName", "SignatureName", "Verify", "SignatureReason", "SignatureLocation",
                "SignatureDateTime", "SignerName", "ContactInfo", "CoversWholeDocument", "Revision");
            PdfReader reader = Reader();
            AcroFields fields = reader.AcroFields;
            foreach (string name in fields.GetSignatureNames())
            {
                if (only != null && name != only)
                    continue;
                // Verify checks the signature against the bytes it covers; the signer is the CN of
                // the signing certificate.
                PdfPkcs7 signature = fields.VerifySignature(name);
                table.AddRow(Construct.PDF, name, signature.Verify(), signature.Reason, signature.Location, signature.SignDate,
                    PdfPkcs7.GetSubjectFields(signature.SigningCertificate).GetField("CN"),
                    fields.GetSignatureDictionary(name).GetAsString(PdfName.Contactinfo)?.ToUnicodeString(),
                    fields.SignatureCoversWholeDocument(name), fields.GetRevision(name));
            }
            reader.Close();
            // Asking for one signature that the document lacks is an error; an unsigned document
            // gives an empty table when no name is given.
            if (only != null && table.Rows.Count == 0)
                throw new ArgumentException("The document has no signature " + only);
            return table;
        }

        /// <summary>Each embedded file: its name, description and contents.</summary>
        private IEnumerable<Tuple<string, string, byte[]>> Attachments()
        {
            PdfReader reader = Reader();
            PdfDictionary tree = reader.Catalog.GetAsDict(PdfName.Names)?.GetAsDict(PdfName.Embeddedfiles);
            var result = new List<Tuple<string, string, byte[]>>();
            if (tree != null)
            {
                foreach (var entry in PdfNameTree.ReadTree(tree))
                {
                    var spec = (PdfDictionary)PdfReader.GetPdfObject(entry.Value);
                    // The file's contents are the F stream in the spec's EF dictionary.
                    var stream = (PrStream)PdfReader.GetPdfObject(spec.GetAsDict(PdfName.EF).Get(PdfName.F));
                    result.Add(Tuple.Create(AttachmentName(entry.Key, entry.Value), spec.GetAsString(PdfName.Desc)?.ToUnicodeString(),
                        PdfReader.GetStreamBytes(stream)));
                }
            }
            // The whole list is built before the reader closes, so callers never touch a closed
            // reader.
            reader.Close();
            return result;
        }

        private static string AttachmentName(string key, PdfObject value)
        {
            var spec = (PdfDictionary)PdfReader.GetPdfObject(value);
            // UF (the Unicode name) is preferred, then F, then the name-tree key.
            PdfString name = spec.GetAsString(PdfName.Uf) ?? spec.GetAsString(PdfName.F);
            return name != null ? name.ToUnicodeString() : key;
        }

        private static Annotation? AnnotationType(PdfDictionary annotation)
        {
            // A missing Subtype becomes "/", which decodes to no name and so returns null.
            string subtype = PdfName.DecodeName(annotation.GetAsName(PdfName.Subtype)?.ToString() ?? "/");
            switch (subtype)
            {
                case "Line": return Annotation.Linear_Line;
                case "Text": return Annotation.Text;
                case "FreeText": return Annotation.FreeText;
                case "Square": return Annotation.Square;
                case "Circle": return Annotation.Circle;
                case "Highlight": return Annotation.Highlight;
                case "Stamp": return Annotation.Stamp;
                default: return null;
            }
        }

        private static string FieldType(int type)
        {
            switch (type)
            {
                case AcroFields.FIELD_TYPE_PUSHBUTTON: return "PushButton";
                case AcroFields.FIELD_TYPE_CHECKBOX: return "CheckBox";
                case AcroFields.FIELD_TYPE_RADIOBUTTON: return "RadioButton";
                case AcroFields.FIELD_TYPE_TEXT: return "Text";
                case AcroFields.FIELD_TYPE_LIST: return "List";
                case AcroFields.FIELD_TYPE_COMBO: return "Combo";
                case AcroFields.FIELD_TYPE_SIGNATURE: return "Signature";
                default: return "None";
            }
        }

        private static object Date(string pdfDate)
        {
            // An empty date stays an empty string; any other value is decoded as a PDF date.
            return string.IsNullOrEmpty(pdfDate) ? (object)string.Empty : PdfDate.Decode(pdfDate);
        }
    }
}
