/*
 * Reads and writes Config rows through a new SugarDao client per call, disposed when the method
 * ends. Update inserts or updates by primary key, and GetConfigValue finds a value by its Key.
 */
using Easy.OPC.UA.Dao;
using Easy.OPC.UA.Entity;
using SQLiteSugar;
using System.Collections.Generic;

namespace Easy.OPC.UA.Manager
{
    public class ConfigManager
    {
        public IList<Config> GetConfigs()
        {
            using (var db = SugarDao.GetInstance())
            {
                return db.Queryable<Config>().ToList();
            }
        }

        public void Update(Config config)
        {
            using (var db = SugarDao.GetInstance())
            {
                db.InsertOrUpdate(config);
            }
        }

        public void Update(List<Config> configs)
        {
            using (var db = SugarDao.GetInstance())
            {
                // Each row is saved separately and no transaction is opened here, so a failure
                // midway leaves the earlier rows saved.
                foreach (Config c in configs)
                {
                    db.InsertOrUpdate(c);
                }
            }
        }

        public string GetConfigValue(string key)
        {
            using (var db = SugarDao.GetInstance())
            {
               // If keys repeat, the first row found wins; with no match the method returns null.
               var config= db.Queryable<Config>().Where(s=>s.Key== key).FirstOrDefault();
                if (config != null)
                    return config.Value;
                else return null;
            }
        }
     
    }
}
