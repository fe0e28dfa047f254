using System;
using System.IO;
using System.Net;

namespace SWTOOLS
{
    /// <summary>
    /// An FTP connection to a host ("name", "IP" or "IP:port"); paths are relative to the folder
    /// the user logs in to.
    /// </summary>
    public class FTP
    {
        readonly string Host;
        readonly NetworkCredential Credential;

        public FTP(string Host, string User, string Password)
        {
            this.Host = Host;
            Credential = new NetworkCredential(User, Password);
        }

        FtpWebRequest Request(string RemotePath, string Method)
        {
            FtpWebRequest R = (FtpWebRequest)WebRequest.Create("ftp://" + Host + "/" + RemotePath);
            R.Method = Method;
            R.Credentials = Credential;
            R.UseBinary = true;
            return R;
        }

        /// <summary>
        /// Null on success, else the error (Content is then null).
        /// </summary>
        public Exception DownloadFile(string RemotePath, out byte[] Content)
        {
            Content = null;
            try
            {
                using (WebResponse Response = Request(RemotePath, WebRequestMethods.Ftp.DownloadFile).GetResponse())
                using (MemoryStream MS = new MemoryStream())
                {
                    Response.GetResponseStream().CopyTo(MS);
                    Content = MS.ToArray();
                }
                return null;
            }
            catch (Exception e)
            {
                return e;
            }
        }

        public Exception DeleteFile(string RemotePath)
        {
            try
            {
                Request(RemotePath, WebRequestMethods.Ftp.DeleteFile).GetResponse().Close();
                return null;
            }
            catch (Exception e)
            {
                return e;
            }
        }
    }
}
