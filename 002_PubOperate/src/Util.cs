/*
 * Static helpers for the process: one forces a garbage collection and trims the working set, two
 * delete a file or a folder while ignoring any error, and one builds a map from lowercase font
 * family name to .ttf path. The map is built by reading the machine's registered fonts from the
 * registry and loading each file to learn its family name.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using Microsoft.Win32; 
using System.Drawing.Text;

namespace PubOperate
{
    class Util
    {
        /// <summary>
        /// Passing -1 as both the minimum and the maximum size asks Windows to trim the process
        /// working set.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "SetProcessWorkingSetSize", SetLastError = true, CharSet = CharSet.Ansi)]
        public static extern int SetProcessWorkingSetSize(IntPtr process, IntPtr minSize, IntPtr maxSize);
        /// <summary> memory Dispose. </summary>
        /// <param name="objClass"></param>
        public static void memoryDispose(Object objClass = null)
        {
            GC.Collect();
            if (objClass != null)
                GC.SuppressFinalize(objClass);
            // The kernel32 call is made only on NT-family platforms.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                SetProcessWorkingSetSize(Process.GetCurrentProcess().Handle, new IntPtr(-1), new IntPtr(-1));
        }
        /// <summary> 删除指定文件夹 </summary>
        /// <param name="folderName">文件夹</param>
        public static void DeleteFolder(string folderName)
        {
            // Failures are swallowed, so callers cannot tell whether the folder was removed.
            try
            {
                if (Directory.Exists(folderName))
                    Directory.Delete(folderName, true);
            }
            catch
            { }
        }
        /// <summary> 删除指定文件 </summary>
        /// <param name="file">文件</param>
        public static void DeleteFile(string file)
        {
            try
            {
                if (File.Exists(file))
                    File.Delete(file);
            }
            catch
            { }
        }
        /// <summary> 读取字体文件 </summary>
        public static Dictionary<string, string> GetFontList()
        {
            Dictionary<string, string> fontNameList = new Dictionary<string, string>();
            RegistryKey fontsKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Fonts", false);
            string[] valueNames = fontsKey.GetValueNames();
            // For example, C:\Windows\System32 gives C:\Windows\Fonts; registry values holding a
            // rooted path override this folder in Path.Combine.
            string fontDir = Path.Combine(Directory.GetParent(Environment.GetFolderPath(Environment.SpecialFolder.System)).FullName, "Fonts");
            foreach (string valueName in valueNames)
            {
                string fontFileName = fontsKey.GetValue(valueName).ToString();
                string fontFile = Path.Combine(fontDir, fontFileName);
                // .ttc and .otf entries, and files that no longer exist, are skipped.
                if (Path.GetExtension(fontFile).Equals(".ttf", StringComparison.InvariantCultureIgnoreCase) && File.Exists(fontFile))
                {
                    // A fresh collection per file makes Families[0] the family of this file alone.
                    PrivateFontCollection privateFonts = new PrivateFontCollection();
                    try
                    {
                        privateFonts.AddFontFile(fontFile);
                        string key = privateFonts.Families[0].Name.ToLower();
                        // The first file seen for a family wins, so when regular and bold files
                        // both report "arial", only the earlier registry entry is kept.
                        if (!fontNameList.ContainsKey(key))
                            fontNameList[key] = fontFile;  
                    }
                    catch { }
                    finally { privateFonts.Dispose(); }
                }
            }
            fontsKey.Close();
            return fontNameList;
        }
    }
}
