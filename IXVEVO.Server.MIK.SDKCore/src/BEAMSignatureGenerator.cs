/*
 * Builds a binary record for one BCU setting, signs it through the certificate service provider,
 * and returns Base64 of the record header and machine ID followed by the signature. GetSignature
 * calls GenerateSignBuffer, which draws a counter from the anti-replay counter manager on every
 * call.
 */
using System;
using System.Collections.Generic;
using System.Text;
using IXVEVO.Server.MIK.SDKCore.Helper;

namespace IXVEVO.Server.MIK.SDKCore
{
    /// <summary>
    /// Signature Generator provider.
    /// </summary>
    class BEAMSignatureGenerator
    {
        /// <summary>
        /// Signature Configuration information
        /// </summary>
        private SignatureConfign signConfign;
        
        /// <summary>
        /// Certificate Service Provider information
        /// </summary>
        private CertificateServiceProvider certServiceProvider;

        AntiReplayCounterMgr replayCounterMgr = null;

        /// <summary>
        /// Signature Generator constructor
        /// </summary>
        /// <param name="signatureConfign">Signature Configuration information</param>
        /// <param name="certificateServiceProvider">Certificate Service Provider information</param>
        public BEAMSignatureGenerator(SignatureConfign signatureConfign, CertificateServiceProvider certificateServiceProvider, AntiReplayCounterMgr replayCtrMgr)
        {
            signConfign = signatureConfign;
            certServiceProvider = certificateServiceProvider;
            replayCounterMgr = replayCtrMgr;
        }

        /// <summary>
        /// generate signature buffer
        /// </summary>
        /// <param name="BCUsetting">BCU setting information</param>
        /// <returns>return the signature buffer generated</returns>
        private byte[] GenerateSignBuffer(BCUSetting BCUsetting)
        {
            // Always false here; it is passed to the counter manager and also stored as byte 5 of
            // the record.
            bool isHalfLinear = false;

            byte[] Counter = BitConverter.GetBytes(replayCounterMgr.GetARCounter(isHalfLinear));

            // The fixed part is version, two length fields, flag, counter and role byte: 11 bytes
            // with a four-byte counter, which is where the machine ID starts. Example: a 16-byte
            // machine ID, 10-byte name and 4-byte value give 41 bytes.
            byte[] SignBuffer = new byte[BCUsetting.SettingName.Length + BCUsetting.SettingValue.Length + 1 + 1 + 2 + 2 + Counter.Length + signConfign.MachineID.Length + 1];

            byte[] SettingNameLength = BitConverter.GetBytes(BCUsetting.SettingName.Length);

            byte[] SettingValueLength = BitConverter.GetBytes(BCUsetting.SettingValue.Length);

            SignBuffer[0] = signConfign.Version;

            // Only the two low-order bytes of each int length are kept, so each length field holds
            // 0 to 65535.
            SignBuffer[1] = SettingNameLength[0];
            SignBuffer[2] = SettingNameLength[1];

            SignBuffer[3] = SettingValueLength[0];
            SignBuffer[4] = SettingValueLength[1];

            SignBuffer[5] = Convert.ToByte(isHalfLinear);

            Counter.CopyTo(SignBuffer, 6);

            // Offset 10 assumes the counter filled offsets 6 to 9.
            SignBuffer[10] = signConfign.RoleID;

            signConfign.MachineID.CopyTo(SignBuffer, 11);
            
            BCUsetting.SettingName.CopyTo(SignBuffer, 11 + signConfign.MachineID.Length);
            BCUsetting.SettingValue.CopyTo(SignBuffer, 11 + signConfign.MachineID.Length + BCUsetting.SettingName.Length);

            return SignBuffer;
        }

        /// <summary>
        /// generate signature 
        /// </summary>
        /// <param name="BCUsetting">BCU setting information</param>
        /// <returns>return the base64 string generated</returns>
        public string GetSignature(BCUSetting BCUsetting)
        {
            byte[] SignBuffer = GenerateSignBuffer(BCUsetting);
            // Header plus machine ID; the name and value are signed but not copied into the
            // output. In the 41-byte example this is 27.
            int SignLength = SignBuffer.Length - (BCUsetting.SettingName.Length + BCUsetting.SettingValue.Length);

            byte[] SignResult = certServiceProvider.SignDataBuffer(SignBuffer);

            // Room for a 256-byte signature; a shorter one leaves trailing zeros.
            byte[] SignatureBuffer = new byte[SignLength + 256];

            Array.Clear(SignatureBuffer, 0, SignatureBuffer.Length);

            Buffer.BlockCopy(SignBuffer, 0, SignatureBuffer, 0, SignLength);

            // Signature bytes are stored reversed: the last byte of SignResult lands at
            // SignLength.
            for (int i = 0; i < SignResult.Length; i++)
            {
                SignatureBuffer[SignLength + i] = SignResult[SignResult.Length - i - 1];
            }

            string BCUSignature = Convert.ToBase64String(SignatureBuffer, 0, SignatureBuffer.Length);

            return BCUSignature;
        }
    }
}
