/*
 * Builds a group step that nests already created steps in the given order.
 */
using System.Collections.Generic;
using Microsoft.ConfigurationManagement.ManagementProvider;

namespace IXVEVO.Server.MIK.SDK
{
    /// <summary>
    /// Group step (SMS_TaskSequence_Group) holding the given steps in order.
    /// </summary>
    public class TaskSequenceGroup : TaskSequenceAction
    {
        private readonly List<IResultObject> steps;

        public TaskSequenceGroup(ConnectionManagerBase connection, string name, string description, List<IResultObject> steps)
            : base(connection, "SMS_TaskSequence_Group", name, description)
        {
            this.steps = steps;
        }

        public IResultObject CreateGroupStep()
        {
            // The list is copied when this runs, not at construction, so steps the caller added to
            // its list before then are included.
            return FillStep(group => group.SetArrayItems("Steps", new List<IResultObject>(steps)));
        }
    }
}
