/*
 * Loads a certificate from a file and keeps that file's full path and name, so a listed
 * certificate can later be deleted from disk.
 */
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace Easy.OPC.UA.Entity
{
    public class EasyOPCX509Certificate : X509Certificate
    {
        public string FullFileName { get;set; }
        public string FileName { get; set; }

        public EasyOPCX509Certificate(FileInfo file):base(file.FullName)
        {
            this.FullFileName = file.FullName;           
            this.FileName = file.Name;

        }
    }
}
