/*
 * Writes a new PDF at construct.Destination, overwriting any file there, on A4 pages with margins
 * taken from the construct. The source is chosen by ConvertFrom: a plain or styled paragraph from
 * Text or from a text file, elements parsed from simple HTML in Text, or, for any other value, one
 * image read from Source. PDFStyle turns the construct's font, size, colour and margin strings
 * into iTextSharp values and falls back to defaults when they are empty or cannot be parsed.
 */
using System;
using System.Globalization;
using System.IO;
using BelveNex.Plugins.File.Actions;
using BelveNex.Plugins.File.Constructs;
using iTextSharp.text;
using iTextSharp.text.html;
using iTextSharp.text.html.simpleparser;
using iTextSharp.text.pdf;

namespace BelveNex.Plugins.File.PDFUtility
{
    /// <summary>Writes a new PDF from text, simple HTML, a text file or an image file.</summary>
    public class CreatePDF
    {
        public void CreatePDFFrom(CreatePDFConstruct construct)
        {
            // Each margin is in points and becomes 36 when its string is missing or is not a
            // number.
            var document = new Document(PageSize.A4, PDFStyle.Number(construct.Left, 36), PDFStyle.Number(construct.Right, 36),
                PDFStyle.Number(construct.Top, 36), PDFStyle.Number(construct.Bottom, 36));
            using (var output = new FileStream(construct.Destination, FileMode.Create))
            {
                // The writer has to be bound to the document before Open, so that everything added
                // afterwards is written into the output stream.
                PdfWriter.GetInstance(document, output);
                document.Open();
                switch (construct.ConvertFrom)
                {
                    case ConvertFrom.Text:
                        document.Add(Text(construct.Text, construct));
                        break;
                    case ConvertFrom.TextFile:
                        document.Add(Text(System.IO.File.ReadAllText(construct.Source), construct));
                        break;
                    case ConvertFrom.HTML:
                        foreach (IElement element in HtmlWorker.ParseToList(new StringReader(construct.Text ?? string.Empty), null))
                            document.Add(element);
                        break;
                    // Any ConvertFrom value other than the three above is read as an image from
                    // Source.
                    default:
                        Image image = Image.GetInstance(construct.Source);
                        // The image is shrunk to the area inside the margins, keeping its aspect
                        // ratio: A4 is 595 by 842 points, so with the default margins it fits
                        // within 523 by 770.
                        image.ScaleToFit(document.PageSize.Width - document.LeftMargin - document.RightMargin,
                            document.PageSize.Height - document.TopMargin - document.BottomMargin);
                        document.Add(image);
                        break;
                }
                // Close has to run before the using block disposes the stream, so that the
                // finished PDF is flushed into the file.
                document.Close();
            }
        }

        private static Paragraph Text(string text, CreatePDFConstruct construct)
        {
            // Without IsSetFont the paragraph uses the default font, and any background colour is
            // ignored.
            if (!construct.IsSetFont)
                return new Paragraph(text ?? string.Empty);
            Font font = PDFStyle.Font(construct.Font, construct.Size, construct.ColorForgroundFont);
            var chunk = new Chunk(text ?? string.Empty, font);
            if (!string.IsNullOrEmpty(construct.ColorBackgroundFont))
                chunk.SetBackground(WebColors.GetRgbColor(construct.ColorBackgroundFont));
            return new Paragraph(chunk);
        }
    }

    /// <summary>Fonts, colours and numbers as the PDF steps write them: a font name, a size, "Red" or "#ff0000".</summary>
    public static class PDFStyle
    {
        public static Font Font(string name, string size, string color)
        {
            // An empty name gives Helvetica, an empty or unparsable size gives 12, and an empty
            // colour gives black.
            return FontFactory.GetFont(string.IsNullOrEmpty(name) ? FontFactory.HELVETICA : name, Number(size, 12),
                string.IsNullOrEmpty(color) ? BaseColor.Black : WebColors.GetRgbColor(color));
        }

        public static BaseColor Color(string color, BaseColor fallback)
        {
            return string.IsNullOrEmpty(color) ? fallback : WebColors.GetRgbColor(color);
        }

        public static float Number(string value, float fallback)
        {
            float number;
            // Parsing uses the invariant culture, so "10.5" gives 10.5, while "10,5" does not
            // parse and yields the fallback.
            return float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? number : fallback;
        }
    }
}
