/*
 * When a workflow completes, this finds the "Change Requests" item that owns the finished workflow
 * instance. It reads four display-formatted fields from that item and passes them to
 * IomUtil.CreatePartECO. If no item owns the instance, nothing is created, and the base handler
 * runs in either case.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Workflow;
using Fenromex.SP.Innovator.WebParts.Utils;

namespace Fenromex.SP.Innovator.WebParts.ChangeRequestEventReceiver
{
    public class ChangeRequestEventReceiver : SPWorkflowEventReceiver
    {
        public override void WorkflowCompleted(SPWorkflowEventProperties properties)
        {
            // SPSite and SPWeb are opened from the event's web URL and disposed by the using
            // blocks when the handler leaves them.
            using (SPSite site = new SPSite(properties.WebUrl))
            using (SPWeb web = site.OpenWeb())
            {
                SPList changeRequestList = web.Lists["Change Requests"];
                bool itemFound = false;

                // Every item is scanned and every workflow on it is compared by instance id,
                // because the event carries only the instance id and not the item.
                foreach (SPListItem item in changeRequestList.Items)
                {
                    foreach(SPWorkflow workflow in item.Workflows)
                    {
                        if (workflow.InstanceId == properties.InstanceId)
                        {
                            string partId = item.GetFormattedValue("Part Id"); 
                            string description = item.GetFormattedValue("Description"); 
                            string owner = item.GetFormattedValue("Owner"); 
                            string reason = item.GetFormattedValue("Reason"); 
                        
                            IomUtil.CreatePartECO(partId, description, reason, owner);
                            itemFound = true;
                            break;
                        }
                    }

                    // The inner break leaves only the workflow loop, so this flag ends the item
                    // loop too and at most one item is handled.
                    if (itemFound)
                    {
                        break;
                    }
                }
            }

            base.WorkflowCompleted(properties);
        }
    }
}
