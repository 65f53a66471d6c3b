/*
 * Converts an OSM XML file into a new SQLite routing map through a fixed sequence of stages that
 * LoadMap runs while a progress form runs on its own thread. Nodes go straight to a temporary
 * table, while ways and turn restrictions stay in memory. Ways are then cut so that every node
 * shared between ways becomes an endpoint, and each piece is copied into one-way ways with their
 * own node copies. Connector ways are then added at each junction, following the restrictions, the
 * node copies are saved, temporary tables are dropped, and P2PRouter computes neighbouring nodes
 * from the finished file. Each stage checks the volatile stopWorking flag that Stop sets, and the
 * shared connOut connection and newId counter must be used in this stage order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Data.SQLite;
using System.IO;
using System.Threading;
using System.Globalization;
using System.Windows.Forms;
using Router;

namespace Map
{
    public class ImportMap
    {
        /// <summary>
        /// en-US culture, whose '.' decimal separator matches how OSM writes coordinates.
        /// </summary>
        public static CultureInfo osmCulture = new CultureInfo("en-US");

        /// <summary>
        /// OSM way id to way. read fills it, splitWays cuts its ways up, createOneways reads it,
        /// and LoadMap then empties and drops it.
        /// </summary>
        SortedDictionary<long, Way> ways = new SortedDictionary<long, Way>();
        /// <summary>
        /// Turn restrictions built from relations while reading; connectOneways searches a sorted
        /// copy of this list.
        /// </summary>
        List<Restriction> restrictions = new List<Restriction>();

        /// <summary>
        /// Next id to hand out. Pieces made by splitWay count up from this large start value.
        /// createOneways resets it to 1, and from then on every one-way way, node copy and
        /// connector takes the next value from this one counter.
        /// </summary>
        long newId = 0x3fffffffffffffff;

        SortedDictionary<long, Node> onenodes = new SortedDictionary<long, Node>();   // id -> node; oneway nodes
        /// <summary>
        /// Every one-way way made by createOneways, forward and reverse; connectOneways adds
        /// connectors at the last node of each.
        /// </summary>
        List<Way> oneways = new List<Way>();   // oneway ways
        /// <summary>
        /// Output database, which also holds the temporary tables every stage works through.
        /// createDatabase opens it, and it is closed at the end of LoadMap or in its finally block.
        /// </summary>
        SQLiteConnection connOut;

        ProgressForm progress;
        /// <summary>
        /// Set by Stop, possibly from the progress form's thread, and polled by every stage;
        /// volatile so that the worker thread sees the change.
        /// </summary>
        volatile bool stopWorking;
        /// <summary>
        /// Signalled by the progress thread once the form object exists, so that LoadMap does not
        /// touch progress while it is still null.
        /// </summary>
        ManualResetEvent progressShown = new ManualResetEvent(false);

        /// <summary>
        /// Router used for the neighbour stage, kept in a field so that Stop can ask it to stop and
        /// the finally block can close it.
        /// </summary>
        P2PRouter r;

        /// <summary>
        /// Asks for the OSM file and the map file to write, imports, and says how it ended.
        /// </summary>
        public void Import()
        {
            OpenFileDialog openDialog = new OpenFileDialog();
            openDialog.Title = "Файл OSM";
            openDialog.Filter = "Файлы OSM (*.osm)|*.osm|Все файлы (*.*)|*.*";
            // Cancelling either dialog ends the method with no import and no message.
            if (openDialog.ShowDialog() != DialogResult.OK) return;

            SaveFileDialog saveDialog = new SaveFileDialog();
            saveDialog.Title = "Файл карты";
            saveDialog.Filter = "Карты (*.db)|*.db|Все файлы (*.*)|*.*";
            // Suggests the OSM file's name without its folder and with a .db extension, e.g.
            // city.osm becomes city.db.
            saveDialog.FileName = Path.ChangeExtension(Path.GetFileName(openDialog.FileName), ".db");
            if (saveDialog.ShowDialog() != DialogResult.OK) return;

            // LoadMap returns false when stopped, so the message tells a finished import from a
            // stopped one; exceptions are not caught here.
            if (LoadMap(openDialog.FileName, saveDialog.FileName))
                MessageBox.Show("Импорт карты завершён", "Импорт карты");
            else
                MessageBox.Show("Импорт карты остановлен", "Импорт карты");
        }

        /// <summary>
        /// Streams the OSM XML one element at a time, so the whole file is never held as a tree.
        /// Nodes go to the temporary table at once. Ways that Way.Read accepts are kept in memory
        /// under their id, and a later way with the same id replaces the earlier one. Each relation
        /// is turned into restrictions immediately, so it can only resolve ways read before it.
        /// </summary>
        void read(String Path)
        {
            XmlReader Reader = XmlReader.Create(Path);
            try
            {
                while (Reader.Read())
                {
                    if (stopWorking) break;
                    // IsStartElement moves past non-content nodes and rejects end tags, leaving
                    // only opening elements for the switch.
                    if (!Reader.IsStartElement()) continue;

                    switch (Reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            if (Reader.Name == "relation")
                            {
                                Relation relation = new Relation();
                                relation.Read(Reader);
                                relation.GetRestrictions(restrictions, ways);
                            }
                            else if (Reader.Name == "node")
                            {
                                Node Node = new Node();
                                Node.Read(Reader);
                                Node.storeTemp(connOut);
                            }
                            else if (Reader.Name == "way")
                            {
                                Way way = new Way();
                                if (way.Read(Reader)) ways[way.id] = way;
                            }
                            break;
                    }
                }
            }
            finally
            {
                // Closes the file even when a parser or database error escapes the loop.
                Reader.Close();
            }
        }

        /// <summary>
        /// Cuts way at nodeIndex: the node there stays as the way's last node and also becomes the
        /// first node of a new way that takes every node after it. For example, nodes [A,B,C,D]
        /// split at 1 leave way as [A,B] and make a new way [B,C,D]. The new way copies the
        /// attributes and keeps the source OSM id in oldId.
        /// </summary>
        void splitWay(Way way, int nodeIndex)
        {
            Way newWay = new Way();
            newWay.id = newId++;
            // A piece cut from a piece keeps pointing at the first OSM way rather than at the
            // intermediate piece.
            if (way.oldId >= 0) newWay.oldId = way.oldId;
            else newWay.oldId = way.id;

            newWay.oneway = way.oneway;
            newWay.speedLimit = way.speedLimit;
            newWay.speedClass = way.speedClass;
            newWay.roundAbout = way.roundAbout;

            newWay.nodes.Add(way.nodes[nodeIndex]);
            // Moves rather than copies nodes, removing at the same index each time as the list
            // shrinks.
            while (nodeIndex + 1 < way.nodes.Count)
            {
                newWay.nodes.Add(way.nodes[nodeIndex + 1]);
                way.nodes.RemoveAt(nodeIndex + 1);
            }

            ways[newWay.id] = newWay;

            // The old rows carry positions from before the cut, so they must go before both ways
            // are inserted afresh; later queries in splitWays then see the new positions.
            SQLiteCommand cmd = connOut.CreateCommand();
            cmd.CommandText = "DELETE FROM TmpNodeWays WHERE Way=@Way";
            cmd.Parameters.AddWithValue("@Way", way.id);
            cmd.ExecuteNonQuery();
            cmd.Dispose();

            updateTmpNodeWays(new Way[] { way, newWay });
        }

        /// <summary>
        /// Records, in each node found in srcNodes, every way that passes through it and its index
        /// there. Ids missing from srcNodes are skipped, and a node that a way visits twice gets
        /// two entries.
        /// </summary>
        void setNodeWays(SortedDictionary<long, Way> srcWays, SortedDictionary<long, Node> srcNodes)
        {
            foreach (Way way in srcWays.Values) for (int i = 0; i < way.nodes.Count; i++)
                {
                    Node node;
                    srcNodes.TryGetValue(way.nodes[i], out node);
                    if (node != null)
                    {
                        Node.WayPlace wp = new Node.WayPlace();
                        wp.way = way;
                        wp.order = i;
                        node.ways.Add(wp);
                    }
                }
        }

        /// <summary>
        /// Same as the dictionary overload, but for a single way. connectOneways later reads these
        /// entries, with index 0 marking a way that starts at the node.
        /// </summary>
        void setNodeWays(Way Way, SortedDictionary<long, Node> srcNodes)
        {
            for (int i = 0; i < Way.nodes.Count; i++)
            {
                Node node;
                srcNodes.TryGetValue(Way.nodes[i], out node);
                if (node != null)
                {
                    Node.WayPlace wp = new Node.WayPlace();
                    wp.way = Way;
                    wp.order = i;
                    node.ways.Add(wp);
                }
            }

        }

        /// <summary>
        /// Writes one TmpNodeWays row per position in each way, with order counting from 0, so a
        /// node repeated in a way gets one row per occurrence. The command is prepared once and its
        /// parameters are reused by index for every row.
        /// </summary>
        void updateTmpNodeWays(ICollection<Way> ways)
        {
            SQLiteCommand cmd = connOut.CreateCommand();
            cmd.CommandText = "INSERT INTO TmpNodeWays(Way,Node,[Order], SpeedClass) VALUES(@Way,@Node,@Order,@SpeedClass)";
            cmd.Parameters.Add("Way", System.Data.DbType.Int64);
            cmd.Parameters.Add("Node", System.Data.DbType.Int64);
            cmd.Parameters.Add("Order", System.Data.DbType.Int32);
            cmd.Parameters.Add("SpeedClass", System.Data.DbType.Int32);
            cmd.Prepare();

            foreach (Way way in ways)
            {
                int order = 0;
                foreach (long node in way.nodes)
                {
                    cmd.Parameters[0].Value = way.id;
                    cmd.Parameters[1].Value = node;
                    cmd.Parameters[2].Value = order;
                    cmd.Parameters[3].Value = way.speedClass;
                    cmd.ExecuteNonQuery();
                    order++;
                }
            }

            cmd.Dispose();
        }

        /// <summary>
        /// Cuts ways so that any node used by more than one TmpNodeWays row is an endpoint of every
        /// way that passes it, leaving each way running only between junctions.
        /// </summary>
        void splitWays()
        {
            updateTmpNodeWays(ways.Values);


            SQLiteCommand cmd = connOut.CreateCommand();
            cmd.CommandText = "SELECT Way,[Order] FROM TmpNodeWays WHERE Node=@Id AND [Order]<>0";
            cmd.Parameters.Add("Id", System.Data.DbType.Int64);
            cmd.Prepare();

            SQLiteCommand connectionCmd = connOut.CreateCommand();
            // Counts rows, not distinct ways, so a node that a single way visits twice is also
            // treated as a junction.
            connectionCmd.CommandText = "SELECT Node FROM TmpNodeWays GROUP BY Node HAVING COUNT(Way)>1";
            SQLiteDataReader nr = connectionCmd.ExecuteReader();
            // Ids are collected first and the reader is closed, because splitWay changes
            // TmpNodeWays while the loop runs.
            List<long> nIds = new List<long>();
            while (nr.Read()) nIds.Add(nr.GetInt64(0));
            nr.Close();
            nr.Dispose();
            connectionCmd.Dispose();
            if (stopWorking) return;

            for (int i = 0; i < nIds.Count; i++)
            {
                if (stopWorking) break;

                bool splitted;
                // After a split the rows for this node have changed, so the query is rerun until a
                // pass finds no interior occurrence. With [A,B,C,D] and junction B, the first pass
                // cuts at order 1. The rerun finds B at order 1 as the last node of [A,B], and at
                // order 0 in [B,C,D], which the query excludes, so the loop ends.
                do
                {
                    splitted = false;
                    cmd.Parameters[0].Value = nIds[i];
                    SQLiteDataReader r = cmd.ExecuteReader();
                    while (r.Read())
                    {
                        Way way = ways[r.GetInt64(0)];
                        int order = r.GetInt32(1);

                        // Order 0 is already excluded and the last position is an endpoint too, so
                        // only interior positions are cut.
                        if (order != 0 && order != way.nodes.Count - 1)
                        {
                            splitWay(way, order);
                            splitted = true;
                            break;
                        }
                    }
                    r.Close();
                    r.Dispose();
                }
                while (splitted);
            }

            cmd.Dispose();
        }

        /// <summary>
        /// Replaces every way with one-way ways that own private copies of their nodes. Each way
        /// always gets a forward copy, and ways not marked oneway also get a reverse copy with the
        /// node order reversed. Every copy gets a fresh id, and TmpNewNodes records which OSM node
        /// it came from, so one junction node ends up as several copies, one per way and direction.
        /// For example, a two-way way [A,B] taken first becomes way 1 with nodes 2 and 3, plus
        /// reverse way 4 with nodes [6,5].
        /// </summary>
        void createOneways()
        {
            // Ids restart at 1. Node ids are cast to int below and stored in int columns, so this
            // counter must stay within int range.
            newId = 1;
            foreach (Way way in ways.Values)
            {
                if (stopWorking) break;

                Way oneWay = new Way();
                oneWay.id = newId;
                newId++;
                if (way.oldId >= 0) oneWay.oldId = way.oldId;
                else oneWay.oldId = way.id;
                oneWay.oneway = true;
                oneWay.speedLimit = way.speedLimit;
                oneWay.speedClass = way.speedClass;
                oneWay.roundAbout = way.roundAbout;
                foreach (long nodeId in way.nodes)
                {
                    Node node = Node.LoadTmp(connOut, nodeId);
                    // Nodes missing from TmpNodes are left out of the copy, so such a way can end
                    // up shorter or empty.
                    if (node != null)
                    {
                        Node onenode = new Node();
                        onenode.id = newId;
                        newId++;
                        Node.SetNewNodeId(connOut, node.id, (int)onenode.id);
                        onenode.lat = node.lat;
                        onenode.lon = node.lon;
                        onenode.delayType = node.delayType;
                        onenodes[onenode.id] = onenode;
                        oneWay.nodes.Add(onenode.id);
                    }
                }
                setNodeWays(oneWay, onenodes);
                oneWay.store(connOut);
                oneways.Add(oneWay);

                if (!way.oneway)
                {
                    Way revWay = new Way();
                    revWay.id = newId;
                    newId++;
                    if (way.oldId >= 0) revWay.oldId = way.oldId;
                    else revWay.oldId = way.id;
                    revWay.oneway = true;
                    revWay.speedLimit = way.speedLimit;
                    revWay.speedClass = way.speedClass;
                    revWay.roundAbout = way.roundAbout;
                    foreach (long nodeId in way.nodes)
                    {
                        Node node = Node.LoadTmp(connOut, nodeId);
                        if (node != null)
                        {
                            Node onenode = new Node();
                            onenode.id = newId;
                            newId++;
                            Node.SetNewNodeId(connOut, node.id, (int)onenode.id);
                            onenode.lat = node.lat;
                            onenode.lon = node.lon;
                            onenode.delayType = node.delayType;
                            onenodes[onenode.id] = onenode;
                            // Inserting at the front builds the reverse order from the same
                            // forward walk over way.nodes.
                            revWay.nodes.Insert(0, onenode.id);
                        }
                    }
                    oneways.Add(revWay);
                    revWay.store(connOut);
                    setNodeWays(revWay, onenodes);
                }
            }
        }

        /// <summary>
        /// Builds a two-node connector from the end of one one-way way to the start of another,
        /// using the next id. oneway, oldId and speed limit are left at their defaults, and the
        /// caller stores the way.
        /// </summary>
        Way createOneway(long fromNodeId, long toNodeId, int speedClass, bool roundAbout)
        {
            Way way = new Way();
            way.id = newId;
            newId++;
            way.speedClass = speedClass;
            way.roundAbout = roundAbout;
            way.nodes.Add(fromNodeId);
            way.nodes.Add(toNodeId);
            return way;
        }

        /// <summary>
        /// Joins each one-way way to the ways leaving its end junction by storing two-node
        /// connector ways. The junction is found through the OSM id of the way's last node, and
        /// every copy of that OSM node that starts a way is a candidate. An only_ restriction from
        /// this way allows a single connector, to the way whose oldId is its toWay. Otherwise each
        /// candidate is connected unless a no_ restriction names this from-and-to pair.
        /// </summary>
        void connectOneways()
        {
            // The binary search and the backward walk below rely on the sorted copy keeping
            // restrictions with the same via next to each other.
            Restriction[] restrictionArray = restrictions.ToArray();
            Array.Sort(restrictionArray);

            foreach(Way oneway in oneways)
            {
                if (stopWorking) break;

                Node lastNode = oneway.getLastNode(onenodes);
                if (lastNode == null) continue;    // bad way
                Restriction r = new Restriction();
                r.via = lastNode.GetOldId(connOut);
                // A negative result means no restriction uses this via node. A hit may land
                // anywhere inside a run of equal via values, so the loop steps back to the first
                // entry of the run.
                int start = Array.BinarySearch<Restriction>(restrictionArray, r);
                while (start > 0)
                {
                    if (restrictionArray[start - 1].via != r.via) break;
                    start--;
                }

                bool alreadyConnected = false;

                if (start >= 0)
                {
                    for (int i = start; i < restrictionArray.Length; i++)
                    {
                        Restriction r2 = restrictionArray[i];
                        if (r2.via != r.via) break;
                        // Restrictions are matched on OSM way ids, which split pieces and one-way
                        // copies keep in oldId.
                        if (r2.OnlyNo && r2.fromWay == oneway.oldId)
                        {
                            Way wayToDir = null;
                            Node node = Node.LoadTmp(connOut, r2.via);
                            List<Node> nodes = node.GetNewNodes(connOut, onenodes);

                            foreach (Node alternativeNode in nodes)
                            {
                                foreach (Node.WayPlace wp in alternativeNode.ways)
                                    if(wp.order == 0 && wp.way.oldId == r2.toWay)
                                { 
                                        wayToDir = wp.way;
                                        break;
                                    }
                                    if (wayToDir != null) break;
                                }

                            if(wayToDir != null) createOneway(lastNode.id, wayToDir.getFirstNodeId().Value, oneway.speedClass, oneway.roundAbout).store(connOut);

                            // Set even when no target way was found, so an only_ restriction that
                            // cannot be matched leaves this way with no connector at all.
                            alreadyConnected = true;
                            break;
                        }
                    }
                }

                if (!alreadyConnected)
                {
                    Node node = Node.LoadTmp(connOut, r.via);
                    List<Node> nodes = node.GetNewNodes(connOut, onenodes);
                    foreach (Node alternativeNode in nodes)
                    {
                        // Skips this way's own end copy; the order 0 test below then keeps only
                        // ways that start at another copy.
                        if (alternativeNode == lastNode) continue;
                        foreach (Node.WayPlace wp in alternativeNode.ways)
                        {
                            if (wp.order != 0) continue;
                            // good becomes true when a no_ restriction forbids turning from this
                            // way into wp.way, and then no connector is made.
                            bool good = false;
                            if (start >= 0)
                            {
                                for (int i = start; i < restrictionArray.Length; i++)
                                {
                                    Restriction r2 = restrictionArray[i];
                                    if (r2.via != r.via) break;
                                    if (r2.OnlyNo) continue;
                                    if (r2.fromWay == oneway.oldId && r2.toWay == wp.way.oldId)
                                    {
                                        good = true;
                                        break;
                                    }
                                }
                            }

                                // The connector ends at the candidate copy, which is where wp.way
                                // starts.
                                if (!good) createOneway(lastNode.id, alternativeNode.id, oneway.speedClass, oneway.roundAbout).store(connOut);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes each node copy through Node.store on connOut, stopping early if Stop was called.
        /// </summary>
        void storeNodes()
        {
            foreach (Node node in onenodes.Values)
            {
                if (stopWorking) break;

                node.store(connOut, connOut);
            }
        }

        /// <summary>
        /// Starts from an empty file each time, then creates the final tables (Nodes, Ways,
        /// NeighborNodes, Paths) and the Tmp tables used only during import. Journaling and
        /// synchronous writes are turned off and the file is locked exclusively. This speeds up the
        /// bulk writes, but leaves no rollback journal if the process stops part way.
        /// </summary>
        void createDatabase(string OutPath)
        {
            File.Delete(OutPath);
            SQLiteConnection.CreateFile(OutPath);
            connOut = new SQLiteConnection("Data Source=" + OutPath+";");
            connOut.Open();
            SQLiteCommand cmd = connOut.CreateCommand();
            cmd.CommandText = "PRAGMA journal_mode=OFF";
            cmd.ExecuteNonQuery();
            cmd.CommandText = "PRAGMA synchronous=OFF";
            cmd.ExecuteNonQuery();
            cmd.CommandText = "PRAGMA locking_mode = EXCLUSIVE";
            cmd.ExecuteNonQuery();
            cmd.CommandText = "CREATE TABLE Nodes(Id int PRIMARY KEY,Lat float, Lon float, DelayType int, OldId bigint)";
            cmd.ExecuteNonQuery();
            cmd.CommandText = "CREATE INDEX NodeLat ON Nodes(Lat)";
            cmd.ExecuteNonQuery();
            cmd.CommandText = "CREATE INDEX NodeLon ON Nodes(Lon)";
            cmd.ExecuteNonQuery();
            cmd.CommandText = "CREATE INDEX NodeOldId ON Nodes(OldId)";
            cmd.ExecuteNonQuery();
            cmd.CommandText = "CREATE TABLE Ways(Id int,[Order] int, Node int, SpeedLimit int, Class int, RoundAbout int)";
            cmd.ExecuteNonQuery();
            cmd.CommandText = "CREATE INDEX WayId ON Ways(Id)";
            cmd.ExecuteNonQuery();
            cmd.CommandText = "CREATE INDEX WayNode ON Ways(Node)";
            cmd.ExecuteNonQuery();
            cmd.CommandText = "CREATE TABLE NeighborNodes(Id int,Next int, Class byte, DelayType byte, SpeedLimit smallint, Distance float, Lat float, Lon float, OldId bigint)";
            cmd.ExecuteNonQuery();
            cmd.CommandText = "CREATE INDEX NeighborNodesId ON NeighborNodes(Id)";
            cmd.ExecuteNonQuery();
            cmd.CommandText = "CREATE TABLE Paths(Start bigint, End bigint, Node int, [Order] int)";
            cmd.ExecuteNonQuery();
            cmd.CommandText = "CREATE INDEX PathsStartEnd ON Paths(Start,End)";
            cmd.ExecuteNonQuery();
            cmd.CommandText = "CREATE TABLE TmpNodes(Id bigint PRIMARY KEY,Lat float, Lon float,DelayType int)";
            cmd.ExecuteNonQuery();
            // One row per way position, indexed by node for junction lookups and by way for the
            // deletes in splitWay.
            cmd.CommandText = "CREATE TABLE TmpNodeWays(Way bigint,Node bigint,[Order] int, SpeedClass int)";
            cmd.ExecuteNonQuery();
            cmd.CommandText = "CREATE INDEX WayNodesNode ON TmpNodeWays(Node)";
            cmd.ExecuteNonQuery();
            cmd.CommandText = "CREATE INDEX WayNodesWay ON TmpNodeWays(Way)";
            cmd.ExecuteNonQuery();
            // Maps each OSM node id to every copy made from it, with indexes for lookups in both
            // directions.
            cmd.CommandText = "CREATE TABLE TmpNewNodes(OldId bigint,NewId int)";
            cmd.ExecuteNonQuery();
            cmd.CommandText = "CREATE INDEX NewNodesOld ON TmpNewNodes(OldId)";
            cmd.ExecuteNonQuery();
            cmd.CommandText = "CREATE INDEX NewNodesNew ON TmpNewNodes(NewId)";
            cmd.ExecuteNonQuery();
            // Columns and the table that P2PRouter reads.
            foreach (string sql in new string[] {
                "ALTER TABLE Nodes ADD COLUMN [Class] int",
                "ALTER TABLE Nodes ADD COLUMN SpeedLimit int",
                "ALTER TABLE Ways ADD COLUMN OldId bigint",
                "ALTER TABLE Ways ADD COLUMN Name text",
                "ALTER TABLE Ways ADD COLUMN IsRoundabout int",
                "CREATE TABLE Node_Ways(WayId int, NodeId int, [Index] int)",
                "CREATE INDEX NodeWaysWay ON Node_Ways(WayId)",
                "CREATE INDEX NodeWaysNode ON Node_Ways(NodeId)" })
            {
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();
            }
            cmd.Dispose();
        }

        /// <summary>
        /// Calls the static Close of Node and Way. LoadMap pairs it with closing connOut, on the
        /// normal path and again in finally if the connection is still open.
        /// </summary>
        void close()
        {
            Node.Close();
            Way.Close();
        }

        /// <summary>
        /// Runs on its own thread: creates the form, signals progressShown, then blocks in
        /// ShowDialog until CloseForm ends the dialog.
        /// </summary>
        void progressRunner()
        {
            progress = new ProgressForm();
            progressShown.Set();
            progress.ShowDialog();
        }

        /// <summary>
        /// Registered with the form as its stop action. It sets the flag every stage polls and,
        /// during the neighbour stage, asks the router to stop too.
        /// </summary>
        public void Stop()
        {
            stopWorking = true;
            if (r != null) r.StopWorking = true;
        }

        /// <summary>
        /// Runs the whole import into OutPath and returns false when a stage check finds Stop was
        /// called, true otherwise. The form is shown before any work and is closed in finally on
        /// every path, including exceptions.
        /// </summary>
        public bool LoadMap(string OsmPath, string OutPath)
        {
            progressShown.Reset();
            stopWorking = false;
            // An earlier import on this instance emptied or dropped these and moved newId on.
            ways = new SortedDictionary<long, Way>();
            restrictions = new List<Restriction>();
            onenodes = new SortedDictionary<long, Node>();
            oneways = new List<Way>();
            newId = 0x3fffffffffffffff;
            Thread t = new Thread(new ThreadStart(progressRunner));
            t.Start();
            // Waits until the progress thread has created the form, since progress is null before
            // that.
            progressShown.WaitOne();
            progress.SetProgressStepCount(8);
            progress.SetStoper(Stop);

            try
            {
                createDatabase(OutPath);
                if (stopWorking) return false;

                {
                    progress.Set(0, "Читаем osm");
                    read(OsmPath);
                    if (stopWorking) return false;

                    progress.Set(1, "Разбивка на перекрёстки");
                    splitWays();
                    if (stopWorking) return false;

                    progress.Set(2, "Разбивка на односторонние дороги");
                    createOneways();
                    if (stopWorking) return false;
                    // Only the one-way copies are used after this point, so the original ways are
                    // released.
                    ways.Clear();
                    ways = null;

                    progress.Set(3, "Построение пересечений дорог");
                    connectOneways();
                    if (stopWorking) return false;

                    progress.Set(4, "Сохранение узлов");
                    storeNodes();
                    if (stopWorking) return false;

                    progress.Set(5, "Удаление временных данных");
                    restrictions.Clear();
                    restrictions = null;
                    onenodes.Clear();
                    onenodes = null;
                    oneways.Clear();
                    oneways = null;
                    SQLiteCommand cmd = connOut.CreateCommand();
                    cmd.CommandText = "DROP TABLE TmpNodes";
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "DROP TABLE TmpNodeWays";
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "DROP TABLE TmpNewNodes";
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "VACUUM";
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();

                    if (stopWorking) return false;
                }

                {
                    // The import connection is closed before P2PRouter opens the same file; with
                    // locking_mode EXCLUSIVE it would otherwise keep the file locked.
                    close();
                    connOut.Close();
                    connOut = null;
                }

                progress.Set(6, "Расчёт соседних узлов");
                r = new P2PRouter();
                r.OpenMap(OutPath);
                r.CalculateNeighborNodes();
                r.Close();
                r = null;

            } catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // connOut is still set only when a stop or an exception left before the normal
                // close.
                if (connOut != null)
                {
                    connOut.Close();
                    close();
                }
                if (r != null) r.Close();
                progress.CloseForm();
            }
            return true;
        }
    }
}
