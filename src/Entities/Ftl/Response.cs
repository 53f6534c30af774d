using System.Runtime.Serialization;

namespace NorroRa.Entities.Ftl
{
    /// <summary>
    /// An answer of the NorroRa API; <see cref="error"/> is set when the call failed.
    /// </summary>
    [DataContract]
    public class Response
    {
        [DataMember(Name = "error")]
        public string error { get; set; }
    }
}
