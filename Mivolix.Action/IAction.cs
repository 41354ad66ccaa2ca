using System;
using System.ComponentModel;

namespace Mivolix.Action
{
    /// <summary>
    /// A destination that the captured files are sent to. Each plug-in implements it and its
    /// ActionFactory creates it from the saved settings file.
    /// </summary>
    public interface IAction
    {
        /// <summary>
        /// Type of the action; the same for every action of one plug-in.
        /// </summary>
        Guid TypeId { get; }

        /// <summary>
        /// Id of this saved action.
        /// </summary>
        Guid Id { get; set; }

        /// <summary>
        /// Name shown to the user.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Passes a named value from the job to the action before it runs.
        /// </summary>
        void SetParameter(string name, object value);

        /// <summary>
        /// Writes the action's settings to the file.
        /// </summary>
        void Save(string fileName);

        /// <summary>
        /// Adds a file to the list that DoAction sends.
        /// </summary>
        void AddFile(IFileInfo fileInfo);

        /// <summary>
        /// Sends the added files; a failure the user should see is thrown as ActionException.
        /// </summary>
        void DoAction();

        /// <summary>
        /// Asks a running DoAction to stop.
        /// </summary>
        bool Cancel();

        /// <summary>
        /// Reports the progress of DoAction.
        /// </summary>
        event ProgressChangedEventHandler ProgressChanged;
    }
}
