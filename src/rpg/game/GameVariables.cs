/*
 * Stores persistent game variables in one serialized Variables set. Each level gets a nested set
 * keyed by its level id, and global quest variables live in a nested set under a system key. Only
 * m_variables is a data member, so Init re-links m_globalQuestVariables to the nested set after
 * construction and again after deserialization.
 */
using System.Runtime.Serialization;
using rpg.game;
using pellavel;

namespace rpg.game
{
    [DataContract]
    public class GameVariables
    {
        private const string SYSTEM_PREFIX = "sys_";
        private const string GLOBAL_QUEST_VARIABLES = "sys_globalQuestVariables";

        private const string LEVEL_OPEN = "sys_open";

        /// <summary>
        /// The only serialized state; level sets and the global quest set are all stored inside it.
        /// </summary>
        [DataMember]
        private Variables m_variables = new Variables();
        /// <summary>
        /// Reference into m_variables, not saved separately, so writes through it land in the
        /// serialized tree.
        /// </summary>
        private Variables m_globalQuestVariables = new Variables();

        public GameVariables()
        {
            Init();
        }

        /// <summary>
        /// DataContract deserialization does not run the constructor, so without this the global
        /// quest reference would not point into the loaded variables.
        /// </summary>
        [OnDeserialized]
        private void _OnDeserialized(StreamingContext context)
        {
            Init();
        }

        /// <summary>
        /// Reuses a saved global quest set when present; otherwise it creates one and stores it so
        /// later saves include it.
        /// </summary>
        private void Init()
        {
            m_globalQuestVariables = m_variables.GetVariable_Variables(GLOBAL_QUEST_VARIABLES);
            if (m_globalQuestVariables == null)
            {
                m_globalQuestVariables = new Variables();
                m_variables.SetVariable<Variables>(GLOBAL_QUEST_VARIABLES, m_globalQuestVariables);
            }
        }

        public bool IsLevelOpen(string levelID)
        {
            return GetLevelVariables(levelID).GetVariable_Bool(LEVEL_OPEN);
        }
        public void OpenLevel(string levelID)
        {
            GetLevelVariables(levelID).SetVariable_Bool(LEVEL_OPEN, true);
        }

        /// <summary>
        /// Creates and stores an empty set on first access, so reads of an unknown level return its
        /// defaults and still leave an entry behind.
        /// </summary>
        public Variables GetLevelVariables(string levelID)
        {
            Variables vars = m_variables.GetVariable_Variables(levelID);
            if (vars == null)
            {
                vars = new Variables();
                m_variables.SetVariable_Variables(levelID, vars);
            }
            return vars;
        }
        public string GetGlobalQuestVariable(string name)
        {
            return m_globalQuestVariables.GetVariable_String(name);
        }
        public void SetGlobalQuestVariable(string name, string value)
        {
            m_globalQuestVariables.SetVariable_String(name, value);
        }
    }
}
