/*
 * Parses the upload server's answer to a file request into a code, a token and a server message,
 * which callers read once TryParse returns. TryParse first resets these to FAIL and empty strings,
 * so a failed parse never exposes values from an earlier answer. The raw text is kept in RawData
 * so that it can be quoted in error messages.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;

namespace PublishingManager5
{
    /// <summary>
    /// Reads the upload server's answer to a file request:
    /// &lt;FileToken&gt;&lt;Code&gt;PASS|ReceivedAndProcessed|Received|FAIL&lt;/Code&gt;&lt;Token/&gt;&lt;Message/&gt;&lt;/FileToken&gt;
    /// </summary>
    public class FileTokenResolver
    {
        public string RawData { get; private set; }

        public string FileToken { get; private set; }

        public FileTokenCase FileTokenCode { get; private set; }

        public string ServerMessage { get; private set; }

        /// <summary>
        /// True when the answer was read and is not a refusal; otherwise false with the reason.
        /// </summary>
        public bool TryParse(Stream stream, out string errorMessage)
        {
            errorMessage = "";
            FileToken = "";
            ServerMessage = "";
            FileTokenCode = FileTokenCase.FAIL;
            try
            {
                RawData = new StreamReader(stream).ReadToEnd();
                XPathNavigator navigator = new XPathDocument(new StringReader(RawData)).CreateNavigator();
                FileTokenCase code;
                // Enum.TryParse accepts names or numbers, so a Code of "1" also gives
                // ReceivedAndProcessed. Other text is reported as an unknown response, with the
                // whole raw answer.
                if (!Enum.TryParse(ConnectionTokenResolver.ReadValue(navigator, "/FileToken/Code"), out code))
                {
                    errorMessage = "Unknown server response " + RawData;
                    return false;
                }
                FileTokenCode = code;
                FileToken = ConnectionTokenResolver.ReadValue(navigator, "/FileToken/Token");
                ServerMessage = ConnectionTokenResolver.ReadValue(navigator, "/FileToken/Message");
                // Token and message are stored before this check, so a refusal still exposes them.
                // Received and ReceivedAndProcessed both return true.
                if (code == FileTokenCase.FAIL)
                {
                    errorMessage = ServerMessage;
                    return false;
                }
                return true;
            }
            catch (XmlException e)
            {
                // Only malformed XML is caught here, and a failure while reading the stream
                // reaches the caller.
                errorMessage = "Unknown server response " + e.Message;
                return false;
            }
        }
    }
}
