using System;

namespace Mivolix.Action
{
    /// <summary>
    /// A failure of an action whose message is shown to the user.
    /// </summary>
    public class ActionException : Exception
    {
        public ActionException()
        {
        }

        public ActionException(string message)
            : base(message)
        {
        }

        public ActionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
