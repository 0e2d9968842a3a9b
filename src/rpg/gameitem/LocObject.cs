/*
 * A game item that only carries its item ID and reports the LocObject type.
 */
namespace rpg.gameitem {
    public class LocObject : GameItem {
        private LocObject() {}

        public LocObject(string itemID) : base(itemID) {}

        public override GameItem.Type type {
            get { return GameItem.Type.LocObject; }
        }
    }
}
