/*
 * Drives the upload of content files to a remote server in three steps. First, a user token is
 * obtained once by posting the configured name and password. Second, a per-file token is requested
 * with that user token. Third, the file goes by FTP to an address built from the file token.
 * HeroServerManager does the network work, the token resolvers parse the replies, and HeroLog
 * records results. The user token is cached in UserToken and reused for every file until
 * ResetUserToken clears it. Before a transfer, the local file is checked against the size and UTC
 * time stored in its record.
 */
using System;
using System.IO;
using System.Net;
using System.Collections.Generic;
using PublishingManager5.Tool;
using PublishingManager5.Properties;
using System.Xml.XPath;

namespace PublishingManager5
{
    public class HeroManager
    {
        #region Fields

        private HeroServerManager _ServerManager;

        // Global web and ftp credential
        
        private String _HeroUserName;

        /// <summary>
        /// Trimmed on assignment, so assigning null throws; the trimmed value is what gets posted
        /// as pmid.
        /// </summary>
        public String HeroUserName
        {
            get { return _HeroUserName; }
            set { _HeroUserName = value.Trim(); }
        }
        private String _HeroPassword;

        public String HeroPassword
        {
            get { return _HeroPassword; }
            set { _HeroPassword = value.Trim(); }
        }


        /// <summary>
        /// FTP login used only when ServerManager has no FTP credential yet; a credential set on
        /// ServerManager beforehand takes precedence.
        /// </summary>
        private const String FTPUsername = "transfer";
        private const String FTPPassword = "<FTP_PASSWORD>";
        /// <summary>
        /// Name of the summary file that TryCreateEOT writes beside the manifest.
        /// </summary>
        private const String EOTFileName = "System.eot.txt";


        private String _UserToken;

        /// <summary>
        /// Empty or null means not yet authorized; TryRequestUserToken fills it on a PASS reply and
        /// skips the server entirely while it is set.
        /// </summary>
        public String UserToken
        {
            get { return _UserToken; }
            set
            {
                lock (this)
                {
                    _UserToken = value;
                }
            }
        }

        /// <summary>
        /// Number of FTP attempts per file; attempts are counted from 1 up to and including this
        /// value.
        /// </summary>
        private Int32 _MaxUploadRetry = 10;
        

        // The upload server's addresses are settings, so that a run can point them at another machine.
        public static String FileAuthorizeURL { get { return Settings.Default.FileAuthorizeURL; } }
        private static String UploadUrlBase { get { return Settings.Default.UploadUrlBase; } }
        private static String UserAuthorizeURL { get { return Settings.Default.UserAuthorizeURL; } }

        private ConnectionTokenResolver _UserTokenResolver;

        public HeroServerManager ServerManager
        {
            get
            {
                if (_ServerManager == null)
                {
                    _ServerManager = new HeroServerManager();
                }
                return _ServerManager;
            }
            set {
                _ServerManager = value;
            }
        }

        public Int32 WaitingTime
        {
            get
            {
                return UserTokenResolver.WaitingTime;
            }
        }

        private HeroLog _HeroLog;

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

        private ConfirmLog _ConfirmLog;

        public ConfirmLog ConfirmLog
        {
            get
            {
                if (_ConfirmLog == null)
                {
                    _ConfirmLog = new ConfirmLog();
                }
                return _ConfirmLog;
            }
        }
        
        public int TotalFileSize { get; set; }

        public ConnectionTokenResolver UserTokenResolver
        {
            get 
            {
                if (_UserTokenResolver == null)
                {
                    _UserTokenResolver = new ConnectionTokenResolver();
                }
                return _UserTokenResolver; 
            }            
        }

        #endregion Fields

        #region Authorization

        /// <summary>
        /// First try to connection to web server to get user token
        /// </summary>
        public virtual bool TryRequestUserToken(out string errorMessage)
        {
            errorMessage = "";
            if (!String.IsNullOrEmpty(UserToken))
            {
                return true;
            }

            // Both values are percent-encoded, so a name like "a b&c" is sent as "a%20b%26c" and
            // cannot break the form fields.
            String postData = "pmid=" + EncodeFormValue(HeroUserName) + "&pswd=" + EncodeFormValue(HeroPassword);

            Stream responseStream = null;
            if (ServerManager.TryConnectWebServer(UserAuthorizeURL, postData, ref responseStream,out errorMessage))
            {
                if (UserTokenResolver.TryParse(responseStream))
                {                   
                    this.HeroLog.WriteUserTokenConnectionResult(UserAuthorizeURL, UserTokenResolver.RawData, "");
                    // Only PASS stores the token and returns with the connection left open.
                    // Waiting and any other code fall through to close the connection and return
                    // false with an empty errorMessage; callers can read WaitingTime for that
                    // case.
                    switch (UserTokenResolver.TokenPassFailCode)
                    {
                        case ConnectionCase.Waiting:
                            break;
                        case ConnectionCase.PASS:
                            UserToken = UserTokenResolver.Token;
                            return true;
                    }
                }
                else
                {
                     this.HeroLog.WriteUserTokenConnectionResult(UserAuthorizeURL, UserTokenResolver.RawData, UserTokenResolver.ErrorMessage);
                    errorMessage = UserTokenResolver.ErrorMessage;
                }
            }
            // Also reached when the connection fails, so the connection is closed on every path
            // except PASS.
            ServerManager.CloseWebConnection();
            return false;
        }

