/*
 * Shared enumerations: encryption key choices, log periods, and the message severity that Msg
 * uses.
 */
namespace Easy.OPC.UA
{
    /// <summary>
    /// 加密密钥枚举类
    /// </summary>
    public enum EncryptionKeyEnum
    {
        KeyA = 0, KeyB = 1
    }
}
namespace Easy.OPC.UA.Common
{
    public enum LogType
    {
        Daily,
        Weekly,
        Monthly,
        Annually
    }

    public enum MsgType
    {
        /// <summary>
        /// Error, not Info, is the type a parameterless Msg gets.
        /// </summary>
        Info,
        Error,
    }
}
