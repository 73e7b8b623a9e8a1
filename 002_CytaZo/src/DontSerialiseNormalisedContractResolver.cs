using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine;

namespace CytaZo
{
    /// <summary>
    /// This class is used to specify ignoring normalized on non-unity units as this throws
    /// an exception on deserialisation as it is readonly. The existing ignored attribute
    /// doesn't exist in net core 3.1.
    /// <see cref="https://stackoverflow.com/questions/7021814/json-net-ignore-normalized-property-for-quaternion-and-vector"/>.
    /// </summary>
    public class DontSerialiseNormalisedContractResolver : DefaultContractResolver
    {
        /// <summary>
        /// Stops Json.NET from writing the read-only normalized property of Quaternion and Vector3,
        /// which would fail when read back. The same property name on any other type is still
        /// serialised.
        /// </summary>
        protected override JsonProperty CreateProperty(System.Reflection.MemberInfo member, MemberSerialization serialization)
        {
            JsonProperty prop = base.CreateProperty(member, serialization);
            if (member.Name == "normalized")
            {
                if (member.DeclaringType == typeof(Quaternion) || member.DeclaringType == typeof(Vector3))
                {
                    prop.ShouldSerialize = (instance) => false;
                }
            }
            return prop;
        }
    }
}
