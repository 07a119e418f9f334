using System;
using Microsoft.ConfigurationManagement.ManagementProvider;

namespace IXVEVO.Server.MIK.SDK
{
    /// <summary>
    /// File properties condition (SMS_TaskSequence_FilePropertiesConditionExpression): the file at
    /// Path exists and, when given, its version and its date compare as set.
    /// </summary>
    public class TaskSequenceFileProperties : TaskSequenceObject
    {
        public TaskSequenceFileProperties(ConnectionManagerBase connection, string path, string version = null,
            ConditionOperators? versionOperator = null, DateTime? dateTime = null, ConditionOperators? dateTimeOperator = null)
            : base(connection, "SMS_TaskSequence_FilePropertiesConditionExpression", "Path", path,
                  "Version", version, "VersionOperator", OperatorName(version, versionOperator),
                  "DateTime", dateTime, "DateTimeOperator", OperatorName(dateTime, dateTimeOperator))
        {
        }

        public IResultObject GetFileProperties()
        {
            return CreateObject();
        }

        public IResultObject SetFileProperties()
        {
            return FillObject(null);
        }
    }
}
