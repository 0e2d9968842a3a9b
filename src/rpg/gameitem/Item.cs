/*
 * Models a usable item whose type and value come from its parameter row. Init looks the row up by
 * itemID and builds the price from the row's cost columns. It runs on construction and again after
 * deserialization, because neither the row nor the price is stored.
 */
using pellavel.store;
using xlsdata;

namespace rpg.gameitem {

    public class Item : GameItem
    {

        private Item()
        {
        }

        public Item(string itemID) : base(itemID)
        {
            Init();
        }

        public override GameItem.Type type
        {
            get { return GameItem.Type.Item; }
        }

        public override IPrice price
        {
            get { return m_price; }
        }

        public string itemType
        {
            get { return m_params.type; }
        }

        public int itemValue
        {
            get { return m_params.value; }
        }

        protected override void OnDeserialized() {
            Init();
        }

        /// <summary>
        /// Each positive cost column becomes one price entry under its currency or resource ID.
        /// Example: sc 10 and hc 0 produce only an "item_sc" entry of 10.
        /// </summary>
        private void Init() {
            m_params = GameParamManager.GetItem(itemID);
            m_price = new Price();

            AddPrice(m_params.sc    , "item_sc");
            AddPrice(m_params.hc    , "item_hc");
            AddPrice(m_params.wood  , "item_wood");
            AddPrice(m_params.item_metal, "item_metal");
            AddPrice(m_params.item_silver,      "item_silver");
            AddPrice(m_params.item_plant_reddope, "item_plant_reddope");
            AddPrice(m_params.item_cloth, "item_cloth");
            AddPrice(m_params.item_plume, "item_plume");
            AddPrice(m_params.item_crystal_green, "item_crystal_green");
        }

        /// <summary>
        /// Amounts of zero or below are skipped, so unused columns add nothing to the price.
        /// </summary>
        private void AddPrice(int amount, string itemID) {
            if (amount <= 0) {
                return;
            }
            m_price.AddPrice(itemID, amount);
        }

        private Price m_price;
        private Items.Params m_params;
    }
}
