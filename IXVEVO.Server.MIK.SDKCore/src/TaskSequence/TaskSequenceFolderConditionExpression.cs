using System;
using Microsoft.ConfigurationManagement.ManagementProvider;

namespace IXVEVO.Server.MIK.SDK
{
    /// <summary>
    /// Folder condition (SMS_TaskSequence_FolderConditionExpression): the folder at Path exists
    /// and its date compares with the given date by the operator.
    /// </summary>
    public class TaskSequenceFolderConditionExpression : TaskSequenceObject
    {
        public TaskSequenceFolderConditionExpression(ConnectionManagerBase connection, DateTime dateTime, ConditionOperators dateTimeOperator, string path)
            : base(connection, "SMS_TaskSequence_FolderConditionExpression", "Path", path,
                  "DateTime", dateTime, "DateTimeOperator", OperatorName(dateTime, dateTimeOperator))
        {
        }

        public IResultObject GetFolderConditionExpression()
        {
            return CreateObject();
        }

        public IResultObject SetFolderConditionExpression()
        {
            return FillObject(null);
        }
    }
}
