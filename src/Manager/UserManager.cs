using Easy.OPC.UA.Dao;
using Easy.OPC.UA.Entity;
using SQLiteSugar;
using System;
using System.Collections.Generic;

namespace Easy.OPC.UA.Manager
{
  public  class UserManager
    {       

        /// <summary>
        ///  验证用户
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public bool Validate(User user)
        {
            if (user == null)
            {
                throw new ArgumentNullException("user");
            }
            using (var db = SugarDao.GetInstance())
            {
                var u = db.Queryable<User>().Where(s => s.Name == user.Name).Where(s=>s.Password==user.Password).FirstOrDefault();
                if (u == null) return false;
                return true;
            }
        }

        public User GetUser(string userName,string password)
        {
            using (var db = SugarDao.GetInstance())
            {
                var u = db.Queryable<User>().Where(s => s.Name == userName).Where(s => s.Password == password).FirstOrDefault();
                return u;
            }
        }
        public User GetUser(int id)
        {
            using (var db = SugarDao.GetInstance())
            {
                var u = db.Queryable<User>().Where(s => s.Id == id).FirstOrDefault();
                return u;
            }
        }

        public IList<User> GetUsers()
        {
            using (var db = SugarDao.GetInstance())
            {
                var u = db.Queryable<User>().ToList();
                return u;
            }
        }

        public void Add(User user)
        {
            if (user == null)
            {
                throw new ArgumentNullException("user");
            }
            using (var db = SugarDao.GetInstance())
            {
               var u= db.Insert(user,true);                
            }
        }

        public void Update(User u)
        {
            if (u == null)
            {
                throw new ArgumentNullException("user");
            }
            using (var db = SugarDao.GetInstance())
            {
               db.Update(u);                  
            }
        }

        public void Delete(User u)
        {
            if (u == null)
            {
                throw new ArgumentNullException("user");
            }
            using (var db = SugarDao.GetInstance())
            {
                db.Delete(u);
            }
        }
    }
}
