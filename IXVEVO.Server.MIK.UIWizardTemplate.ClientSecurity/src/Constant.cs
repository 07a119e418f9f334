using System;

/// <summary>
/// Returns its output through the ref parameter. C# requires the caller to assign the variable
/// before passing it with ref. The callee may overwrite that value or keep it.
/// </summary>
internal delegate void ProcessWithRef<T1, T2, T3, T4>
                    (T1 mi_ci, T2 mi_csn, T3 mi_token, ref T4 mo_SecureOneToken);

/// <summary>
/// Returns a value and also passes a second result back through the ref parameter. Both results
/// belong to one call, so a caller that reads only the return value misses the second output.
/// </summary>
internal delegate TResult ComputeWithRef<T1, T2, T3, T4, TResult>
                        (T1 mi_ci, T2 mi_csn, T3 mi_token, ref T4 mo_retparam2);

/// <summary>
/// Same shape as ComputeWithRef, with a policy value passed in before the ref output. The argument
/// order is fixed by the type parameters, so a method bound to this delegate must declare its
/// parameters in that order.
/// </summary>
internal delegate TResult ComputeWithRefAndValue<T1, T2, T3, T4, T5, TResult>
                    (T1 mi_ci, T2 mi_csn, T3 mi_token, T4 mi_policyString, ref T5 mo_SecureOneToken);

namespace IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity
{
    /// 
    /// Common node name used for navigate
    /// 
    internal static class NodeName
    {

        /// <summary>
        /// Title of the root navigation page. This and the other titles below are used for
        /// navigation, so changing the text can break navigation wherever the matching text is
        /// looked up.
        /// </summary>
        public const string StartPage = "Client Security Manager";

        /// 
        /// Authentication Node
        /// 
        public const string Authentication = "Authentication";

        /// 
        /// Intel Authenticate Node
        /// 
        public const string IntelAuthenticate = "Intel Authenticate (TM)";

        /// 
        /// Windows Logon Policy Node
        /// 
        public const string WindowsLogonPolicy = "Windows Logon Policy";

        /// 
        /// Windows Session Policy Node
        /// 
        public const string WindowsSessionPolicy = "Windows Session Policy";

        /// 
        /// Advanced Options Node
        /// 
        public const string Advanced = "Advanced Options";

        /// 
        /// Intel Authenticate VPN Policy Node
        /// 
        public const string VPNPolicy = "Intel Authenticate VPN Policy";

        /// 
        /// Security Provision Page
        /// 
        public const string SecurityProvisionPage = "Security Provisioning";

        /// 
        /// provisioning Node
        /// 
        public const string Provisioning = "Provisioning";

        /// 
        /// Device Access Manager Page
        /// 

        public const string DamStartPage = "Device Access Manager";

        /// 
        /// Device Access Manager.Hardware Node
        /// 
        public const string Hardware = "Hardware";

        /// 
        /// Device Access Manager.Removable Media Node
        /// 
        public const string RemovableMedia = "Removable Media";

        /// 
        /// Device Access Manager.HP Sure Run Node
        /// 
        public const string HEP = "HP Sure Run";

        /// 
        /// Device Access Manager.HP Sure Recover Node
        /// 
        public const string PlatformRecovery = "HP Sure Recover";

    }


    /// 
    /// Intel Authenticate parameter data type
    /// 
    internal enum IAParameterType
    {
        /// 
        /// text based values
        /// 
        TEXT = 1,
        /// 
        /// numbers
        /// 
        NUMERIC = 2,
        /// 
        /// Y/N
        /// 
        BOOL = 3,
        /// 
        /// special SOM level value
        /// 
        LEVEL3 = 4,
        /// 
        /// name of the user
        /// 
        NAME = 5
    };

    /// 
    /// Intel authenitcate factor security type
    /// 
    internal enum IAFactorSecurityType
    {
        /// 
        /// <P> Open.  No accoutability to the identity of the user.</P>
        /// <P> Examples: anonymous, fingerprint.</P>
        /// 
        OPEN = 1,
        /// 
        /// <P> Soft.  The user accountability can be completely independent of the terminal and TEE.  </P>
        /// <P> Examples: username/password, aka.</P>
        /// 
        SOFT = 2,
        /// 
        /// <P> Trusted.  User accountability is in the context of the certificate issuer.</P>
        /// <P> Example: X509 PKI based certificate.</P>
        /// 
        TRUSTED_CERT = 3,
        /// 
        /// <P> Secure.  User accountability is made in the context of a specific security algorithm.  The factors,in this class, cannot be monitored, manipulated or controlled by the terminal.</P>
        /// <P> Examples: TOTP, smart cards, OATH event</P>
        /// 
        SECURE = 4,
        /// 
        /// <P> Internal.  These are services internal to the enforcement point (TEE) that provide authentication services for use policy evaluation.</P>
        /// <P> Example: SoftPIN</P>
        /// 
        INTERNAL = 5
    };

    /// 
    /// Intel Authenticate UI setting type
    /// 
    internal enum IAUISettingType
    {
        /// 
        /// UI setting type yes
        /// 
        Yes = 1,
        /// 
        /// UI setting type no
        /// 
        No,
        /// 
        /// UI setting type optional
        /// 
        Optional
    };

    /// <summary>
    /// Default comma-separated lists of allowed sign-in factor values for logon, session and VPN
    /// policies. Each policy has one list for when Intel Authenticate is enabled and one for when
    /// it is disabled. The lists are not sorted, so code that compares them should split on commas
    /// and compare the values rather than compare the whole strings. The logon list with Intel
    /// Authenticate enabled holds one value, 8, that the session and VPN lists do not. Every list
    /// that has Intel Authenticate disabled holds 640, which no enabled list does. Keep these
    /// differences when the lists are edited.
    /// </summary>
    internal static class DefaultCredentialString
    {
        /// 
        ///  Session policy string wiith IA
        /// 
        public const string SessionPolicyString = "1,4,16,32,256,4096,2,32768,8192,16384,65536";

        /// 
        /// Session policy string with disabled IA
        /// 
        public const string SessionPolicyStringIADisbled = "1,4,16,32,256,4096,2,640";

        /// 
        /// Logon policy string with IA
        /// 
        public const string LogonPolicyString = "1,4,16,32,256,4096,2,8,32768,8192,16384,65536";

        /// 
        /// Logon policy string with disabled IA
        /// 
        public const string LogonPolicyStringIADisbled = "1,4,16,32,2,640,4096";

        /// 
        /// VPN Policy String with IA enable
        /// 
        public const string VPNPolicyString = "1,4,16,32,256,4096,2,32768,8192,16384,65536";

        /// 
        /// VPN policy string IA disabled
        /// 
        public const string VPNPolicyStringIADisbled = "1,4,16,32,256,4096,2,640";
    }


    /// 
    /// An enumeration of CredentialValidationResults
    /// 
    public enum CredentialValidationResult
    {
        /// 
        /// indicates a success
        /// 
        SUCCESS,
        /// 
        /// indicates a duplicate credential was found
        /// 
        DUPLICATE,
        /// 
        /// indicates that a user primary credential is checked alone
        /// 
        PRIMARY_PRESENT_ALONE,
        /// 
        /// indicates that the user has selected the same factor for primary and secondary, unless this is locked
        /// 
        PRIMARY_SECONDARY_SAME,
        /// 
        /// indicates that some information is missing for the credential Password/PIN/ Template
        /// 
        INVALID,
        /// 
        /// if primary credential is checked in combination with any other credentials
        /// 
        PRIMARY_PRESENT_IN_COMBINATION
    }


}
