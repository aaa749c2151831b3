/*
 * Maps one key/value row of the SQLite config table, with Id as its auto-increment primary key.
 */
using SQLiteSugar;

namespace Easy.OPC.UA.Entity
{
    [SugarTable("config")]
    public class Config
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int? Id { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
