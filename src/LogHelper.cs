using System;

namespace PublishingManager5
{
    /// <summary>
    /// Writes the upload run's steps to the full log.
    /// </summary>
    public class LogHelper : BaseLogHelper
    {
        public void WriteStatus(string status)
        {
            WriteMessage("Status", status, false);
            WriteMessage("Time", DateTime.Now.ToString(DateTimeFormat), false);
        }
    }
}
