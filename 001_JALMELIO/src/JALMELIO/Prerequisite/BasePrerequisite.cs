using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace JALMELIO.Prerequisite
{
    /// <summary>
    /// A node of a prerequisite tree: a single check (BasicPrerequisite) or a set of nodes
    /// (SetPrerequisite). Parse lists the ids the tree reads; Eval checks the tree against the
    /// player's values by id and reports the first failing id and the value it wanted.
    /// </summary>
    [Serializable]
    [JsonConverter(typeof(BasePrerequisiteConverter))]
    public abstract class BasePrerequisite : IComparable<BasePrerequisite>
    {
        public PrerequisiteType type;

        public bool IsSet
        {
            get { return IsSetType(type); }
        }

        public static bool IsSetType(PrerequisiteType prerequisiteType)
        {
            switch (prerequisiteType)
            {
                case PrerequisiteType.SET:
                case PrerequisiteType.ALL_OF:
                case PrerequisiteType.SET_ALL:
                case PrerequisiteType.ANY_ONE_OF:
                case PrerequisiteType.SET_ANY_ONE:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Adds every id the tree reads to keys.
        /// </summary>
        public abstract void Parse(ref HashSet<int> keys);

        /// <summary>
        /// True when met; an id missing from values counts as 0.
        /// </summary>
        public abstract bool Eval(Dictionary<int, int> values, ref int failureId, ref int failureValue);

        /// <summary>
        /// Single checks come before sets, then by type and id.
        /// </summary>
        public virtual int CompareTo(BasePrerequisite other)
        {
            if (other == null)
            {
                return -1;
            }
            int order = IsSet.CompareTo(other.IsSet);
            if (order != 0)
            {
                return order;
            }
            return type.CompareTo(other.type);
        }
    }
}
