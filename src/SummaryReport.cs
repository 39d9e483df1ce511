/*
 * Tracks the progress counters for one task. SetSummary sets the total and resets the counts; each
 * later AddSucceed, AddSkipped or AddErorr call moves one item out of RemainingNumber.
 * GetPercentage reports the finished share of the total. StopProcess and AddFatalError end a run
 * early, counting the remaining items as skipped or every item as failed.
 */
using PublishingManager5.Tool;

namespace PublishingManager5
{
    public class SummaryReport: BaseViewModel
    {
        public string Label { get; set; }
        public TaskType Task { get; set; }
        private string _ErrorMessage;

        public string ErrorMessage
        {
            get { return _ErrorMessage; }
            set {
                // A null assignment is ignored and the last message stays, but an empty string
                // does replace it.
                if (value != null)
                {
                    _ErrorMessage = value;
                }
            }
        }
        private int _ErrorNumber = 0;

        public int ErrorNumber
        {
            get { return _ErrorNumber; }
            set { _ErrorNumber = value; }
        }
        private int _TotalNumber;

        public int TotalNumber
        {
            get { return _TotalNumber; }
            set { _TotalNumber = value; }
        }
        public int TotalRetry { get; set; }
        private int _SucceededNumber;

        public int SucceededNumber
        {
            get { return _SucceededNumber; }
            set { _SucceededNumber = value; }
        }
        private int _SkipNumber;

        public int SkipNumber
        {
            get { return _SkipNumber; }
            set { _SkipNumber = value; }
        }

        public void AddFatalError(string message)
        {
            // ErrorNumber becomes the whole total while SucceededNumber and SkipNumber keep their
            // values.
            ErrorNumber = TotalNumber;

            RemainingNumber = 0;
            ErrorMessage = message;
        }
        public int RemainingNumber { get; set; }
        public void SetSummary(int total)
        {
            TotalNumber = total;
            SkipNumber = 0;
            SucceededNumber = 0;
            ErrorNumber = 0;
            RemainingNumber = total;
        }
        public int GetPercentage()
        {
            // An empty task reads as complete. Example: a total of 7 with 2 remaining gives (5 *
            // 100) / 7 = 71, rounded down by integer division.
            if(TotalNumber == 0)
            {
                return 100;
            }
            else
            {
                int finished = TotalNumber - RemainingNumber;
                int value = (finished * 100) / TotalNumber;
                return value;
            }
        }
        public void AddErorr()
        {
            ErrorNumber++;
            // RemainingNumber stops at 0, so calls beyond the total still raise the error count.
            // The message is rebuilt from the new count each time.
            if(RemainingNumber > 0)
                 RemainingNumber--;
            ErrorMessage = StringTool.PuralString(ErrorNumber, "Error", "");
        }
        public void AddSucceed()
        {
            SucceededNumber++;
            if (RemainingNumber > 0)
                RemainingNumber--;
        }
        
        public void AddSkipped()
        {
            SkipNumber++;
            if (RemainingNumber > 0)
                RemainingNumber--;
        }
        public void StopProcess()
        {
            // Unprocessed items become skipped: with a total of 10 and 4 done, the 6 remaining are
            // added to SkipNumber and GetPercentage then returns 100.
            SkipNumber += RemainingNumber;
            RemainingNumber = 0;
        }
    }
}
