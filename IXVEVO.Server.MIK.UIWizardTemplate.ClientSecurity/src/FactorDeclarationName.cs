/*
 * Holds factor declaration names as public static strings. Every value equals the field of the
 * same name in FactorDefinitionName except IAPin, so the two classes can be read side by side.
 */
namespace IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity
{
    class FactorDeclarationName
    {
        public static string Password = "DP_Password";
        public static string FingerPrint = "DP_Fingerprint";
        public static string SmartCard = "DP_SmartCard";
        public static string SpareKey = "DP_SpareKey";
        public static string ContactlessCard = "DP_ContactlessCard";
        public static string PIN = "DP_PIN";
        public static string ProximityCard = "DP_ProximityCard";
        public static string Bluetooth = "DP_Bluetooth";
        /// <summary>
        /// The field is named VirtualSmartCard, but its value is DP_VirtualCard.
        /// </summary>
        public static string VirtualSmartCard = "DP_VirtualCard";
        public static string RSASecureID = "DP_RSA";
        /// <summary>
        /// This is the only entry that differs from FactorDefinitionName, where IAPin is
        /// "PtdFactor".
        /// </summary>
        public static string IAPin = "PtdFactor_Decl";
        /// <summary>
        /// IABluetooth, IAFingerPrint and IAFaceID have no DP_ prefix, so IAFaceID's "Face" is not
        /// the same string as Face's "DP_Face".
        /// </summary>
        public static string IABluetooth = "SecureBT";
        public static string IAFingerPrint = "SecureFP";
        public static string IAFaceID = "Face";
        public static string Face = "DP_Face";
    }
}
