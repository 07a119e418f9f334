/*
 * Defines an internal input model for key enrollment and two DataContract shapes with identical
 * member names. KeyEnrollmentModulus maps the model to the JSON contract and then serializes it.
 */
using System;
using System.Runtime.Serialization;

namespace IXVEVO.Server.MIK.SDKCore.Helper.QR
{
    class KeyEnrollmentData
    {
        public String ADGroupName { get; set; }
        public String KeyFileName { get; set; }
    }

    [DataContract]
    public class KeyEnrollmentDataJsonContract
    {
        [DataMember(Name = "ADGroupName")]
        public String ADGroupName { get; set; }

        [DataMember(Name = "KeyFileName")]
        public String KeyFileName { get; set; }
    }

    [DataContract]
    public class KeyEnrollmentDataUriContract
    {
        [DataMember(Name = "ADGroupName")]
        public String ADGroupName { get; set; }

        [DataMember(Name = "KeyFileName")]
        public String KeyFileName { get; set; }
    }
}
