/*
 * Reads a small INI-style status file named on the command line and prints one value from it. Main
 * picks a mode from the first argument, loads the file named by the second through GetText, and
 * then asks HasSection and ReadValue about the loaded text. Section headers are found by one
 * bracket pattern, and names are compared case-insensitively. Any read failure is written to the
 * console and becomes empty text, so lookups then return "" rather than throwing.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace ReadData
{
    class Program
    {
        static string GetText(string file)
        {
            try
            {
                string data = "";
                using (FileStream fs = new FileStream(file, FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite))
                {
                    // A zero-length file skips the reader entirely and leaves data as "".
                    if (fs.Length > 0)
                    {
                        using (StreamReader sr = new StreamReader(fs, new UTF8Encoding(false)))
                        {
                            data = sr.ReadToEnd();
                            sr.Close();
                            sr.Dispose();
                        }
                    }
                    fs.Close();
                    fs.Dispose();
                }
                return data;
            }
            catch (Exception ex)
            {
                // Writes the exception message and stack trace to the console; the caller receives
                // "" and cannot tell a failure from an empty file.
                Console.Write("读内容时发生错误：{0}，跟踪所得为：{1}", ex.Message, ex.StackTrace);
                return "";
            }
        }

        public static bool HasSection(string text, string section)
        {
            if (!string.IsNullOrEmpty(section) && !string.IsNullOrEmpty(text))
            {
                // A header is "[name]" with optional spaces inside the brackets; the name itself
                // may contain no brackets or whitespace, so "[my section]" never matches.
                Regex reg = new Regex(@"\[\s*(?'section'[^\[\]\s]+)\s*\]");
                MatchCollection mc = reg.Matches(text);
                if (mc.Count > 0)
                {
                    foreach (Match match in mc)
                    {
                        if (match.Groups["section"].Value.ToLower() == section.ToLower())
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        static void Main(string[] args)
        {
            // args[0] selects the mode and args[1] is the file path; both must be supplied.
            string text = GetText(args[1]);
            string comments = "";
            if (args[0] == "status")
            {
                if (HasSection(text, "error"))
                {
                    // Output is "0|" plus the error message when an [error] section exists,
                    // otherwise "1|" plus the progress value, e.g. "1|50".
                    Console.Write("0|" + ReadValue(text, "message", "error", ref comments));
                }
                else
                {
                    Console.Write("1|" + ReadValue(text, "progress", "progress", ref comments));
                }
            }
            else if (args[0] == "outfile")
            {
                // A missing filecount key yields "", which is not "0", so the first file entry is
                // printed instead of "empty".
                if (ReadValue(text, "filecount", "outputfiles", ref comments) == "0")
                {
                    Console.Write("empty");
                }
                else
                {
                    Console.Write(ReadValue(text, "file_0", "outputfiles", ref comments));
                }
            }
        }

        public static string ReadValue(string text, string key,string section,ref string comments)
        {
            string sectionText = "";
            // With no section name or no text, the whole text is scanned as one section.
            if (string.IsNullOrEmpty(section) || string.IsNullOrEmpty(text))
            {
                sectionText = text;
            }
            else
            {
                Regex reg = new Regex(@"\[\s*(?'section'[^\[\]\s]+)\s*\]");
                
                MatchCollection mc = reg.Matches(text);
                if (mc.Count <= 0)
                {
                    return "";
                }
                Match header = null, next = null;
                // The section runs from the matching header to the next header with a different
                // name; a repeat of the same header right after it moves the start to that later
                // header.
                foreach (Match match in mc)
                {
                    if (match.Groups["section"].Value.ToLower() == section.ToLower())
                    {
                        header = match;
                    }
                    else if (header != null)
                    {
                        next = match;
                        break;
                    }
                }
                if (header == null)
                {
                    return "";
                }
                // For "[progress]\r\nprogress=50\r\n[error]", the slice is "\r\nprogress=50\r\n",
                // between the two headers.
                sectionText = text.Substring(header.Index + header.Length, (next != null ? next.Index : text.Length) - header.Index - header.Length);
            }

            // Only "\r\n" separates lines, so a file using bare "\n" is read as one long line.
            string[] lines = sectionText.Split(new string[]{ "\r\n"},StringSplitOptions.None);
            foreach (string line in lines)
            {
                if (string.IsNullOrEmpty(line) || line == "\r\n" || line.Contains("["))
                {
                    continue;
                }
                string row = line;
                if (line.Contains(";"))
                {
                    // Text after the first ';' is stored in comments, and text after a second ';'
                    // is dropped.
                    string[] rowParts = line.Split(';');
                    if (rowParts.Length > 1)
                    {
                        comments = rowParts[1].Trim();
                    }
                    row = rowParts[0];
                }
                // Only the text between the first and second '=' becomes the value, and it is not
                // trimmed: "progress = 50" returns " 50".
                string[] pair = row.Split('=');
                string rowKey = pair[0];

                string value = "";
                if (pair.Length > 1) value = pair[1];
                if (key.ToLower().Trim() == rowKey.ToLower().Trim())
                {
                    return value;
                }

            }
            return "";
        }
    }
}
