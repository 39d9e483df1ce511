namespace PublishingManager5
{
    /// <summary>
    /// The upload server's answer to a file request.
    /// </summary>
    public enum FileTokenCase
    {
        /// <summary>A new file token: the file may be uploaded.</summary>
        PASS = 0,
        /// <summary>The file has arrived and has been processed.</summary>
        ReceivedAndProcessed = 1,
        /// <summary>The file has arrived and is still being processed.</summary>
        Received,
        /// <summary>The request was refused.</summary>
        FAIL
    }
}
