/*
 * Builds a task sequence step that applies BIOS settings on the client. Each setting becomes one
 * Invoke-WmiMethod put call in a PowerShell script, and the whole script runs Base64-encoded from
 * a Run Command Line step that carries the given condition. Any failure is logged and reported as
 * a null step.
 */
using System;
using System.Collections.Generic;
using System.Text;
using IXVEVO.Server.MIK.Common;
using IXVEVO.Server.MIK.Logger;
using IXVEVO.Server.MIK.SDKCore;
using Microsoft.ConfigurationManagement.ManagementProvider;

namespace IXVEVO.Server.MIK.SDK
{
    /// <summary>
    /// BIOS configuration step: a Run Command Line step whose PowerShell puts each setting through
    /// the BIOS configuration provider (the put call of MIKTaskSequence.CreateRunBCUStep), with the
    /// BIOS password encoded by MIKCore.CreateBiosPassword. The connection is the condition's, or
    /// the site's when there is no condition.
    /// </summary>
    public class BIOSConfigUtilityAction
    {
        private static ILogger log = LogService.GetInstance();
        private readonly string name;
        private readonly string description;
        private readonly string password;
        private readonly Dictionary<string, string> settings;
        private readonly IResultObject condition;

        public BIOSConfigUtilityAction(string name, string description, string password, Dictionary<string, string> settings, IResultObject condition)
        {
            this.name = name;
            this.description = description;
            this.password = password;
            this.settings = settings;
            this.condition = condition;
        }

        /// <returns>The step, or null when the site or the password encoding fails</returns>
        public IResultObject CreateBIOSConfigUtilityStep()
        {
            try
            {
                MIKCore mikCore = MIKCore.GetInstance(condition?.ConnectionManager);
                if (mikCore == null)
                {
                    return null;
                }
                string encodedPassword = null;
                // With an empty or null password, encoding is skipped and encodedPassword stays
                // null for every put document.
                if (!string.IsNullOrEmpty(password) && mikCore.CreateBiosPassword(password, ref encodedPassword) != MIKResult.SUCCESS)
                {
                    log.Error("Unable to encode the BIOS password for step " + name);
                    return null;
                }
                StringBuilder script = new StringBuilder();
                foreach (KeyValuePair<string, string> setting in settings)
                {
                    MIKSiamXml siamXml = new MIKSiamXml();
                    siamXml.CreateSiamPutXmlWithPassword(setting.Key, setting.Value, encodedPassword);
                    // Doubling single quotes keeps the XML intact inside the single-quoted
                    // PowerShell argument, so it's becomes it''s.
                    script.AppendFormat("Invoke-WmiMethod -Namespace 'root\\IXVEVO\\InstrumentedServices\\v1' -Class HP_BIOSConfig -Name put -ArgumentList '{0}'\n",
                        siamXml.GetXMLString().Replace("'", "''"));
                }
                // EncodedCommand takes Base64 of UTF-16LE text, which is what Encoding.Unicode
                // produces, so the script needs no command-line quoting.
                string command = "powershell.exe -ExecutionPolicy Bypass -EncodedCommand " + Convert.ToBase64String(Encoding.Unicode.GetBytes(script.ToString()));
                RunCommandLineAction step = new RunCommandLineAction(mikCore.mikSCCM.GetConnectionObject(), name, description, command) { Conditions = condition };
                // The object this call returns is not kept; the caller gets the step filled by
                // SetCommandLineStep.
                step.GetCommandLineStep();
                return step.SetCommandLineStep();
            }
            catch (Exception ex)
            {
                // This also covers null settings: the exception from enumerating them ends here
                // and null is returned.
                log.Error("Unable to create the BIOS configuration step " + name, ex);
            }
            return null;
        }
    }
}
