using System.IO;
using System.Text;

namespace MfaPolicyCompilerLib.TlvFactory
{
    /// <summary>
    /// Builds one level of the TLV tree. Byte layout: each entry is its tag (1 byte: the TlvTag's number,
    /// which is its place in the declaration order, from 0), the value's length (4 bytes, little-endian)
    /// and the value: a string as UTF-8, a bool as 1 byte (0/1), an int as 4 bytes little-endian, a nested
    /// dictionary as its own entries. Entries stand in the order they were added; a tag may repeat.
    /// </summary>
    public class TlvDictionary
    {
        private readonly MemoryStream entries = new MemoryStream();

        public void Add(TlvTag tag, string value)
        {
            Write(tag, Encoding.UTF8.GetBytes(value ?? string.Empty));
        }

        public void Add(TlvTag tag, bool value)
        {
            Write(tag, new[] { value ? (byte)1 : (byte)0 });
        }

        public void Add(TlvTag tag, int value)
        {
            Write(tag, LittleEndian(value));
        }

        public void Add(TlvTag tag, TlvDictionary value)
        {
            Write(tag, value.ToArray());
        }

        public byte[] ToArray()
        {
            return entries.ToArray();
        }

        private void Write(TlvTag tag, byte[] value)
        {
            entries.WriteByte((byte)tag);
            entries.Write(LittleEndian(value.Length), 0, 4);
            entries.Write(value, 0, value.Length);
        }

        private static byte[] LittleEndian(int value)
        {
            return new[] { (byte)value, (byte)(value >> 8), (byte)(value >> 16), (byte)(value >> 24) };
        }
    }

    /// <summary>
    /// Builds the TLV dictionary of one object-model item.
    /// </summary>
    public interface ITlvDictionaryFactory<T>
    {
        TlvDictionary Create(T item);
    }

    /// <summary>
    /// Tags of the TLV tree, numbered in declaration order (see TlvDictionary).
    /// </summary>
    public enum TlvTag
    {
        POLICY_SPEC_POLICY_ID,
        POLICY_SPEC_POLICY_VERSION,
        POLICY_SPEC_FORMAT_VERSION,
        POLICY_SPEC_MINIMAL_FORMAT_VERSION,
        POLICY_SPEC_SPEC_VERSION,
        POLICY_SPEC_POLICY_UPDATE,
        POLICY_SPEC_DEFS,
        POLICY_SPEC_DECLS,
        POLICY_DEF_ACTION_DEF,
        POLICY_DEF_FACTOR_DEF,
        ACTION_DEF_NAME,
        ACTION_DEF_ID,
        FACTOR_DEF_NAME,
        FACTOR_DEF_UI,
        FACTOR_DEF_IS_CONTINUOUS,
        FACTOR_DEF_IS_HARDENED,
        FACTOR_DEF_TYPE,
        FACTOR_DEF_PARAMETER_DEFN,
        PARAM_DEF_NAME,
        PARAM_DEF_IS_ENROLLMENT,
        PARAM_DEF_TYPE,
        PARAM_DEF_DEFAULT,
        PARAM_DEF_MAX,
        PARAM_DEF_MIN,
        POLICY_DEC_FACTOR_DECL,
        POLICY_DEC_POLICY_INST,
        FACTOR_DEC_NAME,
        FACTOR_DEC_FACTOR_DEF_NAME,
        FACTOR_DEC_PARAMETER_INST,
        PARAM_INST_DEFINITION_NAME,
        PARAM_INST_VALUE,
        POLICY_INST_POLIICY_ID,
        POLICY_INST_FACTOR_SET,
        FACTOR_SET_FACTOR_INST,
        FACTOR_SET_CONTINUOUS,
        FACTOR_INST_DECLARATION_NAME,
        FACTOR_INST_CONDITION,
        FACTOR_INST_PARAMETER_INST,
        CONTINUOUS_FORCE_CONT,
        CONTINUOUS_DISCONNECT_CHK,
        CONTINUOUS_RECONNECT_CHK
    }
}
