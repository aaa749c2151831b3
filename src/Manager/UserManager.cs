/*
 * Stores users in the user table with passwords kept as "salt:hash" strings built by salted
 * PBKDF2, and checks credentials against them. Add always hashes the password. Update hashes it
 * unless it equals the stored string exactly. Validate and GetUser(name, password) fetch every row
 * with that name and test each one through VerifyPassword. VerifyPassword rehashes the candidate
 * with the stored salt and compares the two full strings.
 */
using Easy.OPC.UA.Dao;
using Easy.OPC.UA.Entity;
using SQLiteSugar;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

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
                // Only the name filter is part of the database query. The password check runs in
                // memory over the fetched rows, so duplicate names are each tried.
                var u = db.Queryable<User>().Where(s => s.Name == user.Name).ToList().FirstOrDefault(s => VerifyPassword(user.Password, s.Password));
                if (u == null) return false;
                return true;
            }
        }

        public User GetUser(string userName,string password)
        {
            using (var db = SugarDao.GetInstance())
            {
                // Returns null when no row with this name accepts the password.
                return db.Queryable<User>().Where(s => s.Name == userName).ToList().FirstOrDefault(s => VerifyPassword(password, s.Password));
            }
        }
        public User GetUser(int id)
        {
            using (var db = SugarDao.GetInstance())
            {
                return db.Queryable<User>().Where(s => s.Id == id).FirstOrDefault();
            }
        }

        public IList<User> GetUsers()
        {
            using (var db = SugarDao.GetInstance())
            {
                return db.Queryable<User>().ToList();
            }
        }

        public void Add(User user)
        {
            if (user == null)
            {
                throw new ArgumentNullException("user");
            }
            // The caller's object is changed in place, so after Add it holds the hash, not the
            // plain password.
            user.Password = HashPassword(user.Password);
            using (var db = SugarDao.GetInstance())
            {
               db.Insert(user,true);                
            }
        }

        public void Update(User user)
        {
            if (user == null)
            {
                throw new ArgumentNullException("user");
            }
            using (var db = SugarDao.GetInstance())
            {
               var stored = db.Queryable<User>().Where(s => s.Id == user.Id).FirstOrDefault();
               // A password equal to the stored string is taken to be the existing hash and kept.
               // Any other value, or a user not yet stored, is hashed. Example: saving back a user
               // read by GetUsers leaves its hash unchanged.
               if (stored == null || stored.Password != user.Password) user.Password = HashPassword(user.Password);
               db.Update(user);                  
            }
        }

        public void Delete(User user)
        {
            if (user == null)
            {
                throw new ArgumentNullException("user");
            }
            using (var db = SugarDao.GetInstance())
            {
                db.Delete(user);
            }
        }

        /// <summary>
        ///  加盐哈希密码 (PBKDF2), 存为 "盐:哈希"
        /// </summary>
        private static string HashPassword(string password, byte[] salt = null)
        {
            if (password == null) return null;
            // A fresh random 16-byte salt unless one is passed. VerifyPassword passes the stored
            // salt so that the same hash is reproduced.
            salt = salt ?? RandomNumberGenerator.GetBytes(16);
            byte[] hash = Rfc2898DeriveBytes.Pbkdf2(password, salt, 100000, HashAlgorithmName.SHA256, 32);
            // With a 16-byte salt and a 32-byte hash, the result is 24 base64 characters, a colon,
            // and 44 more: 69 in all.
            return Convert.ToBase64String(salt) + ":" + Convert.ToBase64String(hash);
        }

        private static bool VerifyPassword(string password, string stored)
        {
            byte[] salt = new byte[16];
            // Only the text before the first colon is decoded. It must be valid base64 that fits
            // the buffer and decodes to exactly 16 bytes, or the check fails.
            if (password == null || stored == null || !Convert.TryFromBase64String(stored.Split(':')[0], salt, out int length) || length != 16) return false;
            // Compares the whole recomputed string with the stored one. FixedTimeEquals returns
            // false at once when the lengths differ.
            return CryptographicOperations.FixedTimeEquals(Encoding.ASCII.GetBytes(HashPassword(password, salt)), Encoding.ASCII.GetBytes(stored));
        }
    }
}
