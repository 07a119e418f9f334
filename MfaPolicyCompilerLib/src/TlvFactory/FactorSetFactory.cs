/*
 * Turns a factor set into a TlvDictionary of one nested dictionary per factor instance, all under
 * one tag, followed by a single nested dictionary for the set's continuous settings. The
 * continuous entry is added even when the set has no factor instances.
 */
using MfaPolicyCompilerLib.ObjectModel;

namespace MfaPolicyCompilerLib.TlvFactory
{
    public class FactorSetFactory :ITlvDictionaryFactory<FactorSetType>
    {
        public TlvDictionary Create(FactorSetType factorSet)
        {
            var tlv = new TlvDictionary();
            AddFactorInstancesToTlv(tlv, factorSet);
            AddContinuousToTlv(tlv, factorSet);
            return tlv;
        }
        private void AddFactorInstancesToTlv(TlvDictionary tlv, FactorSetType factorSet)
        {
            if (factorSet.FactorInstances == null)
                return;
            // One FactorInstanceFactory serves every instance in the set; it has no fields, so
            // nothing carries over between calls.
            var factorInstanceFactory = new FactorInstanceFactory();
            foreach (var factorInstance in factorSet.FactorInstances)
                {
                    tlv.Add(TlvTag.FACTOR_SET_FACTOR_INST, factorInstanceFactory.Create(factorInstance));
                }
        }

        /// <summary>
        /// Continuous is read without a null check. A set written without a Continuous element
        /// holds the default one that FactorSetType starts with.
        /// </summary>
        private void AddContinuousToTlv(TlvDictionary tlv, FactorSetType factorSet)
        {
            var continuousFactory = new ContinuousFactory();
            tlv.Add(TlvTag.FACTOR_SET_CONTINUOUS, continuousFactory.Create(factorSet.Continuous));
        }
    }
}
