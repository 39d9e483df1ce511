using System;
using System.IO;
using System.Net;
using System.Text;

namespace PublishingManager5
{
    /// <summary>
    /// Talks to the upload server: form posts over HTTP and file uploads over FTP.
    /// </summary>
    public class HeroServerManager
    {
        private Stream _ResponseStream;
        private HeroLog _HeroLog;

        public NetworkCredential FTPNetwokCredential { get; set; }

        /// <summary>
        /// True while the run confirms files rather than uploading them.
        /// </summary>
        public bool ConfirmProcess { get; set; }

        public HeroLog HeroLog
        {
            get
            {
                if (_HeroLog == null)
                {
                    _HeroLog = new HeroLog();
                }
                return _HeroLog;
            }
        }

        /// <summary>
        /// Posts the form data to the url and hands out the answer, read whole so that the
        /// connection is free at once; the stream stays open until CloseWebConnection or the next
        /// request.
        /// </summary>
        public bool TryConnectWebServer(String url, String postData, ref Stream responseStream, out String errorMessage)
        {
            errorMessage = "";
            CloseWebConnection();
            try
            {
                byte[] data = Encoding.UTF8.GetBytes(postData);
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = data.Length;
                using (Stream requestStream = request.GetRequestStream())
                {
                    requestStream.Write(data, 0, data.Length);
                }
                _ResponseStream = new MemoryStream();
                using (WebResponse response = request.GetResponse())
                {
                    response.GetResponseStream().CopyTo(_ResponseStream);
                }
                _ResponseStream.Position = 0;
                responseStream = _ResponseStream;
                return true;
            }
            catch (Exception e)
            {
                errorMessage = e.Message;
                HeroLog.WriteMessage("Server URL", url + " " + e.Message, true);
                return false;
            }
        }

        public void CloseWebConnection()
        {
            if (_ResponseStream != null)
            {
                _ResponseStream.Dispose();
                _ResponseStream = null;
            }
        }

        /// <summary>
        /// Uploads the file to the ftp url. A failure is logged with the file id and the attempt
        /// (description) and returns false.
        /// </summary>
        public bool TryFTPFile(String url, String filePath, String fileId, String description)
        {
            try
            {
                FtpWebRequest request = (FtpWebRequest)WebRequest.Create(url);
                request.Method = WebRequestMethods.Ftp.UploadFile;
                request.Credentials = FTPNetwokCredential;
                request.UseBinary = true;
                byte[] content = File.ReadAllBytes(filePath);
                request.ContentLength = content.Length;
                using (Stream requestStream = request.GetRequestStream())
                {
                    requestStream.Write(content, 0, content.Length);
                }
                using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
                {
                    return response.StatusCode == FtpStatusCode.ClosingData || response.StatusCode == FtpStatusCode.FileActionOK;
                }
            }
            catch (Exception e)
            {
                HeroLog.WriteMessage("FTP " + description, fileId + " " + e.Message, true);
                return false;
            }
        }
    }
}
