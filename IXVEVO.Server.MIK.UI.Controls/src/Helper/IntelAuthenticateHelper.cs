using IXVEVO.Server.MIK.Logger;
using IXVEVO.Server.MIK.SDKCore;

namespace WPFUserControls.Helper
{
    /// <summary>
    /// The wizard's SDK instance for the Intel Authenticate pages, which ask whether the site holds
    /// the certificate that signs their policies.
    /// </summary>
    public static class IntelAuthenticateHelper
    {
        private static MIKCore mikCore;

        public static void Init(MIKCore core)
        {
            mikCore = core;
        }

        /// <summary>
        /// SUCCESS when the site holds the certificate; a failure before Init.
        /// </summary>
        public static MIKResult RetrieveIACertificate()
        {
            if (mikCore == null)
            {
                LogService.GetInstance().Error("Intel Authenticate helper used before Init.");
                return MIKResult.FAILED;
            }
            return mikCore.RetrieveIACertificate();
        }
    }
}
