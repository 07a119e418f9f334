/*
 * Holds one property entry (an enforcement flag, an access mode and a value of any runtime type),
 * which can be set at construction, refilled later through FillBCUData and compared field by
 * field.
 */
namespace IXVEVO.Server.MIK.SDK
{
    public class BCUData
    {
        public bool propertyEnforcement;
        public PropertyAccessMode propertyAccessMode;
        public dynamic propertyValue;       // HDD TAG needs to be string as well

        /// <summary>
        /// Defaults to an enforced, read-write entry with no value, so ToString reports the null
        /// case until a value is filled in.
        /// </summary>
        public BCUData()
        {
            propertyEnforcement = true;
            propertyAccessMode = PropertyAccessMode.RD_WR;
            propertyValue = null;
        }

        /// <summary>
        /// Only the value appears in the text; the flag and access mode are left out.
        /// </summary>
        public override string ToString()
        {
            if (propertyValue != null)
                return "Property Value: " + propertyValue.ToString();
            else
                return "BCU Property Value is null.";
        }

        public BCUData(
            bool propertyEnforcement,
            PropertyAccessMode propertyAccessMode,
            dynamic propertyValue)
        {

            // cannot guarantee that the propertyValue is properly formatted for BIOS settings
            this.propertyEnforcement = propertyEnforcement;
            this.propertyAccessMode = propertyAccessMode;
            this.propertyValue = propertyValue;
        }

        /// <summary>
        /// Overwrites all three fields in place, so one instance can be reused.
        /// </summary>
        public void FillBCUData(
            bool propertyEnforcement,
            PropertyAccessMode propertyAccessMode,
            dynamic propertyValue)
        {
            this.propertyEnforcement = propertyEnforcement;
            this.propertyAccessMode = propertyAccessMode;
            this.propertyValue = propertyValue;
        }

        /// <summary>
        /// The value comparison binds at runtime on the actual types, so two equal strings match,
        /// while distinct objects without an == overload compare by reference.
        /// </summary>
        public bool Equals(BCUData other)
        {
            if (this.propertyEnforcement == other.propertyEnforcement
                       && this.propertyAccessMode == other.propertyAccessMode
                       && this.propertyValue == other.propertyValue)
                return true;
            else return false;
        }

    }

}
