/*
 * Command-line entry point that loads the license file from the executable's folder into the PDF
 * and Word libraries, then dispatches on the first argument to an OperPdf method and returns its
 * integer result as the exit code. Before dispatching, it gives this process its own progress
 * file, which Progress.Write fills in.
 */
using Aspose.Pdf;
using Aspose.Words;
using System;
using System.Diagnostics;
using System.IO;

namespace PubOperate
{
    public class Program
    {
        /// <summary>
        /// 认证证书
        /// </summary>
        /// <returns></returns>
        public static bool License()
        {
            // The license is found beside the executable, not in the current working directory.
            string licPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Aspose.Total.lic");
            try
            {
                // If the PDF license throws, the Words license is never attempted and the method
                // returns false.
                new Aspose.Pdf.License().SetLicense(licPath);
                new Aspose.Words.License().SetLicense(licPath);
                return true;
            }
            catch (Exception ex)
            {
                // DateTime.Today carries no time of day, and the message and stack trace are
                // joined with no separator.
                Console.WriteLine(string.Format("{0}：{1}：{2}{3}", DateTime.Today, "加载证书时", ex.Message, ex.StackTrace));
                return false;
            }
        }

        public static int Main(string[] args)
        {
            // A license failure exits with 0, the same code as an unmatched command.
            if (License() == false)  // 认证证书               
                return 0;            // 证书认证失败时

            if (args.Length > 2)
            {
                // With process id 1234 the progress file is "temp1234" in the temp folder, so
                // concurrent runs write separate files.
                Progress.iniFile = Path.Combine(Path.GetTempPath(), string.Format("temp{0}", Process.GetCurrentProcess().Id));
                // Only the command name is lowercased; the first two commands expect a leading
                // dash and the last two do not.
                string operType = args[0].ToLower();
                OperPdf oper = new OperPdf();
                if (operType == "-newpageaddtxt")
                    return oper.NewPageAddTxt(args[1], args[2], args.Length > 3 ? Int32.Parse(args[3]) : 0, args.Length > 4 ? Int32.Parse(args[4]) : 0);
                // For the last argument, "0" gives false, any other integer gives true, and an
                // absent argument gives true.
                if (args.Length > 4 && operType == "-replacetxt")
                    return oper.replaceTxt(args[1],//SourceFile
                        args[2],//outputFile
                        args[3],//fontfile
                        args[4],//replaceContent
                        args.Length > 5 ? args[5] : "",//source
                        args.Length > 6 ? args[6] : "",//replaceAnyBlank
                        args.Length > 7 ? Int32.Parse(args[7]) != 0 : true//添加默认值true，防止参数个数不够报错
                        );
                if (args.Length > 2 && operType == "pdfdecode")//转码pdf
                    return oper.Decode(args[1], args[2], args.Length > 3 ? args[3] : "", args.Length > 4 ? args[4] : "");
                if (args.Length > 2 && operType == "pdfaddwater")//添加水印
                    return oper.AddWater(args[1],args[2], args.Length > 3 ? args[3] : "");
            }
            return 0;
        }
    }
}
