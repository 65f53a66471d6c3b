/*
 * Holds one car road during import. Read fills it from an OSM way element, keeps only roads whose
 * highway tag maps to a class and that have at least two nodes, and puts a reversed one-way road
 * into forward order. The node accessors answer neighbour and end queries by node id, and store
 * writes the Ways row and its ordered Node_Ways rows. Its two insert commands are cached
 * statically through Node.Prepare until Close.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Data.SQLite;
using Router;

namespace Map
{
    /// <summary>
    /// Road while a map is imported: an OSM way that cars use, then the pieces it is split into at
    /// junctions and their one-way copies.
    /// </summary>
    class Way
    {
        public long id;
        /// <summary>
        /// OSM id of the way a piece or copy comes from; -1 for a way read from the file.
        /// </summary>
        public long oldId = -1;
        public bool oneway;
        public int speedLimit;
        public int speedClass;
        public bool roundAbout;
        /// <summary>
        /// OSM node ids in travel order; for a one-way road, the order in which it may be driven.
        /// </summary>
        public List<long> nodes = new List<long>();

        static SQLiteCommand cmdStoreWay;
        static SQLiteCommand cmdStoreNode;

        /// <summary>
        /// Reads a way element; false when it is no road for cars.
        /// </summary>
        public bool Read(XmlReader Reader)
        {
            id = long.Parse(Reader.GetAttribute("id"));
            string highway = null;
            string onewayTag = null;
            // A self-closing way has no children, and reading on would consume the next element;
            // it then fails the node-count check.
            if (!Reader.IsEmptyElement)
            {
                while (Reader.Read())
                {
                    if (!Reader.IsStartElement()) break;
                    if (Reader.Name == "nd")
                    {
                        nodes.Add(long.Parse(Reader.GetAttribute("ref")));
                    }
                    else if (Reader.Name == "tag")
                    {
                        string v = Reader.GetAttribute("v");
                        // Unknown keys are ignored; for a repeated key the last value wins.
                        switch (Reader.GetAttribute("k"))
                        {
                            case "highway":
                                highway = v;
                                break;
                            case "oneway":
                                onewayTag = v;
                                break;
                            case "junction":
                                roundAbout = v == "roundabout";
                                break;
                            case "maxspeed":
                                int digits = 0;
                                while (digits < v.Length && char.IsDigit(v[digits])) digits++;
                                if (digits > 0) speedLimit = int.Parse(v.Substring(0, digits));
                                break;
                        }
                    }
                }
            }

            Class? roadClass = getClass(highway);
            // id, tags and nodes are already filled when false is returned.
            if (roadClass == null || nodes.Count < 2) return false;
            speedClass = (int)roadClass.Value;

            // A roundabout is one-way in OSM unless it is tagged otherwise.
            oneway = onewayTag == "yes" || onewayTag == "true" || onewayTag == "1" || onewayTag == "-1" || (roundAbout && onewayTag != "no");
            // -1 means one-way against the drawn direction, so reversing makes nodes[0] the entry
            // end.
            if (onewayTag == "-1") nodes.Reverse();
            return true;
        }

        /// <summary>
        /// Link roads share the class of their main road; any other or missing highway value gives
        /// null, which Read treats as no car road.
        /// </summary>
        static Class? getClass(string highway)
        {
            switch (highway)
            {
                case "motorway":
                case "motorway_link":
                case "trunk":
                case "trunk_link":
                    return Class.motorway;
                case "primary":
                case "primary_link":
                    return Class.primary;
                case "secondary":
                case "secondary_link":
                    return Class.secondary;
                case "tertiary":
                case "tertiary_link":
                    return Class.tertiary;
                case "unclassified":
                case "residential":
                case "living_street":
                case "road":
                    return Class.residential;
                case "service":
                    return Class.service;
                default:
                    return null;
            }
        }

        public long? getFirstNodeId()
        {
            if (nodes.Count == 0) return null;
            return nodes[0];
        }

        public long? getLastNodeId()
        {
            if (nodes.Count == 0) return null;
            return nodes[nodes.Count - 1];
        }

        public long? getPrevNodeId(long nodeId)
        {
            // IndexOf finds the first occurrence, so on a closed way the shared end node counts as
            // the start; an index of 0 or -1 gives null.
            int index = nodes.IndexOf(nodeId);
            if (index <= 0) return null;
            return nodes[index - 1];
        }

        public long? getNextNodeId(long nodeId)
        {
            int index = nodes.IndexOf(nodeId);
            // Null when the node is absent or is the last one.
            if (index < 0 || index + 1 >= nodes.Count) return null;
            return nodes[index + 1];
        }

        public Node getLastNode(SortedDictionary<long, Node> wayNodes)
        {
            Node node = null;
            long? last = getLastNodeId();
            // Stays null when the way is empty or its last node is not in wayNodes.
            if (last != null) wayNodes.TryGetValue(last.Value, out node);
            return node;
        }

        /// <summary>
        /// Writes one Ways row and the way's nodes in order to Node_Ways.
        /// </summary>
        public void store(SQLiteConnection conn)
        {
            // @RoundAbout fills both RoundAbout and IsRoundabout, so six parameters serve seven
            // columns.
            SQLiteCommand cmd = Node.Prepare(ref cmdStoreWay, conn, "INSERT INTO Ways(Id,SpeedLimit,Class,RoundAbout,OldId,Name,IsRoundabout) VALUES(@Id,@SpeedLimit,@Class,@RoundAbout,@OldId,@Name,@RoundAbout)",
                "@Id", "@SpeedLimit", "@Class", "@RoundAbout", "@OldId", "@Name");
            cmd.Parameters[0].Value = id;
            cmd.Parameters[1].Value = speedLimit;
            cmd.Parameters[2].Value = speedClass;
            cmd.Parameters[3].Value = roundAbout;
            cmd.Parameters[4].Value = oldId;
            cmd.Parameters[5].Value = "";
            cmd.ExecuteNonQuery();

            cmd = Node.Prepare(ref cmdStoreNode, conn, "INSERT INTO Node_Ways(WayId,NodeId,[Index]) VALUES(@WayId,@NodeId,@Index)", "@WayId", "@NodeId", "@Index");
            // Index is the node's position counted from 0, so reading the rows back by Index
            // rebuilds the order.
            for (int i = 0; i < nodes.Count; i++)
            {
                cmd.Parameters[0].Value = id;
                cmd.Parameters[1].Value = nodes[i];
                cmd.Parameters[2].Value = i;
                cmd.ExecuteNonQuery();
            }
        }

        public static void Close()
        {
            // Releases the shared commands so the next store prepares them again.
            Node.Dispose(ref cmdStoreWay);
            Node.Dispose(ref cmdStoreNode);
        }
    }
}
