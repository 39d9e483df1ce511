namespace PublishingManager5
{
    /// <summary>
    /// Progress of one file, posted by the upload run to the upload page.
    /// </summary>
    public struct FileSummary
    {
        /// <summary>
        /// The task's tile, with its percentage and texts.
        /// </summary>
        public TaskViewModel TaskViewModel { get; set; }

        public string Header { get; set; }

        public string Subheader { get; set; }

        /// <summary>
        /// Minutes to wait, for the Waiting tile.
        /// </summary>
        public int WaitingTime { get; set; }
    }
}