        /// <summary>
        /// Connects to the web server to request a file token        
        /// </summary>
        /// <returns></returns>
        public virtual bool TryRequestFileToke(UploadRecord uploadRecord, out string fileToken, out string errorMessage, string overwriteCaption = "")
        {

            // Clears the record's server fields first so that a failed request does not leave
            // values from an earlier attempt.
            uploadRecord.UploadServerAuthorization = "";
            uploadRecord.UploadServerCode = 0;
            fileToken = "";
            errorMessage = "";

            String postData = "token=" + EncodeFormValue(UserToken) + "&fileid=" + EncodeFormValue(uploadRecord.FileId);

            Stream responseStream = null;
            if (ServerManager.TryConnectWebServer(FileAuthorizeURL, postData, ref responseStream, out errorMessage))
            {
                FileTokenResolver fileTokenResolver = new FileTokenResolver();
                if (fileTokenResolver.TryParse(responseStream, out errorMessage))
                {
                    uploadRecord.UploadServerAuthorization = fileTokenResolver.FileToken;
                    // The numeric code is kept on the record; RemoveManager compares this number
                    // with 1 when choosing files to remove.
                    uploadRecord.UploadServerCode = (int)fileTokenResolver.FileTokenCode;
                    uploadRecord.ServerMessage = fileTokenResolver.RawData;
                    switch (fileTokenResolver.FileTokenCode)
                    {
                        case FileTokenCase.PASS:
                            fileToken = fileTokenResolver.FileToken;
                            return true;                        
                        // Returns false without closing the connection or setting
                        // UploadServerMessage, and marks the record StatusConfirmed unless
                        // IsConfirmProcess is set.
                        case FileTokenCase.ReceivedAndProcessed:
                            if (!uploadRecord.IsConfirmProcess)
                            {
                                uploadRecord.FileMessage = "StatusConfirmed";
                            }
                            return false;
                        default:
                            break;
                    }
                }
                // Parse failures and unhandled codes close the connection and copy the resolver's
                // server message to the record.
                ServerManager.CloseWebConnection();
                uploadRecord.UploadServerMessage = fileTokenResolver.ServerMessage;
            }
            return false;
        }

        #endregion

        /// <summary>
        /// Succeeds only after a file token, the local checks in CanUpload and one successful FTP
        /// transfer, in that order. Up to _MaxUploadRetry attempts are made, each labelled like
        /// "3/10". When all attempts fail, the result is false and errorMessage stays as CanUpload
        /// left it, which is empty.
        /// </summary>
        public bool TryUploadFileToHero(UploadRecord uploadRecord, out string errorMessage)
        {
            errorMessage = "";
            Int32 FTPRetry = 1;
            String fileToken = "";

            if (TryRequestFileToke(uploadRecord, out fileToken, out errorMessage))
            {
                if (CanUpload(uploadRecord, out errorMessage))
                {
                    String ftpUploadDefaultURL = UploadUrlBase + "/" + fileToken;

                    if (ServerManager.FTPNetwokCredential == null)
                    {
                        ServerManager.FTPNetwokCredential = new NetworkCredential(FTPUsername, FTPPassword);
                    }

                    while (FTPRetry <= this._MaxUploadRetry)
                    {
                        String description = FTPRetry + "/" + this._MaxUploadRetry;
                        if (ServerManager.TryFTPFile(ftpUploadDefaultURL, uploadRecord.FilePath, uploadRecord.GetFileId(), description))
                        {
                            return true; // still return sucess since content file is published
                        }
                        FTPRetry++;
                    }
                }
                
            }
            return false;
        }


