using System;
using System.Collections.Generic;
using IXVEVO.Server.MIK.Logger;
using Microsoft.ConfigurationManagement.ManagementProvider;

namespace IXVEVO.Server.MIK.SDK
{
    /// <summary>
    /// Base of the task sequence wrappers. Each wrapper builds one embedded object of a server
    /// class from the property name/value pairs it is given: Get* makes a fresh instance, Set*
    /// writes the values into it and returns it (an instance is made first if Get* was not called).
    /// A null value is not written.
    /// </summary>
    public abstract class TaskSequenceObject
    {
        protected static ILogger log = LogService.GetInstance();
        protected ConnectionManagerBase connection;
        private readonly string className;
        private readonly object[] properties;
        private IResultObject instance;

        protected TaskSequenceObject(ConnectionManagerBase connection, string className, params object[] properties)
        {
            this.connection = connection;
            this.className = className;
            this.properties = properties;
        }

        protected IResultObject CreateObject()
        {
            instance = connection.CreateEmbeddedObjectInstance(className);
            return instance;
        }

        protected IResultObject FillObject(Action<IResultObject> fill)
        {
            if (instance == null)
            {
                CreateObject();
            }
            for (int i = 0; i < properties.Length; i += 2)
            {
                SetValue(instance, (string)properties[i], properties[i + 1]);
            }
            fill?.Invoke(instance);
            return instance;
        }

        protected static void SetValue(IResultObject target, string propertyName, object value)
        {
            if (value is string text)
            {
                target[propertyName].StringValue = text;
            }
            else if (value is int number)
            {
                target[propertyName].IntegerValue = number;
            }
            else if (value is bool flag)
            {
                target[propertyName].BooleanValue = flag;
            }
            else if (value is DateTime date)
            {
                target[propertyName].DateTimeValue = date;
            }
        }

        /// <summary>
        /// The server takes an operator in lower camel case: Greater becomes "greater". A missing
        /// operator of a given value compares with Greater; with no value there is no operator.
        /// </summary>
        protected static string OperatorName(object value, ConditionOperators? conditionOperator)
        {
            if (value == null)
            {
                return null;
            }
            string name = (conditionOperator ?? ConditionOperators.Greater).ToString();
            return char.ToLowerInvariant(name[0]) + name.Substring(1);
        }
    }

    /// <summary>
    /// Base of the steps: Name, Description, Enabled (true unless set), ContinueOnError false and
    /// the optional Condition object.
    /// </summary>
    public abstract class TaskSequenceAction : TaskSequenceObject
    {
        protected readonly string name;
        protected readonly string description;

        public bool Enabled { get; set; } = true;

        public IResultObject Conditions { get; set; }

        protected TaskSequenceAction(ConnectionManagerBase connection, string className, string name, string description, params object[] properties)
            : base(connection, className, properties)
        {
            this.name = name;
            this.description = description;
        }

        protected IResultObject FillStep(Action<IResultObject> fill)
        {
            return FillObject(step =>
            {
                step["Name"].StringValue = name;
                step["Description"].StringValue = description;
                step["Enabled"].BooleanValue = Enabled;
                step["ContinueOnError"].BooleanValue = false;
                if (Conditions != null)
                {
                    step.SetSingleItem("Condition", Conditions);
                }
                fill?.Invoke(step);
            });
        }
    }

    /// <summary>
    /// Base of the objects that hold a list of expressions in Operands (a step condition and the
    /// and/or/not operators). A null expression is logged and left out.
    /// </summary>
    public abstract class TaskSequenceOperands : TaskSequenceObject
    {
        private readonly List<IResultObject> operands = new List<IResultObject>();

        protected TaskSequenceOperands(ConnectionManagerBase connection, string className) : base(connection, className)
        {
        }

        protected void AddOperand(IResultObject operand)
        {
            if (operand == null)
            {
                log.Error("A null condition expression was not added");
                return;
            }
            operands.Add(operand);
        }

        protected IResultObject FillOperands()
        {
            return FillObject(condition => condition.SetArrayItems("Operands", new List<IResultObject>(operands)));
        }
    }
}
