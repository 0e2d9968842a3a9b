/*
 * Base class for items upgraded through named parameters. It keeps the chosen upgrade index for
 * each parameter ID in a serialized dictionary. Subclasses supply the parameters through
 * GetParameter, and SetUpgradeIndex accepts only indices for which that parameter has an upgrade.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using pellavel.store;

namespace rpg.gameitem
{
    public abstract class UpgradableGameItem : GameItemInstance, IUpgradableGood
    {
        public abstract IUpgradeParameter[] parameters
        {
            get;
        }

        public abstract IUpgradeParameter GetParameter(string parameterID);

        public abstract string upgradeParameterName
        {
            get;
        }

        public abstract int upgradeIndex
        {
            get;
        }

        protected UpgradableGameItem(string itemID, string instanceID) : base(itemID, instanceID)
        {}

        protected UpgradableGameItem()
        {}

        /// <summary>
        /// Determines wether item changed from default item
        /// </summary>
        /// <value><c>true</c> if changed; otherwise, <c>false</c>.</value>
        public override bool changed
        {
            // True as soon as any parameter has an index above 0. An empty dictionary counts as
            // unchanged.
            get { return m_upgradeIndices.Any(kv => kv.Value > 0); }
        }
        /// <summary>
        /// Maps the interface's instanceID to the inherited instanceID.
        /// </summary>
        string IInstance.instanceID
        {
            get { return instanceID; }
        }
        /// <summary>
        /// Returns -1 for a null or empty ID, and 0 for a parameter that has never been set.
        /// </summary>
        public int GetUpgradeIndex(string parameterID)
        {
            if (string.IsNullOrEmpty(parameterID))
            {
                return -1;
            }
            int index;
            return m_upgradeIndices.TryGetValue(parameterID, out index) ? index : 0;
        }
        /// <summary>
        /// The parameter must exist and must return an upgrade at that index. There is no ordering
        /// check, so the index can jump, for example from 0 straight to 3.
        /// </summary>
        public bool SetUpgradeIndex(string parameterID, int upgradeIndex)
        {
            if (string.IsNullOrEmpty(parameterID) || upgradeIndex < 0)
            {
                return false;
            }

            IUpgradeParameter param = GetParameter(parameterID);
            if (param == null)
            {
                return false;
            }

            IUpgrade upgrade = param.GetUpgrade(upgradeIndex);
            if (upgrade == null)
            {
                return false;
            }
            m_upgradeIndices[parameterID] = upgradeIndex;

            return true;
        }

        [DataMember]
        Dictionary<string, int> m_upgradeIndices = new Dictionary<string, int>();

        /// <summary>
        /// Throws if the subclass's GetParameter returns null for its own upgradeParameterName.
        /// </summary>
        public int upgradeCount
        {
            get { return GetParameter(upgradeParameterName).upgradeCount; }
        }
    }
}
