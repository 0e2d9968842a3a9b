/*
 * Generates instance ids as increasing decimal strings from a serialized counter, so numbering
 * continues after a save is loaded. The first id is "1".
 */
using System.Runtime.Serialization;

namespace rpg.game
{
    [DataContract]
    public class InstanceIDGenerator
    {
        public InstanceIDGenerator()
        {
        }

        [DataMember]
        private int lastInstanceID { get; set; }

        public string GenerateInstanceID()
        {
            return (++lastInstanceID).ToString();
        }
    }
}
