namespace PublishingManager5
{
    /// <summary>
    /// The command line of the program: manifest path, user name and password, in that order.
    /// </summary>
    public static class ApplicationParameters
    {
        /// <summary>
        /// Marker file written beside a document once the upload server has processed it.
        /// </summary>
        public const string HeroCompleteFilePrefix = ".HeroComplete";

        /// <summary>
        /// Marker file written beside a document once it has been e-mailed.
        /// </summary>
        public const string EmailCompleteFilePrefix = ".EmailComplete";

        public static string ManifestPath { get; set; }

        public static string UserName { get; set; }

        public static string Password { get; set; }

        /// <summary>
        /// True when the program was started without arguments.
        /// </summary>
        public static bool IsStandAlone { get; set; }
    }
}
