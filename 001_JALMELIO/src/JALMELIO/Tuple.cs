/*
 * A two-field pair compared by value. Equals matches the fields with the default equality
 * comparers, and GetHashCode mixes the same fields, so equal pairs hash alike.
 */
using System.Collections.Generic;

namespace JALMELIO
{
    /// <summary>
    /// Mutable pair with value equality, usable as a dictionary key (RealmKey derives from it).
    /// </summary>
    public class Tuple<TFirst, TSecond>
    {
        public TFirst First { get; set; }
        public TSecond Second { get; set; }

        public Tuple()
        {
        }

        public Tuple(TFirst first, TSecond second)
        {
            First = first;
            Second = second;
        }

        public override bool Equals(object obj)
        {
            var other = obj as Tuple<TFirst, TSecond>;
            // A null argument or another type fails here; a subclass instance passes the cast and
            // is compared by its two fields.
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            return EqualityComparer<TFirst>.Default.Equals(First, other.First)
                && EqualityComparer<TSecond>.Default.Equals(Second, other.Second);
        }

        public override int GetHashCode()
        {
            // Null fields hash as 0, and unchecked lets the multiply-add wrap; for example, two
            // null fields give 17 * 31 * 31 = 16337.
            unchecked
            {
                int hash = 17;
                hash = hash * 31 + (First == null ? 0 : First.GetHashCode());
                hash = hash * 31 + (Second == null ? 0 : Second.GetHashCode());
                return hash;
            }
        }

        public override string ToString()
        {
            return string.Format("<{0}, {1}>", First, Second);
        }
    }
}
