/*
 * Builds task sequence objects from the manifest's JSON steps through the SDK calls of the recipe
 * job. CreateStep turns a group into a task sequence group and fills it by calling itself for each
 * child; any other step goes to CreateStepAction. Either way, the result is then appended to the
 * parent's Steps. Actions choose their SDK class by the step's task text. A step's
 * option.conditions go through Conditions, and CreateCondition builds each one, recursing into if
 * statements. One MIKTaskSequence, the connection, the recipe folder and the password are shared
 * by every call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using IXVEVO.Server.MIK.SDK;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Newtonsoft.Json.Linq;

namespace Security.Tests.Recipe
{
    /// <summary>
    /// The SDK calls RecipeManager.CreateStep, CreateStepAction and CreateCondition make for the
    /// page's JSON steps (RecipeManager needs a WPF WebBrowser and cannot be made under Mono).
    /// Paths are joined with Path.Combine where RecipeManager writes Windows separators.
    /// </summary>
    internal sealed class RecipeSteps
    {
        private readonly ConnectionManagerBase connection;
        private readonly MIKTaskSequence mikTaskSequence;
        private readonly string recipeFolder;
        private readonly string password;

        public RecipeSteps(ConnectionManagerBase connection, string recipeFolder, string password)
        {
            this.connection = connection;
            mikTaskSequence = new MIKTaskSequence(connection);
            this.recipeFolder = recipeFolder;
            this.password = password;
        }

        public void CreateStep(JToken step, IResultObject parent)
        {
            IResultObject item;
            if (step["type"].ToString() == "group")
            {
                // Groups read enabled with no default, so a group without it throws, whereas
                // actions default to enabled.
                item = mikTaskSequence.CreateTaskSequenceGroup(step["properties"]["name"].ToString(), step["properties"]["description"].ToString(), Conditions(step), Convert.ToBoolean(step["enabled"].ToString()));
                // Children are appended to the group before the group is appended to its parent,
                // which keeps JSON order at every level.
                foreach (JToken grouped in step["steps"])
                {
                    CreateStep(grouped, item);
                }
            }
            else
            {
                item = CreateStepAction(step);
            }
            // The Steps list is read, extended at the end, and written back with SetArrayItems so
            // the parent holds the new item; a null from an unknown task is appended too.
            List<IResultObject> list = parent.GetArrayItems("Steps");
            list.Add(item);
            parent.SetArrayItems("Steps", list);
        }

        private IResultObject CreateStepAction(JToken step)
        {
            JToken p = step["properties"];
            string name = p["name"].ToString();
            string desc = p["description"].ToString();
            // A missing enabled counts as true. Present text goes through Convert.ToBoolean, so
            // only true or false (in any case) is accepted, and other text throws FormatException.
            bool enabled = step["enabled"] == null || Convert.ToBoolean(step["enabled"].ToString());
            switch (step["task"].ToString())
            {
                case "Run Command Line":
                    RunCommandLineAction runCommandLine = new RunCommandLineAction(connection, name, desc, p["commandLine"].ToString()) { Enabled = enabled };
                    // package and returnCode are optional. Without a package the command has no
                    // PackageID, and without returnCode the action's SuccessCodes stay as
                    // constructed.
                    if (p["package"] != null)
                    {
                        runCommandLine.PackageID = Package(name, desc, p["package"].ToString());
                    }
                    if (p["returnCode"] != null)
                    {
                        runCommandLine.SuccessCodes = p["returnCode"].ToString();
                    }
                    runCommandLine.Conditions = Conditions(step);
                    return mikTaskSequence.CreateRunCommandLineStep(runCommandLine);
                case "Restart Computer":
                    return mikTaskSequence.CreateRestartComputerStep(new RestartComputerAction(connection, name, desc, "Restarting system") { Enabled = enabled, Conditions = Conditions(step) });
                case "Install Application":
                    // The installer path given by bin is joined to the recipe folder.
                    return new SoftwareAction(connection, name, desc, Path.Combine(recipeFolder, p["bin"].ToString()), p["commandLine"].ToString(), Conditions(step)) { Enabled = enabled }.InstallSoftwareAction();
                case "Run BCU":
                    Dictionary<string, string> variables = new Dictionary<string, string>();
                    // Variables go into a dictionary by name, so a later entry with the same name
                    // replaces an earlier one.
                    foreach (JObject item in p["variables"])
                    {
                        variables[item["name"].ToString()] = item["value"].ToString();
                    }
                    // This action takes the password given to the constructor and no connection.
                    return new BIOSConfigUtilityAction(name, desc, password, variables, Conditions(step)).CreateBIOSConfigUtilityStep();
                case "Set Task Sequence Variable":
                    return mikTaskSequence.SetTaskSequenceVariableStep(new SetTaskSequenceVariable(connection, name, desc, p["variable"]["name"].ToString(), p["variable"]["value"].ToString()) { Enabled = enabled, Conditions = Conditions(step) });
                case "Run PowerShell Script":
                    // Built directly as an embedded object with a fixed execution policy and
                    // environment; parameters default to the text "1" when absent.
                    IResultObject script = connection.CreateEmbeddedObjectInstance("SMS_TaskSequence_RunPowerShellScriptAction");
                    script["Name"].StringValue = name;
                    script["PackageID"].StringValue = Package(name, desc, p["package"].ToString());
                    script["ExecutionPolicy"].StringValue = "Bypass";
                    script["ScriptName"].StringValue = p["scriptName"].ToString();
                    script["SupportedEnvironment"].StringValue = "WinPEandFullOS";
                    script["Enabled"].BooleanValue = enabled;
                    script["Parameters"].StringValue = p["parameters"] == null ? "1" : p["parameters"].ToString();
                    return script;
                default:
                    // RecipeManager logs "Not implemented yet" and appends the null.
                    return null;
            }
        }

        /// <summary>
        /// Creates a package from a folder under the recipe folder, reloads it with Get, then
        /// returns the PackageID the server assigned. Each call creates a package of its own.
        /// </summary>
        private string Package(string name, string desc, string folder)
        {
            IResultObject res = new MIKAppManagement(connection).CreatePackage(name, desc, Path.Combine(recipeFolder, folder));
            res.Get();
            return res["PackageID"].StringValue;
        }

        private IResultObject Conditions(JToken step)
        {
            // A step with no option, or with no conditions, gets null, so the step is built
            // without conditions.
            if (step["option"] == null || step["option"]["conditions"] == null)
            {
                return null;
            }
            TaskSequenceCondition condition = new TaskSequenceCondition(connection);
            // Each condition is built and added in JSON order; GetConditions and SetConditions
            // then produce the object attached to the step.
            foreach (JToken item in step["option"]["conditions"])
            {
                condition.AddExpression(CreateCondition(item));
            }
            condition.GetConditions();
            return condition.SetConditions();
        }

        private IResultObject CreateCondition(JToken conditions)
        {
            JToken p = conditions["properties"];
            switch (conditions["type"].ToString())
            {
                case "if statement":
                    // The if statement's type text is passed as it stands, and its operands are
                    // built by recursion, so if statements can nest.
                    IfConditionExpression ifExpression = new IfConditionExpression(connection, p["type"].ToString());
                    foreach (JToken item in p["conditions"])
                    {
                        ifExpression.AddOperands(CreateCondition(item));
                    }
                    ifExpression.GetConditionExpression();
                    return ifExpression.SetConditionExpression();
                case "WMI query":
                    TaskSequenceWMIQueryExpression wmi = new TaskSequenceWMIQueryExpression(connection, p["WMI Query"].ToString(), p["WMI Namespace"].ToString());
                    wmi.GetTaskSequenceWMIQueryExpression();
                    return wmi.SetTaskSequenceWMIQueryExpression();
                case "Task Sequence Variable":
                    TaskSequenceVariable variable = new TaskSequenceVariable(connection, p["variable"].ToString(), p["value"].ToString(), p["condition"].ToString());
                    variable.GetTaskSequenceVariable();
                    return variable.SetTaskSequenceVariable();
                case "Registry Setting":
                    // The key path joins rootKey and key with a backslash: rootKey
                    // HKEY_LOCAL_MACHINE and key SOFTWARE\Test give
                    // HKEY_LOCAL_MACHINE\SOFTWARE\Test.
                    TaskSequenceRegistryExpression registry = new TaskSequenceRegistryExpression(connection, p["value"].ToString(), p["rootKey"] + "\\" + p["key"], p["condition"].ToString(), p["valueType"].ToString(), p["valueName"].ToString());
                    registry.GetRegistryExpression();
                    return registry.SetRegistryExpression();
                case "File Properties":
                    TaskSequenceFileProperties file = new TaskSequenceFileProperties(connection, p["path"].ToString());
                    file.GetFileProperties();
                    return file.SetFileProperties();
                default:
                    // An unknown condition type yields null, which is still added to the enclosing
                    // expression or condition.
                    return null;
            }
        }
    }
}
