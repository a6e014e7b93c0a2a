/*
 * Holds two values and compares pairs without regard to their order.
 */
using System;

namespace System.Collections.Generic
{
    class Pair<T1, T2>
    {
        public T1 Item1 { get; set; }
        public T2 Item2 { get; set; }

        public Pair(T1 item1, T2 item2)
        {
            Item1 = item1;
            Item2 = item2;
        }

        
        /// <summary>
        /// Pairs are equal when the items match in the same or swapped positions, so (1,2) equals
        /// (2,1); a null or non-Pair argument gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as Pair<T1,T2>;
            if (other == null)
                return false;


            if ((other.Item1.Equals(Item1)) && (other.Item2.Equals(Item2)))
                return true;

            if ((other.Item1.Equals(Item2)) && (other.Item2.Equals(Item1)))
                return true;

            return false;
        }

    }
}
