using System.Runtime.InteropServices;

namespace PubOperate
{
    /// <summary> 输出处理进度数据 </summary>
    class Progress
    {
        [DllImport("kernel32", EntryPoint = "WritePrivateProfileString")]//返回0表示失败，非0为成功。
        //Windows API
        private static extern int WritePrivateProfileString(string lpApplicationName, string lpKeyName, string lpString, string lpFileName);
        /// <summary>
        /// This stays null until Main sets it, and progress writes are skipped until then.
        /// </summary>
        public static string iniFile;
        /// <summary> 写入处理进度信息 </summary>
        /// <param name="val">传入处理数的百分比</param>
        /// <param name="Total">总数</param>
        public static void WriteProgress(int val, int Total)
        {
            // Integer division truncates the percentage; for example, 2 of 3 gives 66. A Total of
            // 0 throws DivideByZeroException.
            int pos = val * 100 / Total;
            Progress.Write("progress", "progress", pos.ToString());
        }
        /// <summary> 写入Write处理进度信息 </summary>
        /// <param name="section">字段值</param>
        /// <param name="key">键值</param>
        /// <param name="value">键内容</param>
        public static void Write(string section, string key, string value)
        {
            if (iniFile == null)
                return;
            // The API's return value is ignored, so a failed write goes unreported.
            WritePrivateProfileString(section, key, value, iniFile);
        }
    }
}
