/*
 * Turns a factor set's continuous settings into a TlvDictionary with three entries, the
 * force-continuous flag and the disconnect and reconnect checks, each added unconditionally.
 */
using MfaPolicyCompilerLib.ObjectModel;

namespace MfaPolicyCompilerLib.TlvFactory
{
    public class ContinuousFactory : ITlvDictionaryFactory<ContinuousType>
    {
        public TlvDictionary Create(ContinuousType continuous)
        {
            var tlv = new TlvDictionary();
            tlv.Add(TlvTag.CONTINUOUS_FORCE_CONT, continuous.ForceContinuous);
            tlv.Add(TlvTag.CONTINUOUS_DISCONNECT_CHK, continuous.DisconnectCheck);
            tlv.Add(TlvTag.CONTINUOUS_RECONNECT_CHK, continuous.ReconnectCheck);
            return tlv;
        }
    }
}
