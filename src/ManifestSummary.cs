using System.Collections.ObjectModel;

namespace PublishingManager5
{
    /// <summary>
    /// The tasks that a manifest queues and their summaries, posted once the manifest is read.
    /// </summary>
    public struct ManifestSummary
    {
        public ObservableCollection<TaskViewModel> TaskList { get; set; }

        public ObservableCollection<SummaryReport> Summaries { get; set; }
    }
}
