/*
 * Lets drag-and-drop code hand WPF drag events, paired with an insert position, to any
 * subscribers. OnDragOver raises DragOver and OnDrop raises DragDrop, each passing on the same
 * PreviewDragEventArgs instance it was given, and each call does nothing when no handler is
 * attached.
 */
using System;
using System.Windows;

namespace DocumentCapture.V3.Behaviors
{
    public class PreviewDragEventArgs : EventArgs
    {
        public InsertPos InsertPos { get; set; }
        public DragEventArgs DragEventArgs { get; set; }
    }

    public sealed class PreviewDropAcceptDescription
    {
        public PreviewDropAcceptDescription()
        {
        }

        public delegate void PreviewDragEventHandler(object sender, PreviewDragEventArgs e);

        public event PreviewDragEventHandler DragOver;
        public event PreviewDragEventHandler DragDrop;

        public void OnDragOver(PreviewDragEventArgs dragEventArgs)
        {
            DragOver?.Invoke(this, dragEventArgs);
        }

        public void OnDrop(PreviewDragEventArgs dragEventArgs)
        {
            DragDrop?.Invoke(this, dragEventArgs);
        }
    }
}
