/*
 * Picks and orders the actions offered for simple scan. The first method applies the global
 * per-action options to each action manager and keeps those with a non-empty type id that support
 * one-time execution. The second method repeats that filter, sorts by OrderHint and wraps each
 * action in a toolbar item.
 */
using Mivolix.DocumentCaptureCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DocumentCapture.Utility
{
    class SimpleScanUtility
    {
        public static List<ActionManager> GetAvailableActionsForSimpleScan(ProjectManager projectManager)
        {
            List<ActionManager> actions = new List<ActionManager>();
            foreach (var manager in projectManager?.ActionDataStore.Item)
            {
                string actionKey = manager.TypeId.ToString();

                // Options are keyed by the type id's string form. Managers with no entry keep
                // their current OrderHint and Enabled. Updates happen before the filter below, so
                // they also apply to managers left out of the result.
                if (DocumentCaptureCore.AppGlobalSettings.Instance.ActionOptions.ContainsKey(actionKey))
                {
                    manager.OrderHint = DocumentCaptureCore.AppGlobalSettings.Instance.ActionOptions[actionKey].OrderHint;
                    manager.Enabled = DocumentCaptureCore.AppGlobalSettings.Instance.ActionOptions[actionKey].Visible;
                }

                if (manager.TypeId != Guid.Empty && manager.IsOnetimeActionSupported)
                {
                    actions.Add(manager);
                }
            }

            return actions;
        }

        public static List<DcpActionToolBarItem> CreateDcpActionToolBarItemList(List<ActionManager> availableActions)
        {
            // OrderBy is stable, so actions with equal OrderHint keep their input order.
            var amSeq = availableActions.Where(am => am.TypeId != Guid.Empty && am.IsOnetimeActionSupported).OrderBy(am => am.OrderHint);
            var actionToolBarItemList = new List<DcpActionToolBarItem>();

            foreach (var actionManager in amSeq)
            {
                actionToolBarItemList.Add(new DcpActionToolBarItem(actionManager));
            }

            return actionToolBarItemList;
        }
    }
}
