namespace DocumentCapture
{
    /// <summary>
    /// Carries a progress message code and its value from the download callback to ProgressEvent
    /// subscribers.
    /// </summary>
    public class ProgressEventArgs
    {
        public ProgressEventArgs(int type, int value)
        {
            this.ProgressType = type;
            this.Value = value;
        }

        public int ProgressType { get; }

        public int Value { get; }
    }
}
