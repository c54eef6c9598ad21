/*
 * Depth-first searches of a control tree match either ClientID or ID, ignoring case. Each search
 * returns the first match in pre-order, or null when the root is null or nothing matches. Controls
 * with an empty ClientID or ID are never matched.
 */
using System;
using System.Web.UI;

namespace Fenromex.SP.Innovator.WebParts.Utils
{
    class ControlUtil
    {
        /// <summary>
        /// Example: if the root's ClientID differs but its second child matches, the first child's
        /// whole subtree is searched before that child is returned.
        /// </summary>
        internal static Control FindControlRecursivelyByClientId(Control root, string clientId)
        {
            if (root == null)
            {
                return null;
            }
 
            if (!string.IsNullOrEmpty(root.ClientID) && root.ClientID.Equals(clientId, StringComparison.OrdinalIgnoreCase))
            {
                return root;
            }

            foreach (Control control in root.Controls)
            {
                if (!string.IsNullOrEmpty(control.ClientID) && control.ClientID.Equals(clientId, StringComparison.OrdinalIgnoreCase))
                {
                    return control;
                }

                // The recursion re-checks the child as its own root before descending into its
                // children.
                Control ctrl = FindControlRecursivelyByClientId(control, clientId);

                if (ctrl != null)
                {
                    return ctrl;
                }
            }

            return null;
        }

        /// <summary>
        /// Same walk as the ClientID search but compares ID. IDs are unique only within a naming
        /// container, so the first of several equal IDs is returned.
        /// </summary>
        internal static Control FindControlRecursivelyById(Control root, string id)
        {
            if (root == null)
            {
                return null;
            }

            if (!string.IsNullOrEmpty(root.ID) && root.ID.Equals(id, StringComparison.OrdinalIgnoreCase))
            {
                return root;
            }

            foreach (Control control in root.Controls)
            {
                if (!string.IsNullOrEmpty(control.ID) && control.ID.Equals(id, StringComparison.OrdinalIgnoreCase))
                {
                    return control;
                }

                Control ctrl = FindControlRecursivelyById(control, id);

                if (ctrl != null)
                {
                    return ctrl;
                }
            }

            return null;
        }
    }
}
