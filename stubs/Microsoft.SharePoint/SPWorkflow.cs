// Stand-in for SharePoint's workflows: a workflow instance belongs to its list item, in memory.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint.Workflow
{
    public class SPWorkflow
    {
        public SPWorkflow(SPListItem item, Guid workflowInstanceId)
        {
            InstanceId = workflowInstanceId;
            item.Workflows.Add(this);
        }

        public Guid InstanceId { get; }
    }

    /// <summary>
    /// Only enumeration is offered here; SharePoint's collection also has Count and indexers.
    /// </summary>
    public class SPWorkflowCollection : IEnumerable
    {
        private readonly List<SPWorkflow> _workflows = new List<SPWorkflow>();

        internal void Add(SPWorkflow workflow)
        {
            _workflows.Add(workflow);
        }

        public IEnumerator GetEnumerator()
        {
            return _workflows.GetEnumerator();
        }
    }

    public class SPWorkflowEventProperties
    {
        public Guid InstanceId { get; set; }

        public string WebUrl { get; set; }
    }

    public class SPWorkflowEventReceiver
    {
        public virtual void WorkflowCompleted(SPWorkflowEventProperties properties)
        {
        }
    }
}
