/*
 * Parses the upload server's XML answer to a user token request into a code, a token, a waiting
 * time and a message. TryParse first resets every property, then reads the whole stream and loads
 * it into an XPath document. It reads each field through ReadValue, which gives a trimmed value,
 * or "" when the node is missing. It returns false with ErrorMessage set for an unrecognised code,
 * a FAIL answer or malformed XML.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;

namespace PublishingManager5
{
    /// <summary>
    /// Reads the upload server's answer to a user token request:
    /// &lt;UserToken&gt;&lt;Code&gt;PASS|Waiting|FAIL&lt;/Code&gt;&lt;Token/&gt;&lt;WaitingTime/&gt;&lt;Message/&gt;&lt;/UserToken&gt;
    /// </summary>
    public class ConnectionTokenResolver
    {
        public string RawData { get; private set; }

        public ConnectionCase TokenPassFailCode { get; private set; }

        public string Token { get; private set; }

        public string ErrorMessage { get; private set; }

        /// <summary>
        /// Minutes to wait before asking again, with a Waiting answer.
        /// </summary>
        public int WaitingTime { get; private set; }

        /// <summary>
        /// True for a PASS or Waiting answer; false for a refusal or an unreadable answer, with
        /// ErrorMessage set.
        /// </summary>
        public bool TryParse(Stream stream)
        {
            // The reset keeps a failed parse from leaving values of an earlier answer, and the
            // code falls back to FAIL.
            Token = "";
            ErrorMessage = "";
            WaitingTime = 0;
            TokenPassFailCode = ConnectionCase.FAIL;
            try
            {
                RawData = new StreamReader(stream).ReadToEnd();
                XPathNavigator navigator = new XPathDocument(new StringReader(RawData)).CreateNavigator();
                ConnectionCase code;
                // A missing Code node gives "", which Enum.TryParse rejects; the match is
                // case-sensitive, so "pass" is unknown.
                if (!Enum.TryParse(ReadValue(navigator, "/UserToken/Code"), out code))
                {
                    ErrorMessage = "Unknown server response " + RawData;
                    return false;
                }
                TokenPassFailCode = code;
                Token = ReadValue(navigator, "/UserToken/Token");
                int waitingTime;
                // A missing or non-numeric WaitingTime leaves 0, so such a Waiting answer asks
                // again after 0 minutes.
                int.TryParse(ReadValue(navigator, "/UserToken/WaitingTime"), out waitingTime);
                WaitingTime = waitingTime;
                if (code == ConnectionCase.FAIL)
                {
                    ErrorMessage = ReadValue(navigator, "/UserToken/Message");
                    return false;
                }
                return true;
            }
            catch (XmlException e)
            {
                // Only malformed XML is caught here; other exceptions from reading the stream
                // reach the caller.
                ErrorMessage = "Unknown server response " + e.Message;
                return false;
            }
        }

        internal static string ReadValue(XPathNavigator navigator, string xpath)
        {
            XPathNavigator node = navigator.SelectSingleNode(xpath);
            // "<Code> PASS </Code>" gives "PASS", which Enum.TryParse accepts.
            return node == null ? "" : node.Value.Trim();
        }
    }
}
