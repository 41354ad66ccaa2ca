using System;

namespace Mivolix.Imaging.IO
{
    /// <summary>
    /// The settings of one format and the dialog that edits them.
    /// </summary>
    public interface IFileEncoderUI
    {
        IFileEncoderSettings Settings { get; }
        bool ShowSetting(IntPtr owner);
        string CreateDescription();
    }
}
