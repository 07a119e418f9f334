namespace IXVEVO.Server.MIK.SDKCore.Helper.Azure
{
    /// <summary>The directory sign-in and group file services the key wizards use.</summary>
    public interface IActiveDirectory
    {
    }

    /// <summary>The directory refused the signed-in account's credentials.</summary>
    public class AuthenticationFailureException : System.Exception
    {
        public AuthenticationFailureException(string message, System.Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>The signed-in account may not do what was asked.</summary>
    public class AccessDeniedException : System.Exception
    {
        public AccessDeniedException()
            : base("Access denied")
        {
        }
    }
}
