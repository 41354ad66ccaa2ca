using System;

namespace DocumentCapture.Utility
{
    /// <summary>
    /// Runs an action when disposed, so that a using block undoes what it set (e.g.
    /// ScanPreviewWindow's selection guard).
    /// </summary>
    internal sealed class DisposeAction : IDisposable
    {
        private Action action;

        public DisposeAction(Action action)
        {
            this.action = action;
        }

        public void Dispose()
        {
            action?.Invoke();
            action = null;
        }
    }
}
