/*
 * Groups four public string fields, each null until set, with no logic.
 */
namespace IXVEVO.Server.MIK.SDKCore.Plugins
{
    public class IAData
    {
        public string iaBlob;
        public string iaPublicKey;
        public string iaThumbPrint;
        public string iaRawPolicyXML;
    }
}
