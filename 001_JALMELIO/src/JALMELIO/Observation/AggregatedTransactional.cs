using System.Collections.Generic;

namespace JALMELIO.Observation
{
    /// <summary>
    /// Runs one transaction over several transactionals. Members already inside a transaction opened
    /// elsewhere are left to their owner: only the members this object began are committed by it.
    /// </summary>
    public class AggregatedTransactional : ITransactional
    {
        readonly List<ITransactional> members = new List<ITransactional>();
        readonly List<ITransactional> begun = new List<ITransactional>();

        public AggregatedTransactional(params ITransactional[] transactionals)
        {
            if (transactionals != null)
            {
                foreach (var transactional in transactionals)
                {
                    Add(transactional);
                }
            }
        }

        /// <summary>
        /// Adds a member. Null and repeated members are ignored.
        /// </summary>
        public void Add(ITransactional transactional)
        {
            if (transactional != null && !members.Contains(transactional))
            {
                members.Add(transactional);
            }
        }

        /// <summary>
        /// True when at least one member began a transaction because of this call.
        /// </summary>
        public bool BeginTransaction()
        {
            bool any = false;
            foreach (var member in members)
            {
                if (member.BeginTransaction())
                {
                    begun.Add(member);
                    any = true;
                }
            }
            return any;
        }

        public void CommitTransaction(bool fake = false)
        {
            // Copied first: a commit notifies observers, which may begin new transactions here.
            var toCommit = begun.ToArray();
            begun.Clear();
            foreach (var member in toCommit)
            {
                member.CommitTransaction(fake);
            }
        }
    }
}
