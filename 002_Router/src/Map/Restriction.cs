using System;

namespace Map
{
    /// <summary>
    /// Turn restriction at the via node, from the from way onto the to way; OnlyNo is true for an
    /// "only_" restriction and false for a "no_" one. Ordered by via for the binary search in
    /// ImportMap.connectOneways.
    /// </summary>
    class Restriction : IComparable<Restriction>
    {
        public long id;
        public long from;
        public long via;
        public long to;
        public long fromWay;
        public long toWay;
        public bool OnlyNo;

        public int CompareTo(Restriction other)
        {
            return via.CompareTo(other.via);
        }
    }
}
