namespace IXVEVO.Server.MIK.SDK
{
    /// <summary>
    /// Comparison of a date or version condition; the server takes the name in lower camel case.
    /// </summary>
    public enum ConditionOperators
    {
        Greater
    }
}
