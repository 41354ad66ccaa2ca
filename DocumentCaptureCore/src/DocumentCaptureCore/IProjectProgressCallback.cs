/*
 * Supplies separate progress handlers for the save, action and prefilter stages of a project.
 */
using System.ComponentModel;

namespace DocumentCaptureCore
{
  public interface IProjectProgressCallback
  {
    ProgressChangedEventHandler SaveProgressChangedEvent { get; }
    ProgressChangedEventHandler ActionProgressChangedEvent { get; }
    ProgressChangedEventHandler PrefilterProgressChangedEvent { get; }
  }
}
