using IXVEVO.Server.MIK.Logger;

namespace IXVEVO.Server.MIK.SDKCore.Helper
{
    /// <summary>
    /// Keeps the two anti-replay counters that signed BIOS settings carry (linear and
    /// half-linear). Each signature takes the next value; the values live in the site control file
    /// between sessions, so a counter never repeats.
    /// </summary>
    public class AntiReplayCounterMgr
    {
        private const string sCounterPropertyName = "MIKAntiReplayCounter";
        private static ILogger log = LogService.GetInstance();
        private readonly MIKSCCM mikSCCM;
        private uint linearCounter;
        private uint halfLinearCounter;

        public AntiReplayCounterMgr(MIKSCCM mikSCCM)
        {
            this.mikSCCM = mikSCCM;
        }

        /// <summary>
        /// Reads the stored counters; a site that has none yet starts both at 0.
        /// </summary>
        public void InitCounters()
        {
            linearCounter = 0;
            halfLinearCounter = 0;
            if (!mikSCCM.RetriveARCounter(sCounterPropertyName, ref linearCounter, ref halfLinearCounter))
            {
                log.Info("No anti-replay counters stored on the site, starting from 0");
            }
        }

        /// <summary>
        /// Advances the chosen counter and returns its new value.
        /// </summary>
        public uint GetARCounter(bool isHalfLinear)
        {
            return isHalfLinear ? ++halfLinearCounter : ++linearCounter;
        }

        /// <summary>
        /// Stores both counters in the site control file.
        /// </summary>
        public void SaveCounters()
        {
            mikSCCM.StoreARCounter(sCounterPropertyName, linearCounter.ToString(), halfLinearCounter.ToString());
        }
    }
}
