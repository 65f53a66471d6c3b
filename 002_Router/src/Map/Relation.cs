/*
 * Reads an OSM relation element and turns its restriction tags into Restriction records for
 * ImportMap. Read collects members and the values of restriction tags. GetRestrictions picks the
 * from way, to way and via node from member roles, with fallbacks. getRestrictions then resolves
 * them against the ways already loaded, inferring the via node from a shared endpoint when none is
 * given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Data.SQLite;

namespace Map
{
    class Relation
    {
        private class Member
        {
            public string type;
            public string role;
            public long reference;
        }

        private List<Member> members = new List<Member>();
        /// <summary>
        /// Value of every restriction tag; one Restriction is made per value.
        /// </summary>
        private List<string> restrictionTypes = new List<string>();
        private long id;

        /// <summary>
        /// Adds a restriction per tag value only when both ways are loaded. It stores the via node
        /// and the ids of its neighbours on each way. The from-way lookup falls back from
        /// getPrevNodeId to getNextNodeId, and the to-way lookup does the reverse.
        /// </summary>
        void getRestrictions(List<Restriction> restrictions, SortedDictionary<long, Way> ways, long fromWay, long viaNode, long toWay)
        {
            Way way1, way2;
            ways.TryGetValue(fromWay, out way1);
                    if (way1 == null) return;
            ways.TryGetValue(toWay, out way2);
            if (way2 == null) return;
            // With no via member, the via becomes the first shared endpoint found. For example,
            // ways [A,B,C] and [C,D] give C through the third test.
            if (viaNode == 0) 
            {
                long? fromWay1 = way1.getFirstNodeId();
                long? toWay1 = way1.getLastNodeId();
                long? fromWay2 = way2.getFirstNodeId();
                long? toWay2 = way2.getLastNodeId();

                if (fromWay1 == fromWay2) viaNode = (long)fromWay1;
                else if (fromWay1 == toWay2) viaNode = (long)fromWay1;
                else if (toWay1 == fromWay2) viaNode = (long)toWay1;
                else if (toWay1 == toWay2) viaNode = (long)toWay1;
            }

            foreach (String restrictionType in restrictionTypes)
            {
                Restriction r = new Restriction();
                r.id = id;
                long? fromNode = way1.getPrevNodeId(viaNode);
                if (fromNode == null) fromNode = way1.getNextNodeId(viaNode);
                if (fromNode == null) continue;
                r.from = (long)fromNode;
                r.via = viaNode;
                long? toNode = way2.getNextNodeId(viaNode);
                if (toNode == null) toNode = way2.getPrevNodeId(viaNode);
                if (toNode == null) continue;
                r.to = (long)toNode;
                // Values starting with only_ are flagged; connectOneways treats every other value
                // as a prohibition.
                r.OnlyNo = restrictionType.StartsWith("only_");
                r.fromWay = fromWay;
                r.toWay = toWay;

                restrictions.Add(r);
            }
        }

        public void GetRestrictions(List<Restriction> restrictions, SortedDictionary<long, Way> ways)
        {
            if (restrictionTypes.Count == 0) return;

            long fromWay = 0;
            long toWay = 0;
            long viaNode = 0;

            foreach(Member m in members)
            {
                if(m.role=="from" && m.type=="way") fromWay = m.reference;
                else if(m.role=="to" && m.type=="way") toWay = m.reference;
                else if(m.role=="via" && m.type=="node") viaNode = m.reference;
            }

            // With neither role present, the first two way members are taken in order and
            // restrictions are added in both directions, since the direction is unknown.
            if (fromWay == 0 && toWay == 0)
            {
                foreach (Member m in members)
                {
                    if (m.type == "way")
                    {
                        if (fromWay == 0) fromWay = m.reference;
                        else if (toWay == 0) toWay = m.reference;
                    }
                }
                getRestrictions(restrictions, ways, fromWay, viaNode, toWay);
                getRestrictions(restrictions, ways, toWay, viaNode, fromWay);
            }
            else if (fromWay == 0 || toWay == 0)
            {
                foreach (Member m in members)
                {
                    if (m.type == "way" && m.role.Length == 0)
                    {
                        if (fromWay == 0) fromWay = m.reference;
                        else if (toWay == 0) toWay = m.reference;
                    }
                }
                getRestrictions(restrictions, ways, fromWay, viaNode, toWay);
            }
            else getRestrictions(restrictions, ways, fromWay, viaNode, toWay);
        }

        public void Read(XmlReader Reader)
        {
            // Reads child elements until the first non-start node, the relation's end tag; only
            // tags with key restriction are kept.
            id = long.Parse(Reader.GetAttribute("id"));
            while (Reader.Read())
            {
                if (!Reader.IsStartElement()) break;
                if (Reader.Name == "member")
                {
                    Member m = new Member();
                    m.type = Reader.GetAttribute("type");
                    m.role = Reader.GetAttribute("role");
                    m.reference = long.Parse(Reader.GetAttribute("ref"));
                    members.Add(m);
                }
                else if (Reader.Name == "tag" && Reader.GetAttribute("k") == "restriction")
                {
                    restrictionTypes.Add(Reader.GetAttribute("v"));
                }
            }
        }
    }
}
