namespace IXVEVO.Server.MIK.UIWizardTemplate.BiosPasswordPlugin
{
    /// <summary>
    /// The page's own navigation checks: it can always be shown, and an enabled Sure Admin needs
    /// a created key whose settings were not changed afterwards.
    /// </summary>
    public partial class EnhancedBIOSAuthMode
    {
        public bool PreInitialise(string currentTabPageName)
        {
            return true;
        }

        public bool PostValidate(string tabPageName, out string message)
        {
            message = IsBeamEnabled && IsBeamKeysChanged() ? Properties.Resources.BEAM_Key_Error : "";
            return message.Length == 0;
        }

        public bool PreSavePolicyCheck(out string errorMessage)
        {
            errorMessage = IsBeamEnabled && string.IsNullOrEmpty(Modulus) ? Properties.Resources.beamError1 : "";
            return errorMessage.Length == 0;
        }
    }
}
