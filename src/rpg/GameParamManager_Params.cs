/*
 * A Unity component that holds references to the parameter tables through serialized private
 * fields. It exposes them read-only through the GameParamManager.IParams properties.
 * GameParamManager.Init loads this component from resources and reads every table through those
 * properties, so each field needs a table assigned before Init runs.
 */
using UnityEngine;
using rpg.gameitem;

namespace rpg
{
    public class GameParamManager_Params : MonoBehaviour, GameParamManager.IParams
    {
        /// <summary>
        /// SerializeField lets Unity store and assign these private fields in the editor while code
        /// only sees the getters below.
        /// </summary>
        [SerializeField]
        private xlsdata.Weapons _Weapons;
        [SerializeField]
        private xlsdata.Hats _Hats;
        [SerializeField]
        private xlsdata.Items _Items;
        [SerializeField]
        private xlsdata.Buildings _Buildings;
        [SerializeField]
        private xlsdata.Heroes _Heroes;
        [SerializeField]
        private xlsdata.Enemies _Enemies;
        [SerializeField]
        private xlsdata.Islands _Islands;
        [SerializeField]
        private xlsdata.Drops _Drops;
        [SerializeField]
        private xlsdata.DropItems _DropItems;
        [SerializeField]
        private xlsdata.Interactables _Interactables;
        [SerializeField]
        private xlsdata.HP _HP;

        /// <summary>
        /// Each property returns its serialized field unchanged.
        /// </summary>
        public xlsdata.Weapons weapons { get { return _Weapons; } }
        public xlsdata.Hats hats { get { return _Hats; } }
        public xlsdata.Items items { get { return _Items; } }
        public xlsdata.Buildings buildings { get { return _Buildings; } }
        public xlsdata.Heroes heroes { get { return _Heroes; } }
        public xlsdata.Enemies enemies { get { return _Enemies; } }
        public xlsdata.Islands islands { get { return _Islands; } }
        public xlsdata.Drops drops { get { return _Drops; } }
        public xlsdata.DropItems dropItems { get { return _DropItems; } }
        public xlsdata.Interactables interactables { get { return _Interactables; } }
        public xlsdata.HP hp { get { return _HP; } }
    }
}
