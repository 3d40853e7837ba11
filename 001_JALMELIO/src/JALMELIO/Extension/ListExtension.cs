using System.Collections.Generic;
using UnityEngine;

namespace JALMELIO.Extension
{
    public static class ListExtension
    {
        /// <summary>
        /// Shuffles the list (or array) in place: every order is equally likely.
        /// </summary>
        public static void FisherYatesShuffle<T>(this IList<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = Random.Range(0, i + 1);
                T swap = list[i];
                list[i] = list[j];
                list[j] = swap;
            }
        }
    }
}
