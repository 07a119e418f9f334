namespace IXVEVO.Server.MIK.Common
{
    /// <summary>
    /// What an SDK step returns. Both SDK generations use it; each spelling they use stands here.
    /// The spellings of success are one value, and so are the spellings of a plain failure, since
    /// callers test a step's result against another spelling than the step returns.
    /// </summary>
    public enum ReturnType
    {
        SUCCESS,
        Success = SUCCESS,
        SDK_SUCCESS = SUCCESS,
        MIK_SUCCESS = SUCCESS,
        FAILURE,
        Failure = FAILURE,
        FAILED = FAILURE,
        FAIL = FAILURE,
        ERROR = FAILURE,
        ERROR_FAILED = FAILURE,
        SUCCESS_ERR,
        DCM_FAILURE,
        MIK_ERROR_BAD_INPUT,
        INITIALIZE_POLICY_FAILED
    }
}
