using System;
using System.IO;

namespace PublishingManager5
{
    /// <summary>
    /// One file line of the manifest, '|'-separated like the header lines:
    /// Action|FileType|FilePath|DisplayName|MailTo|FileSize|FileDate|FileTime|FileUTCDate|FileUTCTime|TagSerial
    /// Action is Hero, Email or Ignore (empty takes the manifest's Destination); FileType "System"
    /// marks a system file; MailTo may be empty.
    /// </summary>
    public class UploadRecord
    {
        private const int FieldCount = 11;

        #region Manifest fields

        public UploadAction Action { get; set; }

        public string FileType { get; set; }

        public string FilePath { get; set; }

        public string FileName { get; set; }

        public string DisplayName { get; set; }

        public string MailTo { get; set; }

        public int FileSize { get; set; }

        public string FileDate { get; set; }

        public string FileTime { get; set; }

        public string FileUTCDate { get; set; }

        public string FileUTCTime { get; set; }

        public string TagSerial { get; set; }

        public int Revision { get; set; }

        public string HeroUsername { get; set; }

        #endregion

        #region Upload results

        /// <summary>
        /// File token that the upload server issued for this file.
        /// </summary>
        public string UploadServerAuthorization { get; set; }

        /// <summary>
        /// The server's FileTokenCase as a number; 1 means received and processed.
        /// </summary>
        public int UploadServerCode { get; set; }

        public string ServerMessage { get; set; }

        public string UploadServerMessage { get; set; }

        public string FileMessage { get; set; }

        public string ErrorMessage { get; set; }

        /// <summary>
        /// True while the run asks the server to confirm this file.
        /// </summary>
        public bool IsConfirmProcess { get; set; }

        #endregion

        #region Derived

        public bool IsSystemFile
        {
            get { return string.Equals(FileType, "System", StringComparison.OrdinalIgnoreCase); }
        }

        public bool IsHero
        {
            get { return Action == UploadAction.Hero; }
        }

        public bool CanEmail
        {
            get { return !string.IsNullOrEmpty(MailTo); }
        }

        public string PhysicalFileName
        {
            get { return Path.GetFileName(FilePath); }
        }

        public string FileId
        {
            get { return GetFileId(); }
        }

        public FileInformationParser FileInformationParser
        {
            get { return new FileInformationParser(FilePath); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Fills the record from a manifest line. A malformed line throws an exception that names
        /// what is wrong.
        /// </summary>
        public void Parse(string line, string destination, int revision, string userName)
        {
            string[] fields = line.Split('|');
            if (fields.Length != FieldCount)
            {
                throw new FormatException("Manifest line has " + fields.Length + " fields, " + FieldCount + " expected: " + line);
            }
            string actionText = fields[0].Trim().Length == 0 ? destination : fields[0].Trim();
            UploadAction action;
            if (!Enum.TryParse(actionText, out action))
            {
                throw new FormatException("Unknown action '" + actionText + "' in manifest line: " + line);
            }
            int fileSize;
            if (!int.TryParse(fields[5].Trim(), out fileSize))
            {
                throw new FormatException("Invalid file size '" + fields[5] + "' in manifest line: " + line);
            }
            Action = action;
            FileType = fields[1].Trim();
            FilePath = fields[2].Trim();
            FileName = Path.GetFileName(FilePath);
            DisplayName = fields[3].Trim();
            MailTo = fields[4].Trim();
            FileSize = fileSize;
            FileDate = fields[6].Trim();
            FileTime = fields[7].Trim();
            FileUTCDate = fields[8].Trim();
            FileUTCTime = fields[9].Trim();
            TagSerial = fields[10].Trim();
            Revision = revision;
            HeroUsername = userName;
        }

        /// <summary>
        /// Moves the file's path into the given folder, keeping its name.
        /// </summary>
        public void UpdateFilePath(string folder)
        {
            FilePath = Path.Combine(folder, Path.GetFileName(FilePath));
        }

        /// <summary>
        /// The id under which the upload server knows this file: user, revision and file name.
        /// </summary>
        public string GetFileId()
        {
            return HeroUsername + "/" + Revision + "/" + FileName;
        }

        /// <summary>
        /// The EOT file's line for this file, or "" when the file got no file token.
        /// </summary>
        public string GenerateEOTMessage()
        {
            if (string.IsNullOrEmpty(UploadServerAuthorization))
            {
                return "";
            }
            return FileId + "|" + UploadServerAuthorization + "|" + FileSize + "|" + TagSerial;
        }

        public string GetExtensionFilePath(string extension)
        {
            return FilePath + extension;
        }

        public bool IsExtensionFileExist(string extension)
        {
            return File.Exists(GetExtensionFilePath(extension));
        }

        #endregion
    }
}
