/*
 * Wraps one island parameter row in read-only properties. It holds nothing else and is not
 * serialized.
 */
using xlsdata;

namespace rpg.gameitem {
    public class Island {

        public Island(Islands.Params p) {
            m_params = p;
        }

        public string id {
            get { return m_params.id; }
        }

        public int torchCount {
            get { return m_params.tourch_count; }
        }

        public string buildingType {
            get { return m_params.building; }
        }

        public int buildingLevel {
            get { return m_params.building_level; }
        }
        
        private Islands.Params m_params;
    }
}
