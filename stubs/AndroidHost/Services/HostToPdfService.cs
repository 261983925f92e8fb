// Stand-in for the HTML-to-PDF service on Android (DroidToPdfService, which prints a WebView into a PDF file): the
// host has no browser engine, so it writes the text of the HTML (paragraphs, line breaks, table cells, list items)
// into a plain PDF file of the given page size and margins, in Helvetica.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using ObvaVex.Commissioning.Mobile.Services.Contracts;

namespace AndroidHost.Services
{
    /// <summary>
    /// Writes HTML into a PDF file.
    /// </summary>
    public class HostToPdfService : IToPdfService
    {
        private const double FontSize = 10;
        private const double LineHeight = 12;
        private const double CharWidth = FontSize * 0.5;

        /// <summary>Writes <paramref name="html"/> into the PDF file <paramref name="path"/>; gives the path, or null when it failed.</summary>
        public Task<string> ToPdfAsync(string html, string path, PageSize pageSize, PageMargin margin)
        {
            return Task.Run(() =>
            {
                try
                {
                    pageSize = pageSize ?? PageSize.IsoA4;
                    if (File.Exists(path))
                        File.Delete(path);
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                    File.WriteAllBytes(path, Write(TextLines(html), pageSize, margin ?? new PageMargin(0, 0, 0, 0)));
                    return path;
                }
                catch (Exception exception)
                {
                    HostLog.Write($"PDF {path} failed: {exception.Message}");
                    return null;
                }
            });
        }

        /// <summary>The text of <paramref name="html"/>, one entry per line.</summary>
        private static List<string> TextLines(string html)
        {
            string text = html ?? string.Empty;
            // Scripts, styles and the head are dropped along with their content, and every other
            // tag is stripped later, so no CSS, images or layout reach the PDF, unlike a WebView
            // print of the same HTML.
            text = Regex.Replace(text, @"<(script|style|head)[^>]*>.*?</\1\s*>", string.Empty, RegexOptions.Singleline | RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"\s+", " ");
            text = Regex.Replace(text, @"<br\s*/?>|</(p|div|tr|h[1-6]|li|table|ul|ol)\s*>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<li[^>]*>", "- ", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"</t[dh]\s*>", "  ", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<[^>]*>", string.Empty);
            text = WebUtility.HtmlDecode(text);

            var lines = new List<string>();
            foreach (string line in text.Split('\n'))
            {
                string trimmed = line.Trim();
                if (trimmed.Length > 0 || (lines.Count > 0 && lines[lines.Count - 1].Length > 0))
                    lines.Add(trimmed);
            }
            return lines;
        }

        private static byte[] Write(List<string> lines, PageSize pageSize, PageMargin margin)
        {
            double width = Math.Max(CharWidth, pageSize.Width - margin.Left - margin.Right);
            // Each character is taken as half the font size wide rather than measured with
            // Helvetica's real widths, so wrapped lines can end short of the right margin or run
            // past it.
            int charsPerLine = Math.Max(1, (int)(width / CharWidth));
            int linesPerPage = Math.Max(1, (int)((pageSize.Height - margin.Top - margin.Bottom) / LineHeight));

            var wrapped = new List<string>();
            foreach (string line in lines)
                wrapped.AddRange(Wrap(line, charsPerLine));

            var pages = new List<List<string>>();
            for (int i = 0; i < wrapped.Count; i += linesPerPage)
                pages.Add(wrapped.GetRange(i, Math.Min(linesPerPage, wrapped.Count - i)));
            if (pages.Count == 0)
                pages.Add(new List<string>());

            // objects: 1 catalog, 2 pages, 3 font, then a page and its content for each page
            var objects = new List<string>
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                null,
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
            };
            var kids = new List<string>();
            foreach (List<string> page in pages)
            {
                int pageObject = objects.Count + 1;
                kids.Add($"{pageObject} 0 R");
                string content = Content(page, margin.Left, pageSize.Height - margin.Top - FontSize);
                objects.Add(string.Format(CultureInfo.InvariantCulture, "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {0:0.##} {1:0.##}] /Resources << /Font << /F1 3 0 R >> >> /Contents {2} 0 R >>", pageSize.Width, pageSize.Height, pageObject + 1));
                objects.Add($"<< /Length {Latin1.GetByteCount(content)} >>\nstream\n{content}\nendstream");
            }
            objects[1] = $"<< /Type /Pages /Kids [{string.Join(" ", kids)}] /Count {pages.Count} >>";

            using (var stream = new MemoryStream())
            {
                var offsets = new List<long>();
                WriteText(stream, "%PDF-1.4\n");
                for (int i = 0; i < objects.Count; i++)
                {
                    offsets.Add(stream.Position);
                    WriteText(stream, $"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
                }
                long xref = stream.Position;
                var table = new StringBuilder();
                table.Append($"xref\n0 {objects.Count + 1}\n0000000000 65535 f \n");
                foreach (long offset in offsets)
                    table.Append(offset.ToString("D10", CultureInfo.InvariantCulture)).Append(" 00000 n \n");
                table.Append($"trailer\n<< /Size {objects.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
                WriteText(stream, table.ToString());
                return stream.ToArray();
            }
        }

        private static string Content(List<string> lines, double left, double top)
        {
            var content = new StringBuilder();
            content.Append(string.Format(CultureInfo.InvariantCulture, "BT /F1 {0:0.##} Tf {1:0.##} TL {2:0.##} {3:0.##} Td\n", FontSize, LineHeight, left, top));
            foreach (string line in lines)
                content.Append('(').Append(Escape(line)).Append(") Tj T*\n");
            content.Append("ET");
            return content.ToString();
        }

        private static IEnumerable<string> Wrap(string line, int charsPerLine)
        {
            if (line.Length == 0)
            {
                yield return line;
                yield break;
            }
            int start = 0;
            while (start < line.Length)
            {
                int length = Math.Min(charsPerLine, line.Length - start);
                if (start + length < line.Length)
                {
                    int space = line.LastIndexOf(' ', start + length, length);
                    if (space > start)
                        length = space - start;
                }
                yield return line.Substring(start, length).Trim();
                start += length;
                while (start < line.Length && line[start] == ' ')
                    start++;
            }
        }

        private static string Escape(string text)
        {
            var escaped = new StringBuilder();
            foreach (char c in text)
            {
                // Control characters and anything above 255 become '?' because the text is written
                // as Latin-1 in the standard Helvetica font, so scripts outside Latin-1 are lost,
                // while a WebView would render them.
                if (c == '(' || c == ')' || c == '\\')
                    escaped.Append('\\').Append(c);
                else if (c < 32 || c > 255)
                    escaped.Append('?');
                else
                    escaped.Append(c);
            }
            return escaped.ToString();
        }

        private static readonly Encoding Latin1 = Encoding.GetEncoding("ISO-8859-1");

        private static void WriteText(Stream stream, string text)
        {
            byte[] bytes = Latin1.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
