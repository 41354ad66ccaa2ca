/*
 * Contract for a disposable confirmation dialog whose ProcessResult holds the user's choice.
 */
using System;

namespace DocumentCaptureCore
{
  public interface IConfirmationDialog : IDisposable
  {
    bool IsClosed { get; }
    ProcessResult ProcessResult { get; set; }
    bool Visible { get; }
    void ShowConfirmation();
    void CloseConfirmation();
  }
}
