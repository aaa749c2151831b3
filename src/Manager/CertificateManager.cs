/*
 * Manages certificate files in a trust folder. Its path may contain the %CommonApplicationData%
 * token, which is replaced with the machine's common application data folder. GetCertificates
 * creates the folder if it is missing and lists its .der files as certificates that keep their
 * file paths. ImportCert copies a file in, and Delete removes a file either by certificate or by
 * file name.
 */
using Easy.OPC.UA.Entity;
using System;
using System.Collections.Generic;
using System.IO;

namespace Easy.OPC.UA.Manager
{
    /// <summary>
    /// 证书管理器
    /// </summary>
    public class CertificateManager
    {
        private string trustCertPath;
        /// <summary>
        /// 构造证书管理器
        /// </summary>
        public CertificateManager(string path)
        {
            trustCertPath = path;
            trustCertPath = trustCertPath.Replace("%CommonApplicationData%", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
        }


        public IList<EasyOPCX509Certificate> GetCertificates()
        {
            IList<EasyOPCX509Certificate> certificates = new List<EasyOPCX509Certificate>();

            if (!Directory.Exists(trustCertPath))
            {
                Directory.CreateDirectory(trustCertPath);
            }

            DirectoryInfo di = new DirectoryInfo(trustCertPath);

            foreach (FileInfo f in di.GetFiles())
            {
                // Matches ".der" anywhere in the name, not only as the extension. A matched file
                // that cannot be read as a certificate makes the constructor throw, which ends the
                // whole listing.
                if (f.Name.LastIndexOf(".der") != -1)
                {
                    EasyOPCX509Certificate cert = new EasyOPCX509Certificate(f);                    
                    certificates.Add(cert);
                }
            }
            return certificates;
        }

        /// <summary>
        /// 导入证书
        /// </summary>
        public void ImportCert(string fileName, string newFileName)
        {
            // The destination gets the same token replacement but is not tied to trustCertPath. An
            // existing file of that name is overwritten.
            newFileName = newFileName.Replace("%CommonApplicationData%", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
            File.Copy(fileName, newFileName, true);
        }

        public void Delete(EasyOPCX509Certificate cert)
        {
            System.IO.File.Delete(cert.FullFileName);           
        }

        public void Delete(string certFileName)
        {
            // The bare file name is resolved against the trust folder.
            File.Delete(Path.Combine(trustCertPath, certFileName));
        }
    }
}
