namespace IXVEVO.Server.MIK.Common
{
    /// <summary>
    /// What an SDK step returns. Both SDK generations use it; each spelling they use stands here.
    /// </summary>
    public enum ReturnType
    {
        SUCCESS,
        Success,
        SDK_SUCCESS,
        MIK_SUCCESS,
        SUCCESS_ERR,
        FAILURE,
        Failure,
        FAILED,
        FAIL,
        ERROR,
        ERROR_FAILED,
        DCM_FAILURE,
        CONFIGURATION_BASELINE_ERROR,
        UNEXPECTED_ERROR_MIK,
        MIK_ERROR_BAD_INPUT,
        INITIALIZE_POLICY_FAILED
    }
}
