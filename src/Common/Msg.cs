/*
 * Holds one log message: the time it was recorded, its text and whether it is Info or Error, and
 * formats it as a single tab-separated line for appending to a log.
 */
using System;

namespace Easy.OPC.UA.Common
{
    /// <summary>
    ///  消息实体类
    /// </summary>
    public class Msg
    {
        /// <summary>
        /// 时间记录点
        /// </summary>
        private DateTime datetime;
        /// <summary>
        ///  日志内容
        /// </summary>
        private string text;
        /// <summary>
        /// 日志类型
        /// </summary>
        private MsgType type;

        /// <summary>
        /// 日志初始化
        /// </summary>
        public Msg()
            : this("", MsgType.Error) { }

        /// <summary>
        /// Stamps the message with the local clock at construction. The parameterless constructor
        /// also comes through here, with empty text and the Error type.
        /// </summary>
        public Msg(string text, MsgType type)
            : this(DateTime.Now, text, type) { }

        public Msg(DateTime datetime, string text, MsgType type)
        {
            this.datetime = datetime;
            this.type = type;
            this.text = text;
        }

        public DateTime Datetime
        {
            get { return datetime; }
            set { datetime = value; }
        }

        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        public MsgType Type
        {
            get { return type; }
            set { type = value; }
        }

        /// <summary>
        /// 组合完整的日志信息
        /// </summary>
        /// <returns></returns>
        public string ToString()
        {
            // Gives "yyyy-MM-dd HH:mm:ss", a tab, the text and a newline, so each message takes
            // one line. It is declared without override, so it runs only when the static type is
            // Msg.
            return datetime.ToString("yyyy-MM-dd HH:mm:ss") + "\t" + text + "\n";
        }
    }

}
