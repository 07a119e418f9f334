using System;
using System.Collections.Generic;

namespace IXVEVO.Server.MIK.UI.Templates
{
    /// <summary>
    /// The outcome of the plugin's save: success and the display names of the policies that failed.
    /// </summary>
    public class SavePolicyResult
    {
        public bool Success { get; set; }
        public List<string> FailedPolicies { get; set; }
    }

    /// <summary>
    /// The wizard cannot start its policy (cancelled, missing or unusable); it closes.
    /// </summary>
    public class PolicyNotInitializedException : Exception
    {
        public PolicyNotInitializedException(string message) : base(message)
        {
        }
    }
}
