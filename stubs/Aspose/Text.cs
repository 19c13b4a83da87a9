// Part of the Aspose.Pdf stand-in: finds text on a page. Word boxes come from poppler-utils'
// pdftotext -bbox; a match inside a word gets its share of the word's width.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace Aspose.Pdf.Text
{
    public class TextSearchOptions
    {
        public TextSearchOptions(bool isRegularExpressionUsed) { IsRegularExpressionUsed = isRegularExpressionUsed; }

        public bool IsRegularExpressionUsed { get; set; }
    }

    public class TextFragment
    {
        internal TextFragment(string text, Rectangle rectangle)
        {
            Text = text;
            Rectangle = rectangle;
        }

        public string Text { get; }

        /// <summary>Where the text stands, in page space (y grows upward).</summary>
        public Rectangle Rectangle { get; }
    }

    /// <summary>The fragments found on the last page visited.</summary>
    public class TextFragmentCollection : IEnumerable<TextFragment>
    {
        private readonly List<TextFragment> fragments;

        internal TextFragmentCollection(List<TextFragment> fragments) { this.fragments = fragments; }

        public IEnumerator<TextFragment> GetEnumerator() { return fragments.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class TextFragmentAbsorber
    {
        private static readonly Regex PageTag = new Regex("<page width=\"([0-9.]+)\" height=\"([0-9.]+)\"");
        private static readonly Regex WordTag = new Regex("<word xMin=\"([0-9.]+)\" yMin=\"([0-9.]+)\" xMax=\"([0-9.]+)\" yMax=\"([0-9.]+)\">(.*?)</word>");

        public TextFragmentAbsorber(string phrase, TextSearchOptions textSearchOptions)
        {
            Phrase = phrase;
            TextSearchOptions = textSearchOptions;
            TextFragments = new TextFragmentCollection(new List<TextFragment>());
        }

        public string Phrase { get; }

        public TextSearchOptions TextSearchOptions { get; }

        public TextFragmentCollection TextFragments { get; private set; }

        /// <summary>
        /// Finds the phrase in the page's words, read in order and joined by single blanks.
        /// </summary>
        internal void Visit(Page page)
        {
            string output = PdfToText(page);
            double height = double.Parse(PageTag.Match(output).Groups[2].Value, CultureInfo.InvariantCulture);
            StringBuilder text = new StringBuilder();
            List<double[]> boxes = new List<double[]>();
            foreach (Match word in WordTag.Matches(output))
            {
                double[] box = Enumerable.Range(1, 4).Select(i => double.Parse(word.Groups[i].Value, CultureInfo.InvariantCulture)).ToArray();
                string value = WebUtility.HtmlDecode(word.Groups[5].Value);
                if (text.Length > 0)
                {
                    text.Append(' ');
                    boxes.Add(null);
                }
                for (int i = 0; i < value.Length; i++)
                {
                    // Each character gets an equal slice of its word's width, so a match inside a
                    // word is placed only approximately; Aspose.Pdf measures each glyph's real
                    // position.
                    double share = (box[2] - box[0]) / value.Length;
                    text.Append(value[i]);
                    boxes.Add(new[] { box[0] + share * i, box[1], box[0] + share * (i + 1), box[3] });
                }
            }
            Regex regex = new Regex(TextSearchOptions.IsRegularExpressionUsed ? Phrase : Regex.Escape(Phrase));
            List<TextFragment> fragments = new List<TextFragment>();
            foreach (Match match in regex.Matches(text.ToString()))
            {
                List<double[]> covered = boxes.Skip(match.Index).Take(match.Length).Where(b => b != null).ToList();
                if (covered.Count > 0)
                {
                    fragments.Add(new TextFragment(match.Value, new Rectangle(covered.Min(b => b[0]), height - covered.Max(b => b[3]), covered.Max(b => b[2]), height - covered.Min(b => b[1]))));
                }
            }
            TextFragments = new TextFragmentCollection(fragments);
        }

        private static string PdfToText(Page page)
        {
            return page.Owner.RunPoppler("pdftotext", string.Format("-bbox -enc UTF-8 -f {0} -l {0} {{0}} -", page.Index + 1));
        }
    }
}
