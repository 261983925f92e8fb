using System;
using System.Collections.Generic;

namespace ObvaVex.Collections
{
    /// <summary>A list of pairs, with an <see cref="Add(T1, T2)"/> that takes the two items.</summary>
    public class TupleList<T1, T2> : List<Tuple<T1, T2>>
    {
        /// <summary>Appends the pair (<paramref name="item1"/>, <paramref name="item2"/>).</summary>
        public void Add(T1 item1, T2 item2)
        {
            Add(Tuple.Create(item1, item2));
        }
    }
}
