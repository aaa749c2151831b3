using SQLiteSugar;
using System;

namespace Easy.OPC.UA.Entity
{
    [SugarTable("user")]
    public class User
    {
        /// <summary>
        /// Unlike Config.Id, Id is not marked as identity. Password holds the "salt:hash" string
        /// written by UserManager rather than plain text.
        /// </summary>
        [SugarColumn(IsPrimaryKey = true )]
        public int Id { get; set; }
        /// <summary>
        /// 用户名
        /// </summary>
        public String Name { get; set; }
        /// <summary>
        /// 密码
        /// </summary>
        public String Password { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime Created { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public String Mark { get; set; }
    }
}
