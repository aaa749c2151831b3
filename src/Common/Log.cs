/*
 * Writes each info message, formatted by Msg, to the console and appends it to today's
 * yyyy-MM-dd.log in the program's log folder, creating that folder when it is missing.
 */
using System;
using System.IO;

namespace Easy.OPC.UA.Common
{
    /// <summary>
    /// 日志: 写到控制台, 并追加到程序目录下 log 文件夹中的当天文件 (LogType.Daily)
    /// </summary>
    public class Log
    {
        public void Info(string text)
        {
            string line = new Msg(text, MsgType.Info).ToString();
            Console.Write(line);
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log");
            Directory.CreateDirectory(folder);
            File.AppendAllText(Path.Combine(folder, DateTime.Now.ToString("yyyy-MM-dd") + ".log"), line);
        }
    }
}