        /// <summary>
        /// Writes one line per record whose GenerateEOTMessage is non-empty into System.eot.txt in
        /// the manifest's folder, replacing any earlier file, then describes that file in
        /// eotRecord. A write failure is logged and returns false with eotRecord still blank. On
        /// success the record carries the manifest revision and the file's local and UTC write date
        /// and time.
        /// </summary>
        public bool TryCreateEOT(out UploadRecord eotRecord, int manifestRevision,List<UploadRecord> records)
        {
            eotRecord = new UploadRecord();
            string eotFileName = Path.Combine(Path.GetDirectoryName(ApplicationParameters.ManifestPath), EOTFileName);
            FileInfo fileInfo = new FileInfo(eotFileName);
            try
            {
                using (TextWriter writer = new StreamWriter(eotFileName))
                {
                    foreach (var record in records)
                    {
                        String eotContent = record.GenerateEOTMessage();
                        if (!String.IsNullOrEmpty(eotContent))
                        {
                            writer.WriteLine(eotContent);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                this.HeroLog.WriteFailedEOT(e.Message);
                return false;
            }

            eotRecord.FileType = "System";
            eotRecord.Revision = manifestRevision;
            eotRecord.HeroUsername = "";
            eotRecord.TagSerial = "";
            eotRecord.FileDate = fileInfo.LastWriteTime.ToString("yyyy-MM-dd");
            eotRecord.FileTime = fileInfo.LastWriteTime.ToString("HH:mm:ss");
            eotRecord.FileUTCDate = fileInfo.LastWriteTimeUtc.ToString("yyyy-MM-dd");
            eotRecord.FileUTCTime = fileInfo.LastWriteTimeUtc.ToString("HH:mm:ss");
            eotRecord.FilePath = eotFileName;
            eotRecord.FileName = EOTFileName;
            Int32 fileInfoSize = 0;
            // The length goes through Int32.TryParse, so a file larger than Int32.MaxValue bytes
            // gets size 0 instead of overflowing.
            Int32.TryParse(fileInfo.Length.ToString(), out fileInfoSize);
            eotRecord.FileSize = fileInfoSize;
            return true;
        }

        /// <summary>
        /// Existence is checked first because IsFileModified reads FileInfo.Length, which throws
        /// for a missing file.
        /// </summary>
        protected bool CanUpload(UploadRecord uploadRecord, out String errorMessage)
        {
            errorMessage = "";
            if (!IsFileExist(uploadRecord, out errorMessage))
            {
                return false;
            }
            else if (IsFileModified(uploadRecord, out errorMessage))
            {
                return false;
            }
            else 
	        {
                return true;
            }
              
        }

        private bool IsFileExist(UploadRecord uploadRecord, out string errorMessage)
        {
            errorMessage = "";
            // check if the file exists 
            if (!File.Exists(uploadRecord.FilePath))
            {
                uploadRecord.ErrorMessage = "File does not exist " + uploadRecord.FilePath;
                errorMessage = "File does not exist " + uploadRecord.FilePath;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true when the file must not be uploaded. Non-system files fail if their byte
        /// size differs from the record. For revisions above 1 with a parsable UTC date and time,
        /// system files pass, and other files fail when the write time differs by more than 10
        /// seconds either way: a recorded 12:00:00 passes against 12:00:08 but fails against
        /// 12:00:11. Revision 1 or an unparsable time skips the time check.
        /// </summary>
        private bool IsFileModified(UploadRecord uploadRecord, out string errorMessage)
        {
            errorMessage = "";

            // check file size should be same with the size recorded in manifest
            FileInfo fileInfo = new FileInfo(uploadRecord.FilePath);
            if (!uploadRecord.IsSystemFile)
            {
                Int64 fileSize = fileInfo.Length;
                if (fileSize != uploadRecord.FileSize)
                {
                    uploadRecord.ErrorMessage = "This file can not be upload since has been modified by another process";
                    errorMessage = "This file can not be upload since has been modified by another process";
                    return true;
                }
            }

            // check time UTC        
            // EOT file and any system file will not have an utc time
            if (uploadRecord.Revision > 1)
            {
                DateTime fileTime = new DateTime();
                String fileUTCDate = uploadRecord.FileUTCDate;
                String fileUTCTime = uploadRecord.FileUTCTime;
                if (DateTime.TryParse(fileUTCDate + " " + fileUTCTime, out fileTime))
                {
                    if (uploadRecord.IsSystemFile)
                    {
                        // this will skip the System.eot.txt and index.html file since these files are not processed by hero
                        return false;
                    }
                    TimeSpan TimeDifference = fileInfo.LastWriteTimeUtc.Subtract(fileTime);
                    double timeDifferenceValue = TimeDifference.TotalSeconds;

                    if (Math.Abs(timeDifferenceValue) > 10) // within 10 seconds
                    {
                        String resultedMessage = "This file can not be upload since manifest time(" + fileUTCDate + " " + fileUTCTime + ") is not identical to file time" + fileInfo.LastWriteTimeUtc.ToString("yyyy-MM-dd HH:mm:ss");
                        this.HeroLog.WriteFailedFile(uploadRecord, resultedMessage);
                        uploadRecord.ErrorMessage = resultedMessage;
                        errorMessage = resultedMessage;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Only forwards the flag to ServerManager.
        /// </summary>
        public void SetComfirmProcess(bool value)
        {
            ServerManager.ConfirmProcess = value;
        }

        /// <summary>
        /// Clearing the token makes the next TryRequestUserToken contact the server again.
        /// </summary>
        public void ResetUserToken()
        {
            UserToken = "";
        }

        /// <summary>
        /// Null or empty becomes an empty string; anything else is escaped with
        /// Uri.EscapeDataString.
        /// </summary>
        private static String EncodeFormValue(String value)
        {
            return String.IsNullOrEmpty(value) ? "" : Uri.EscapeDataString(value);
        }
    }

}
