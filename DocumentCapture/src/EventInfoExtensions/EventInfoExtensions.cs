namespace DocumentCapture.EventInfoExtensions
{
    internal static class EventInfoExtensions
    {
        /// <summary>
        /// Ids from 200 upward are long presses and map 200→0, 201→1. Lower ids are short presses
        /// and map 100→1, 101→2, so the two ranges use different bases.
        /// </summary>
        internal static int GetButtonIndex(this DocumentCapture.EventInfo eventInfo)
        {
            if (eventInfo.Id >= 200)
            {
                // Long Press 1 : EventId 200 - 200
                // Long Press 2 : EventId 201 - 200
                return eventInfo.Id - 200;
            }
            // Short Press 1 : EventId 100 - 100 + 1
            // Short Press 2 : EventId 101 - 100 + 1
            return eventInfo.Id - 100 + 1;
        }
    }
}
