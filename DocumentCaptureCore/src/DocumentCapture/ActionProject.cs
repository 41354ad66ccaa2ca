/*
 * Holds a plain record of an action's name, ids and settings location, filled either property by
 * property or from an IAction.
 */
using Mivolix.Action;
using System;


namespace DocumentCapture
{
    public class ActionProject
    {
        public String Name { get; set; }

        public int Id { get; set; }

        public String SettingBaseLocation { get; set; }

        public Guid Uid { get; set; }

        public Guid TypeId { get; set; }

        public ActionProject()
        {

        }

        /// <summary>
        /// The action's Id goes into Uid, not into the int Id, which stays 0 and leaves
        /// SettingBaseLocation null.
        /// </summary>
        public ActionProject(IAction action)
        {
            Name = action.Name;
            Uid = action.Id;
            TypeId = action.TypeId;
        }

    }
}
