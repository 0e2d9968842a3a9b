/*
 * Exposes an interactable's configured parameters as read-only properties. The parameter row is
 * not a data member, so Init fetches it by itemID both in the constructor and again after
 * deserialization.
 */
using System.Runtime.Serialization;
using pellavel.store;
using xlsdata;

namespace rpg.gameitem
{
    [DataContract]
    public class Interactable : GameItem
    {

        /// <summary>
        /// Used by the serializer. OnDeserialized then restores the parameters.
        /// </summary>
        private Interactable()
        {
        }

        public Interactable(string itemID) : base(itemID)
        {
            Init();
        }

        public override GameItem.Type type
        {
            get { return GameItem.Type.Interactable; }
        }

        public string interactableType
        {
            get { return m_params.type; }
        }

        public float duration
        {
            get { return m_params.duration; }
        }

        public float cooldown
        {
            get { return m_params.cooldown; }
        }

        public float value
        {
            get { return m_params.value; }
        }

        public float value2
        {
            get { return m_params.value2; }
        }

        /// <summary>
        /// Both neededItem and giveItem are item IDs read as they stand from the parameter row.
        /// </summary>
        public string neededItem
        {
            get { return m_params.needed_item; }
        }

        public string giveItem
        {
            get { return m_params.give_item; }
        }

        protected override void OnDeserialized() {
            Init();
        }

        private void Init() {
            m_params = GameParamManager.GetInteractable(itemID);
        }
        
        private Interactables.Params m_params;
    }
}
