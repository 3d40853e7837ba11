/*
 * Groups child checks into one node of the tree. Parse walks the children so every leaf adds its
 * id to one shared key set. Eval combines their results as an all-of or any-one-of set, chosen by
 * type, and reports a failure through the same refs a leaf uses.
 */
using System;
using System.Collections.Generic;

namespace JALMELIO.Prerequisite
{
    /// <summary>
    /// A set of nodes: met when every node is met (SET, ALL_OF, SET_ALL) or when any one is
    /// (ANY_ONE_OF, SET_ANY_ONE). A null node counts as met; an "any" set with no nodes is met.
    /// </summary>
    [Serializable]
    public class SetPrerequisite : BasePrerequisite
    {
        public List<BasePrerequisite> prerequisites = new List<BasePrerequisite>();

        public bool IsAnyOne
        {
            get { return type == PrerequisiteType.ANY_ONE_OF || type == PrerequisiteType.SET_ANY_ONE; }
        }

        public override void Parse(ref HashSet<int> keys)
        {
            // The set is created when the caller passes null, so all children add to that one
            // instance.
            if (keys == null)
            {
                keys = new HashSet<int>();
            }
            if (prerequisites == null)
            {
                return;
            }
            foreach (BasePrerequisite prerequisite in prerequisites)
            {
                if (prerequisite != null)
                {
                    prerequisite.Parse(ref keys);
                }
            }
        }

        public override bool Eval(Dictionary<int, int> values, ref int failureId, ref int failureValue)
        {
            // A null list passes as well as an empty one, for either kind of set.
            if (prerequisites == null || prerequisites.Count == 0)
            {
                return true;
            }

            if (IsAnyOne)
            {
                // Reports the first failure when none is met.
                int firstFailureId = 0;
                int firstFailureValue = 0;
                bool hasFailure = false;
                foreach (BasePrerequisite prerequisite in prerequisites)
                {
                    // Each child gets fresh refs, so a later child's values cannot overwrite the
                    // first failure kept below.
                    int id = 0;
                    int value = 0;
                    if (prerequisite == null || prerequisite.Eval(values, ref id, ref value))
                    {
                        return true;
                    }
                    if (!hasFailure)
                    {
                        firstFailureId = id;
                        firstFailureValue = value;
                        hasFailure = true;
                    }
                }
                // Reached only when every child failed; for example, children failing with ids 5
                // then 7 report 5.
                failureId = firstFailureId;
                failureValue = firstFailureValue;
                return false;
            }

            foreach (BasePrerequisite prerequisite in prerequisites)
            {
                // Children write straight into the caller's refs. The first failing child stops
                // the loop, and its values are the ones reported.
                if (prerequisite != null && !prerequisite.Eval(values, ref failureId, ref failureValue))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
