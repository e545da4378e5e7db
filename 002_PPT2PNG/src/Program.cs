/*
 * Converts a PowerPoint file named on the command line into one PNG per slide and reports the
 * outcome through a one-line status file, PPT2PNG/ppt_temp, relative to the working directory.
 * Main checks the arguments, the source file and its extension, then opens the deck through
 * PowerPoint automation. Only then does it clear the target folder and export each slide. Every
 * exit path, caught exceptions included, rewrites the status file with either "success" or a
 * reason, so a caller should read it only after the process ends.
 */
using System;
using Microsoft.Office.Interop.PowerPoint;
using System.IO;

///功能：将指定的ppt、pptx文件转换为png图片
///输入：使用方法 PPT2PNG.exe type data/test.ppt data/test/
///输出：
///      1、成功将ppt、pptx文件中的每一张ppt转成目标目录下的png文件
///      2、成功：在PPT2PNG目录下生成ppt_temp文件为: success
///      3、失败：保存失败的原因到PPT2PNG目录下的ppt_temp文件中

namespace PPT2PNG
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                // The status folder is made first because every later outcome, even a bad argument
                // list, writes into it.
                if (!Directory.Exists("PPT2PNG"))
                {
                    Directory.CreateDirectory("PPT2PNG");
                }

                //删除传递数据的缓冲文件
                if (File.Exists("PPT2PNG/ppt_temp"))
                {
                    // Removing the old status up front means a run that stops before any write
                    // leaves no file, rather than a stale "success" from an earlier run.
                    File.Delete("PPT2PNG/ppt_temp");
                }

                //判断参数信息是否为空
                if (args == null)
                {
                    // FileMode.Create truncates an existing file, so the status file holds only
                    // this run's single line.
                    FileStream fs = new FileStream("PPT2PNG/ppt_temp", FileMode.Create);
                    string str = "args is  null";
                    //开始写入
                    StreamWriter sw = new StreamWriter(fs);
                    sw.WriteLine(str);
                    //清空缓冲区
                    sw.Close();
                    //关闭流
                    fs.Close();
                    return;
                }

                //判断输入参数个数是否为3，若不为3则退出
                if (args.Length != 3)
                {
                    FileStream fs = new FileStream("PPT2PNG/ppt_temp", FileMode.Create);
                    string str = "args length is not 3";
                    //开始写入
                    StreamWriter sw = new StreamWriter(fs);
                    sw.WriteLine(str);
                    //清空缓冲区
                    sw.Close();
                    //关闭流
                    fs.Close();
                    return;
                }

                // Only the count of three arguments matters for the first one (the type); its value
                // is not used.
                string srcFilePathName = args[1];
                string dstDir = args[2];
                if (!File.Exists(srcFilePathName))
                {
                    FileStream fs = new FileStream("PPT2PNG/ppt_temp", FileMode.Create);
                    string str = "file not exist";
                    //开始写入
                    StreamWriter sw = new StreamWriter(fs);
                    sw.WriteLine(str);
                    //清空缓冲区
                    sw.Close();
                    //关闭流
                    fs.Close();
                    return;
                }
                // Lowercasing makes the check case-insensitive, so "Deck.PPTX" passes. A name with
                // no extension yields an empty string and is rejected.
                string ext = Path.GetExtension(srcFilePathName).ToLower();
                if (ext != ".ppt" && ext != ".pptx")
                {
                    FileStream fs = new FileStream("PPT2PNG/ppt_temp", FileMode.Create);
                    string str = "file type not supported";
                    //开始写入
                    StreamWriter sw = new StreamWriter(fs);
                    sw.WriteLine(str);
                    //清空缓冲区
                    sw.Close();
                    //关闭流
                    fs.Close();
                    return;
                }
                ApplicationClass pptApp = new ApplicationClass();
                // The three flags are ReadOnly, Untitled and WithWindow in that order, so the deck
                // opens editable, keeps its file name and shows no window.
                Presentation pptPres = pptApp.Presentations.Open(srcFilePathName, Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoFalse);
                if (pptPres == null)
                {
                    FileStream fs = new FileStream("PPT2PNG/ppt_temp", FileMode.Create);
                    string str = "ppt file open failed";
                    //开始写入
                    StreamWriter sw = new StreamWriter(fs);
                    sw.WriteLine(str);
                    //清空缓冲区
                    sw.Close();
                    //关闭流
                    fs.Close();
                    return;
                }
                string dstFileName = Path.GetFileNameWithoutExtension(srcFilePathName);
                // This check runs before the output folder is touched, so an empty deck leaves any
                // earlier output in place.
                if (pptPres.Slides.Count == 0)
                {
                    FileStream fs = new FileStream("PPT2PNG/ppt_temp", FileMode.Create);
                    string str = "empty content";
                    //开始写入
                    StreamWriter sw = new StreamWriter(fs);
                    sw.WriteLine(str);
                    //清空缓冲区
                    sw.Close();
                    //关闭流
                    fs.Close();
                    return;
                }

                //删除已存在的输出目录
                if (Directory.Exists(dstDir))
                {
                    // The recursive delete removes everything already in the target folder,
                    // unrelated files included. It runs only after all the checks above have
                    // passed.
                    Directory.Delete(dstDir, true);
                }

                //创建本地目录
                Directory.CreateDirectory(dstDir);
                // Slides are indexed from 1 through Count inclusive.
                for (int i = 1; i <= pptPres.Slides.Count; i++)
                {
                    // D3 zero-pads the index, so slide 7 of "talk.pptx" becomes talk007.png. Past
                    // 999 the number simply grows to four digits.
                    Console.WriteLine(dstDir + "/" + dstFileName + i.ToString("D3") + ".png");
                    pptPres.Slides[i].Export(dstDir + "/" + dstFileName + i.ToString("D3") + ".png", "png", 0, 0);
                }

                //文件转换成功
                FileStream fs1 = new FileStream("PPT2PNG/ppt_temp", FileMode.Create);
                string str1 = "success";
                //开始写入
                StreamWriter sw1 = new StreamWriter(fs1);
                sw1.WriteLine(str1);
                //清空缓冲区
                sw1.Close();
                //关闭流
                fs1.Close();

            }
            catch (Exception e)
            {
                // This catches failures from PowerPoint automation and from file system calls
                // alike. If writing the status file here fails too, that second exception escapes
                // Main.
                Console.WriteLine("异常出错： " + e.Message);
                FileStream fs = new FileStream("PPT2PNG/ppt_temp", FileMode.Create);
                // The error text holds the source path, the target folder (when given) and the
                // exception message on separate lines.
                string str = "error: " + (args != null && args.Length == 3 ? args[1] + "\n " + args[2] : "") + "\n" + e.Message;
                //开始写入
                StreamWriter sw = new StreamWriter(fs);
                sw.WriteLine(str);
                //清空缓冲区
                sw.Close();
                //关闭流
                fs.Close();
            }
        }
    }
}
