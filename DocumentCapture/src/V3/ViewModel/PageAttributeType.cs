namespace DocumentCapture.V3.ViewModel
{
    /// <summary>
    ///     page id に詰めて入れてる sub code
    /// </summary>
    public enum PageAttributeType
    {
        /// <summary>
        /// These values are packed into page ids, so renumbering would misread existing ids.
        /// </summary>
        BlankPage = 0,
        DoubleFeed = 1,
        crack = 2,
    }
}
