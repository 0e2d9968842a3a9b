/*
 * Condition comparing how many of itemID the player holds, read from callbacks on each query,
 * against amount using compOp. An empty itemID yields false and zero progress.
 */
using System.Runtime.Serialization;
using pellavel.math;

namespace rpg.questsystem
{
    public class ConditionNode_Item : ConditionNode
    {
        public enum CompOp
        {
            GreaterOrEqual,
            Greater,
            Less,
            LessOrEqual,
            Equal
        }

        public override string nodeType => "conditionItemNode";

        [DataMember] public string itemID { get; set; }

        [DataMember] public int amount { get; set; }

		[DataMember] public CompOp compOp { get; set; }

		public override bool conditionResult
        {
            get
            {
                if (string.IsNullOrEmpty(itemID))
                    return false;

                // E.g. holding 3 with amount 5: GreaterOrEqual and Greater give false, while Less
                // and LessOrEqual give true.
                int iAmount = callbacks.getItemAmount(itemID);

                switch (compOp)
                {
                    case CompOp.GreaterOrEqual:
                        return iAmount >= amount;

                    case CompOp.Greater:
                        return iAmount > amount;

                    case CompOp.LessOrEqual:
                        return iAmount <= amount;

                    case CompOp.Less:
                        return iAmount < amount;

                    case CompOp.Equal:
                        return iAmount == amount;
                }

                // Reached only for a compOp value outside the enum.
                return false;
            }
        }

        public override float conditionResultRelative
        {
            get
            {
                if (string.IsNullOrEmpty(itemID))
                    return 0f;

                // Read as float so the ratio below is not integer division.
                float iAmount = callbacks.getItemAmount(itemID);

                // Only GreaterOrEqual and Greater report partial progress, as held over amount
                // clamped to 0..1, e.g. 3 of 5 gives 0.6; other operators report 0.
                switch (compOp)
                {
                    case CompOp.GreaterOrEqual:
                        return (iAmount / amount).Clamp(0f, 1f);

                    case CompOp.Greater:
                        return (iAmount / amount).Clamp(0f, 1f);
                }

                return 0f;
            }
        }
    }
}
