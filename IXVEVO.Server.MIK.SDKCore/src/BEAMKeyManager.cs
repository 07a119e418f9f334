/*
 * Produces signatures for settings for one site server at a time, through a single shared instance
 * chosen by Instance. The first GenerateBEAMSignature call after a reset runs Init, which builds
 * the signature settings, fetches the signing certificate from P21 storage, loads the anti-replay
 * counters and joins them in a signature generator; later calls reuse that generator. The init
 * flag is static while the generator and counters belong to the instance, which is why Instance
 * resets the flag whenever it swaps instances. SaveCounters persists counters only once Init has
 * run.
 */
using IXVEVO.Server.MIK.Logger;
using IXVEVO.Server.MIK.SDK;
using IXVEVO.Server.MIK.SDKCore.Helper;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;


namespace IXVEVO.Server.MIK.SDKCore
{
    class BEAMKeyManager
    {
        protected static ILogger log = LogService.GetInstance();
        private static BEAMKeyManager instance = null;
        MIKSCCM m_MIKSCCM;
        /// <summary>
        /// Static, so it outlives any one instance; Instance clears it through Reset whenever it
        /// creates a new one.
        /// </summary>
        private static bool isInit = false;
        

        /// <summary>
        /// Later calls for the same site server return the existing instance; a call for another
        /// site server replaces it, so each site signs with its own keys and counters. A kept
        /// instance whose connection was closed (its core was collected) is replaced as well. A
        /// replacement is reset, so its first signing call loads its own keys and counters.
        /// </summary>
        public static BEAMKeyManager Instance(MIKSCCM mikSCCM)
        {
            if (instance == null || !instance.m_MIKSCCM.m_bIsConnected || instance.m_MIKSCCM.GetSiteServerName() != mikSCCM.GetSiteServerName())
            {
                instance = new BEAMKeyManager(mikSCCM);
                Reset();
            }

            return instance;
        }

        BEAMSignatureGenerator signatureGenerator = null;
        AntiReplayCounterMgr replayCounterMgr = null;
        private BEAMKeyManager(MIKSCCM mikSCCM)
        {
            m_MIKSCCM = mikSCCM;
        }

        public static void Reset()
        {
            isInit = false;
            log.Info("BEAMKeyManager Reset is called");
        }

        private void Init()
        {
            if (!isInit)
            {
                SignatureConfign signatureConfign = RetrieveSignatureConfign();
                
                CertificateServiceProvider certificateServiceProvider = RetrieveCertificateConfign();

                //init counter
                replayCounterMgr = new AntiReplayCounterMgr(m_MIKSCCM);
                // Counters are loaded only after the certificate fetch has returned, so a failed
                // fetch throws before any counter state is built.
                replayCounterMgr.InitCounters();

                // A certificate that could not be retrieved has already thrown
                // MIKCertificateFetchException, so isInit stays false and the next call tries again.
                if (signatureConfign != null && certificateServiceProvider != null)
                {
                    signatureGenerator = new BEAMSignatureGenerator(signatureConfign, certificateServiceProvider, replayCounterMgr);
                }
                isInit = true;
                log.Info("BEAMKeyManager Init() is called");
            }
        }

        public Dictionary<BCUSetting, string> GenerateBEAMSignature(Dictionary<BCUSetting, string> keyValuePairs)
        {
            Init();
            // Keys are copied to a list first so the loop walks a snapshot while each value in the
            // same dictionary is overwritten with its signature; the caller's dictionary is
            // changed in place and returned.
            foreach (BCUSetting settingItem in keyValuePairs.Keys.ToList())
            {
                string Auth = signatureGenerator.GetSignature(settingItem);
                keyValuePairs[settingItem] = Auth;
                log.Info($"settingName:{settingItem.ToString()} Auth:{Auth}");
            }

            return keyValuePairs;
        }

        private MIKResult RetrieveSignKey(out byte[] certificateBytes)
        {
            P21Utils p21Utils = new P21Utils(m_MIKSCCM);
            MIKResult ret = p21Utils.RetrieveP21Certificate(P21Data.sP21CertificateSKKey, out certificateBytes);
            // A failed P21 result is passed back unchanged; only a success that delivers no bytes
            // throws here.
            if (ret != MIKResult.SUCCESS)
            {
                return ret;
            }
            if(certificateBytes == null)
            {
                throw new MIKCertificateFetchException();
            }
            return MIKResult.SUCCESS;
        }

        private SignatureConfign RetrieveSignatureConfign()
        {
            return new SignatureConfign(1,0,"xyz");
        }

        private void SaveSignatureConfign(SignatureConfign signatureConfign)
        {
            MemoryStream stream = new MemoryStream();
            var ser = new DataContractSerializer(typeof(SignatureConfign));
            ser.WriteObject(stream, signatureConfign);
            string json = stream.ToString();
        }

        private CertificateServiceProvider RetrieveCertificateConfign()
        {
            byte[] certificateBytes;
            // Any non-success result becomes an exception, so a provider is never returned without
            // key bytes; the certificate is opened with an empty password.
            if(RetrieveSignKey(out certificateBytes) == MIKResult.SUCCESS)
            {
                return new CertificateServiceProvider(certificateBytes, "");
            }
            throw new MIKCertificateFetchException();
        }

        public void SaveCounters()
        {
            // Before Init there are no counters to save, so the call does nothing.
            if(isInit) replayCounterMgr.SaveCounters();
        }
    }
}
