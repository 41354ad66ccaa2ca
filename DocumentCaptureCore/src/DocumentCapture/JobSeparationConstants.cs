namespace DocumentCapture
{
    /// <summary>
    /// Limits of job separation.
    /// </summary>
    public static class JobSeparationConstants
    {
        /// <summary>
        /// Folder levels a separation can make: the separation setting and its Child.
        /// </summary>
        public const int MaxSeparationDepth = 2;
    }
}
