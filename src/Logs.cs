/*
 * Writes timestamped messages to one text file per day in a Logs folder under the application's
 * base directory. Both public Write overloads lead to WriteLog, which creates the folder when
 * needed, then appends to the day's file or creates it. WriteLog swallows any exception from that
 * work, so logging does not throw to the caller. The folder path is built on first use and cached
 * in a static field.
 */
using System;
using System.IO;

namespace TaldeRa.BaseCommon
{
    public class Logs
    {
        /// <summary>
        /// Empty means not yet computed; the LogPath getter fills it on first read.
        /// </summary>
        static string logPath = string.Empty;

        private static string LogPath
        {

            get
            {
                if (logPath == string.Empty)
                    logPath = System.AppDomain.CurrentDomain.BaseDirectory + "\\Logs\\";
                return logPath;
            }
        }
        /// <summary>
        /// Shorthand that always saves the message to file.
        /// </summary>
        public static void Write(string extitle)
        {
            Write(extitle, true);
        }
        /// <summary>
        /// 往txt文件写入记录的系统信息,异常信息
        /// </summary>
        /// <param name="extitle">要写入的信息</param>
        /// <param name="isSave">是否保存日志到文件</param>
        public static void Write(string extitle, bool isSave)
        {
            WriteLog(extitle, isSave);
        }

        /// <summary>
        /// 往txt文件写入
        /// </summary>
        /// <param name="message"></param>
        private static void WriteLog(string message, bool IsSave)
        {
            System.IO.StreamWriter sw = null;
            if (IsSave)
            {
                try
                {
                    //创建日志目录       
                    if (!Directory.Exists(LogPath)) Directory.CreateDirectory(LogPath);
                    // One file per calendar day, named _log_ plus the local date in yyyy-MM-dd and
                    // a .log extension.
                    string fJLogFileDirectory = LogPath + "_log_" + DateTime.Now.ToString("yyyy-MM-dd") + ".log";
                    // Each entry is written as a blank line, the time in the current culture's
                    // format, the message on its own line, and another blank line.
                    string newMsg = "日志记录时间:" + DateTime.Now.ToString() + "\r\n日志信息:" + message;
                    if (System.IO.File.Exists(fJLogFileDirectory))
                    {
                        using (sw = System.IO.File.AppendText(fJLogFileDirectory))
                        {
                            sw.WriteLine();
                            sw.WriteLine(newMsg);
                            sw.WriteLine();
                        }
                    }
                    else
                    {
                        // A new file is opened here and left to the finally block to close, which
                        // also flushes it.
                        sw = new StreamWriter(fJLogFileDirectory);
                        sw.WriteLine();
                        sw.WriteLine(newMsg);
                        sw.WriteLine();
                        sw.Flush();
                    }

                }
                catch (Exception)
                {
                }
                finally
                {
                    // Closes the writer in both branches. In the append branch it was already
                    // disposed by using, and closing it again has no effect.
                    if (sw != null)
                        sw.Close();
                    sw = null;
                }
            }
        }
    }

}
