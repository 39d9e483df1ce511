using System.IO;

namespace PublishingManager5
{
    /// <summary>
    /// Reads what a file's path tells of the file.
    /// </summary>
    public class FileInformationParser
    {
        private string _FilePath;

        public FileInformationParser(string filePath)
        {
            _FilePath = filePath;
        }

        /// <summary>
        /// The extension without its dot: "a\report.pdf" gives "pdf", and a name without one gives "".
        /// </summary>
        public string FileExtension
        {
            get { return Path.GetExtension(_FilePath).TrimStart('.'); }
        }
    }
}
