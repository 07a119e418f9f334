/*
 * Holds the user-facing names of the credential factors as const strings, which the compiler
 * copies into every caller, unlike the static fields of FactorDeclarationName and
 * FactorDefinitionName.
 */
namespace IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity
{
    class UIFactorName
    {
        public const string Password = "Password";
        public const string FingerPrint = "Fingerprint";
        public const string SmartCard = "Smart Card";
        public const string SpareKey = "Spare Key";
        public const string ContactlessCard = "Contactless Card";
        public const string PIN = "PIN";
        public const string ProximityCard = "Proximity Card";
        public const string Bluetooth = "Bluetooth";
        public const string VirtualSmartCard = "Virtual Smart Card";
        public const string RSASecureID = "RSA SecureID";
        public const string IAPin = "Intel PIN";
        public const string IABluetooth = "Intel Bluetooth";
        public const string IAFingerPrint = "Intel Fingerprint";
        public const string IAFaceID = "Intel Face";
        /// <summary>
        /// NoCredential has no counterpart in the two DP name classes; it names the case where no
        /// factor is used.
        /// </summary>
        public const string NoCredential = "No credential at all";
        public const string Face = "Face";
    }
}
