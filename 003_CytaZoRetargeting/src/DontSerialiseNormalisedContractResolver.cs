/*
 * Hides the computed normalized member of Quaternion and Vector3 from Json.NET output; every other
 * member keeps Json.NET's default handling.
 */
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Reflection;

namespace CytaZo.Retargeting {
    public class DontSerialiseNormalisedContractResolver : DefaultContractResolver
    {
        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization serialization)
        {
            JsonProperty property = base.CreateProperty(member, serialization);
            if (member.Name == "normalized")
            {
                if (member.DeclaringType == typeof(Quaternion) || member.DeclaringType == typeof(Vector3))
                {
                    // normalized returns another value of the same type, so serialising it would
                    // nest without end.
                    property.ShouldSerialize = x => false;
                }
            }
            return property;
        }
    }
}
