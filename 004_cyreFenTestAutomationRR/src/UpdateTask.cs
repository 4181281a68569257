/*
 * A small FTP client that downloads update files from a fixed server and directory with stored
 * user and password credentials. Download streams one remote file to a local path.
 * DownloadAndRunNewVersion uses it to fetch the setup file. NewVersionDetected fetches the version
 * file and compares it with OriginalVersion, recording NewVersion when the server's version is
 * higher.
 */
using System;
using System.Net;
using System.IO;

namespace cyreFen.Test.Automation.RR
{
   internal class UpdateTask
    {

        /// <summary>
        /// The credential argument becomes the password and uID becomes the user name in
        /// NetworkCredential.
        /// </summary>
        public UpdateTask(string origVersion, string credential, string uID)
        {
            OriginalVersion = origVersion;
            Credential = credential;
            UID = uID;
        }
        public void Download(string uri, string filename)
        {
            FtpWebRequest request =(FtpWebRequest) WebRequest.Create(uri);
            request.Credentials = new NetworkCredential(UID, Credential);

            request.Method = WebRequestMethods.Ftp.DownloadFile;
            
            
            using (FtpWebResponse response =(FtpWebResponse) request.GetResponse())
            using (Stream responseStream = response.GetResponseStream())
            using (Stream fileStream = File.Create(filename))
            {
                long length = response.ContentLength;
                int bufferSize = 2048;
                int readCount;
                byte[] buffer = new byte[bufferSize];

                // Copies in chunks of up to 2048 bytes until Read returns 0 at the end of the
                // stream. An existing local file is replaced because of File.Create.
                readCount = responseStream.Read(buffer, 0, bufferSize);
                while (readCount > 0)
                {
                    fileStream.Write(buffer, 0, readCount);
                    readCount = responseStream.Read(buffer, 0, bufferSize);
                }

                responseStream.Close();
                fileStream.Close();
                response.Close();
            }
        }

        public void DownloadAndRunNewVersion(string path)
        {
            // Builds the URL by plain concatenation, so Directory must begin and end with '/'. It
            // only downloads the file to path and does not start it.
            Download(FTPServer+ Directory + SetupFileName, path);
        }

        /// <summary>
        /// check if a new version is available
        /// </summary>
        public  bool NewVersionDetected()
        {
           
                // The version file is written to version.txt relative to the current working
                // directory, replacing any earlier copy.
                Download(FTPServer + Directory + VersionFileName, "version.txt");
                FileStream fs = File.Open("version.txt", FileMode.Open);
                StreamReader r = new StreamReader(fs);
                string versonOnServer = r.ReadToEnd().Trim();
                r.Close();
                // Both strings must parse as System.Version; an empty or malformed OriginalVersion
                // makes the constructor throw. For example, server "1.3" against original "1.2.5"
                // compares minor 3 > 2, so this returns true and NewVersion becomes "1.3".
                if (new Version(versonOnServer).CompareTo(new Version(OriginalVersion)) > 0)
                {
                    NewVersion = versonOnServer;
                    return true;
                }
                else return false;
           

        }

        public string OriginalVersion { get; set; }
        public string Credential { get; set; }
        public string UID { get; set; }
        public string NewVersion { get; private set; }

        #region Directory and FTP Server settings
        /// <summary>
        /// These public fields are joined directly into the FTP URLs by the download methods.
        /// </summary>
        public string FTPServer = "ftp://updates.example";
        public string Directory = "/upload/";
        public string VersionFileName = "version.txt";
        public string SetupFileName = "cyreFen.Management.Automation.msi";
        #endregion
    }

  

}
