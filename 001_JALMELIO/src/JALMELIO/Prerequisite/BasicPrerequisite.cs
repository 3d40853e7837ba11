/*
 * Checks one value of a prerequisite tree: Parse adds its single id to the shared key set, and
 * Eval reads that id's value from the map and passes when it is at least operand.
 */
using System;
using System.Collections.Generic;

namespace JALMELIO.Prerequisite
{
    /// <summary>
    /// One check: the player's value for prerequisiteId (a requirement's level, a hero's level...)
    /// must reach operand.
    /// </summary>
    [Serializable]
    public class BasicPrerequisite : BasePrerequisite
    {
        public int prerequisiteId;
        public int operand;

        public bool _Eval(int value)
        {
            return value >= operand;
        }

        public override void Parse(ref HashSet<int> keys)
        {
            if (keys == null)
            {
                keys = new HashSet<int>();
            }
            keys.Add(prerequisiteId);
        }

        public override bool Eval(Dictionary<int, int> values, ref int failureId, ref int failureValue)
        {
            int value;
            // A null map or a missing id counts as 0, so an operand of 0 or below always passes.
            if (values == null || !values.TryGetValue(prerequisiteId, out value))
            {
                value = 0;
            }
            if (_Eval(value))
            {
                return true;
            }
            // The refs are written only on failure; a pass leaves whatever the caller held.
            failureId = prerequisiteId;
            failureValue = operand;
            return false;
        }

        public override int CompareTo(BasePrerequisite other)
        {
            int order = base.CompareTo(other);
            BasicPrerequisite basic = other as BasicPrerequisite;
            // Only two basic checks that tie in the base order are ordered further, by id and then
            // by operand.
            if (order != 0 || basic == null)
            {
                return order;
            }
            order = prerequisiteId.CompareTo(basic.prerequisiteId);
            return order != 0 ? order : operand.CompareTo(basic.operand);
        }
    }
}
