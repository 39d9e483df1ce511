using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;

namespace PublishingManager5.Tool
{
    /// <summary>
    /// All methods are static and keep no state.
    /// </summary>
    public static class EmailTool
    {
        /// <summary>
        /// Splits a list of addresses on ';' and ',', trimmed and without empty entries:
        /// "a@x.org; b@x.org,," gives "a@x.org" and "b@x.org".
        /// </summary>
        public static List<string> ParseEmailList(string emailList)
        {
            return emailList.Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => s.Trim())
                .Where(s => s.Length > 0)
                .ToList();
        }

        /// <summary>
        /// True for a plain address such as "a@x.org"; a display name or a malformed address gives false.
        /// </summary>
        public static bool IsValidEmail(string email)
        {
            try
            {
                return new MailAddress(email).Address == email;
            }
            catch (FormatException)
            {
                return false;
            }
        }
    }
}
