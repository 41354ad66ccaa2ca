using System;

namespace Mivolix.Action
{
    /// <summary>
    /// Creates the actions of a plug-in. Each action DLL holds one as Mivolix.Action.ActionFactory.
    /// </summary>
    public interface IActionFactory
    {
        /// <summary>
        /// Whether this factory creates actions of the type.
        /// </summary>
        bool IsSupportedType(Guid typeId);

        /// <summary>
        /// Creates an action of the type from its saved settings file; null for another type.
        /// </summary>
        IAction Create(Guid typeId, string fileName);

        /// <summary>
        /// The types this factory creates.
        /// </summary>
        Guid[] GetSupportedTypeId();
    }
}
