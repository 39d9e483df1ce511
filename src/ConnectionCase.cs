namespace PublishingManager5
{
    /// <summary>
    /// The upload server's answer to a user token request.
    /// </summary>
    public enum ConnectionCase
    {
        /// <summary>A user token was issued.</summary>
        PASS,
        /// <summary>The server is busy: ask again after the waiting time.</summary>
        Waiting,
        /// <summary>The request was refused.</summary>
        FAIL
    }
}
