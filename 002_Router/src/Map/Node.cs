/*
 * Carries one map point through import. Read parses an OSM node element and its delay tags,
 * storeTemp parks the node in TmpNodes, and LoadTmp reads it back by OSM id. SetNewNodeId records
 * each copy's new id against the OSM id in TmpNewNodes, GetNewNodes and GetOldId follow that
 * mapping in either direction, and store writes a copy to Nodes. The commands live in static
 * fields shared by every instance and, through Prepare and Dispose, by Way, so each stays bound to
 * the connection it was first prepared on until Close clears them.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Data.SQLite;
using Router;

namespace Map
{
    /// <summary>
    /// OSM node while a map is imported: read from the file into TmpNodes, then copied once per
    /// one-way road that passes it and stored in Nodes.
    /// </summary>
    class Node
    {
        /// <summary>
        /// Pairs a way with an order value; store looks only at the way.
        /// </summary>
        public class WayPlace
        {
            public Way way;
            public int order;
        }

        public long id;
        public double lat;
        public double lon;
        /// <summary>
        /// Left at the enum's default unless Read finds a signal or level-crossing tag.
        /// </summary>
        public P2PRouter.DelayTypes delayType;
        public List<WayPlace> ways = new List<WayPlace>();

        static SQLiteCommand cmdStoreTemp;
        static SQLiteCommand cmdLoadTmp;
        static SQLiteCommand cmdSetNewNodeId;
        static SQLiteCommand cmdGetOldId;
        static SQLiteCommand cmdGetNewNodes;
        static SQLiteCommand cmdStore;

        /// <summary>
        /// Prepares the command on first use; Close disposes the cached commands.
        /// </summary>
        internal static SQLiteCommand Prepare(ref SQLiteCommand cmd, SQLiteConnection conn, string text, params string[] parameters)
        {
            // Later calls return the cached command without looking at conn or text, so a command
            // keeps its first connection; callers set Parameters by index, in the order the names
            // are passed.
            if (cmd == null)
            {
                cmd = conn.CreateCommand();
                cmd.CommandText = text;
                foreach (string name in parameters) cmd.Parameters.Add(new SQLiteParameter(name));
                cmd.Prepare();
            }
            return cmd;
        }

        internal static void Dispose(ref SQLiteCommand cmd)
        {
            if (cmd != null) cmd.Dispose();
            // Nulling the field lets the next Prepare build a fresh command.
            cmd = null;
        }

        public void Read(XmlReader Reader)
        {
            id = long.Parse(Reader.GetAttribute("id"));
            lat = double.Parse(Reader.GetAttribute("lat"), ImportMap.osmCulture);
            lon = double.Parse(Reader.GetAttribute("lon"), ImportMap.osmCulture);
            // A self-closing element has no tags, and reading on would move past it into the next
            // element.
            if (Reader.IsEmptyElement) return;
            while (Reader.Read())
            {
                // Stops at the first end tag, normally this node's own closing tag.
                if (!Reader.IsStartElement()) break;
                if (Reader.Name != "tag") continue;
                string k = Reader.GetAttribute("k");
                string v = Reader.GetAttribute("v");
                // When both tags occur, the later one wins.
                if (k == "highway" && v == "traffic_signals") delayType = P2PRouter.DelayTypes.TrafficSignals;
                else if (k == "railway" && v == "level_crossing") delayType = P2PRouter.DelayTypes.RailwayCrossing;
            }
        }

        public void storeTemp(SQLiteConnection conn)
        {
            SQLiteCommand cmd = Prepare(ref cmdStoreTemp, conn, "INSERT INTO TmpNodes(Id,Lat,Lon,DelayType) VALUES(@Id,@Lat,@Lon,@DelayType)", "@Id", "@Lat", "@Lon", "@DelayType");
            cmd.Parameters[0].Value = id;
            cmd.Parameters[1].Value = lat;
            cmd.Parameters[2].Value = lon;
            cmd.Parameters[3].Value = (int)delayType;
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// The node read from the file under this OSM id, or null when the file has none.
        /// </summary>
        public static Node LoadTmp(SQLiteConnection conn, long id)
        {
            SQLiteCommand cmd = Prepare(ref cmdLoadTmp, conn, "SELECT Lat,Lon,DelayType FROM TmpNodes WHERE Id=@Id", "@Id");
            cmd.Parameters[0].Value = id;
            Node node = null;
            using (SQLiteDataReader reader = cmd.ExecuteReader())
            {
                // Only the first row is read; when there is none, the method returns null.
                if (reader.Read())
                {
                    node = new Node();
                    node.id = id;
                    node.lat = reader.GetDouble(0);
                    node.lon = reader.GetDouble(1);
                    node.delayType = (P2PRouter.DelayTypes)reader.GetInt32(2);
                }
            }
            return node;
        }

        public static void SetNewNodeId(SQLiteConnection conn, long oldId, int newId)
        {
            SQLiteCommand cmd = Prepare(ref cmdSetNewNodeId, conn, "INSERT INTO TmpNewNodes(OldId,NewId) VALUES(@OldId,@NewId)", "@OldId", "@NewId");
            cmd.Parameters[0].Value = oldId;
            cmd.Parameters[1].Value = newId;
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// OSM id of a copied node.
        /// </summary>
        public long GetOldId(SQLiteConnection conn)
        {
            SQLiteCommand cmd = Prepare(ref cmdGetOldId, conn, "SELECT OldId FROM TmpNewNodes WHERE NewId=@NewId", "@NewId");
            cmd.Parameters[0].Value = id;
            // With no matching row ExecuteScalar gives null, which Convert.ToInt64 turns into 0.
            return Convert.ToInt64(cmd.ExecuteScalar());
        }

        /// <summary>
        /// The copies of this OSM node, one for each one-way road through it.
        /// </summary>
        public List<Node> GetNewNodes(SQLiteConnection conn, SortedDictionary<long, Node> newNodes)
        {
            SQLiteCommand cmd = Prepare(ref cmdGetNewNodes, conn, "SELECT NewId FROM TmpNewNodes WHERE OldId=@OldId", "@OldId");
            cmd.Parameters[0].Value = id;
            List<Node> nodes = new List<Node>();
            using (SQLiteDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    Node node;
                    // Ids absent from newNodes are skipped, so the list can be shorter than the
                    // rows found.
                    if (newNodes.TryGetValue(reader.GetInt64(0), out node)) nodes.Add(node);
                }
            }
            return nodes;
        }

        /// <summary>
        /// Writes the copy to Nodes with the class and speed limit of the most important road it
        /// lies on, and its OSM id from TmpNewNodes.
        /// </summary>
        public void store(SQLiteConnection conn, SQLiteConnection tmpConn)
        {
            // Starts at service with limit 0, so a copy with no ways is stored as service without
            // a limit.
            int speedClass = (int)Class.service;
            int speedLimit = 0;
            foreach (WayPlace wp in ways)
            {
                // <= keeps the smallest class value and, on a tie, the later way: classes 3 then 1
                // give 1, and two ways of class 1 give the second one's limit.
                if (wp.way.speedClass <= speedClass)
                {
                    speedClass = wp.way.speedClass;
                    speedLimit = wp.way.speedLimit;
                }
            }
            SQLiteCommand cmd = Prepare(ref cmdStore, conn, "INSERT INTO Nodes(Id,Lat,Lon,DelayType,OldId,[Class],SpeedLimit) VALUES(@Id,@Lat,@Lon,@DelayType,@OldId,@Class,@SpeedLimit)",
                "@Id", "@Lat", "@Lon", "@DelayType", "@OldId", "@Class", "@SpeedLimit");
            cmd.Parameters[0].Value = id;
            cmd.Parameters[1].Value = lat;
            cmd.Parameters[2].Value = lon;
            cmd.Parameters[3].Value = (int)delayType;
            // The OSM id is read through tmpConn, which holds TmpNewNodes, while the row itself
            // goes to conn.
            cmd.Parameters[4].Value = GetOldId(tmpConn);
            cmd.Parameters[5].Value = speedClass;
            cmd.Parameters[6].Value = speedLimit;
            cmd.ExecuteNonQuery();
        }

        public static void Close()
        {
            // Each field is disposed and nulled, so a later import prepares new commands on its
            // own connection.
            Dispose(ref cmdStoreTemp);
            Dispose(ref cmdLoadTmp);
            Dispose(ref cmdSetNewNodeId);
            Dispose(ref cmdGetOldId);
            Dispose(ref cmdGetNewNodes);
            Dispose(ref cmdStore);
        }
    }
}
