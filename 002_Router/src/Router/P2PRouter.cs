/*
 * Finds routes between two map points stored in an SQLite database, using travel time as the cost.
 * FindPath first looks for a stored answer in Paths. Otherwise it runs A* over the precomputed
 * NeighborNodes table, expands the result back to every node through way geometry, and can store
 * it. CalculateNeighborNodes must have filled NeighborNodes first: it collapses runs of plain
 * nodes into one edge with summed distance and a delay flag. Ways and neighbor lists are cached on
 * the router, and the prepared commands it owns are shared with P2PNode and P2PWay until Close
 * disposes them; OpenMap must succeed before any query.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SQLite;

namespace Router
{
  public class P2PRouter
  {
    /// <summary>
    /// CalculateNeighborNodes checks this once per start node, so another thread can stop it
    /// between nodes; volatile makes that write visible to the loop.
    /// </summary>
    public volatile bool StopWorking;

    /// <summary>
    /// Way cache filled by GetWay; repeated ids return the same P2PWay and the same node objects
    /// until the cache is cleared.
    /// </summary>
    private SortedDictionary<int,P2PWay> ways = new SortedDictionary<int,P2PWay>();

    /// <summary>
    /// Neighbor lists per node Id, filled in batches by getNeighborNodes; nothing in this class
    /// clears it, so its P2PNode objects are reused by later searches, which overwrite their
    /// scores.
    /// </summary>
    private SortedDictionary<int, NeighborCacheItem> neighborsCache = new SortedDictionary<int, NeighborCacheItem>();
    /// <summary>
    /// Opened by OpenMap; the internal commands below are created lazily on it by P2PNode, P2PWay
    /// and this class, and they stay prepared until Close.
    /// </summary>
    internal SQLiteConnection Conn;
    internal SQLiteCommand cmdGetNodeWays;
    internal SQLiteCommand cmdLoadNode;
    internal SQLiteCommand cmdLoadNodeDelayType;
    internal SQLiteCommand cmdNodeClass;
    internal SQLiteCommand cmdLoadWay;
    private SQLiteCommand cmdLoadPath;

    /// <summary>
    /// MaxSpeed caps every edge and sets the optimistic heuristic, NormalSpeed is the floor unless
    /// both ends allow more, and ServiceWaySpeed applies when either end has class 5.
    /// </summary>
    public int MaxSpeed = 90; // km/h
    public int NormalSpeed = 60; // km/h
    public int ServiceWaySpeed = 10; // km/h

    /// <summary>
    /// Counts accepted open-set updates in aStar, not popped nodes; once the count passes this
    /// limit the search gives up and returns null.
    /// </summary>
    public int MaxIterationCount = 150000;
    // задержки, с
    public int EnterMainWayTime = 25;
    public int EnterMainWayPriorityAtRightTime = 40;
    public int HardTurnTime = 10;
    public int TrafficSignalsTime = 20;
    public int RailwayCrossingTime = 30;

    /// <summary>
    /// Bit flags stored in NeighborNodes.DelayType and in Nodes; several can be set at once, but
    /// time adds only the first one found in declaration order.
    /// </summary>
    internal enum DelayTypes
    {
      TrafficSignals = 1,
      RailwayCrossing = 2,
      EnterToMainWay = 4,
      EnterToMainWayPriorityAtRight = 8,
      HardTurn = 16
    }
      

    public bool OpenMap(string Path)
    {
      try
      {
        if (Conn == null)
        {
          Conn = new SQLiteConnection();
          Conn.ConnectionString = "FailIfMissing=True; Cache Size=40000; Data Source = " + Path;
          Conn.Open();
          
          SQLiteCommand cmd = Conn.CreateCommand();
          cmd.CommandText = "PRAGMA read_uncommitted = 1";
          cmd.ExecuteNonQuery();
          cmd.CommandText = "PRAGMA locking_mode = EXCLUSIVE";
          cmd.ExecuteNonQuery();
          cmd.CommandText = "PRAGMA journal_mode=MEMORY";
          cmd.ExecuteNonQuery();
          cmd.Dispose();
        }
      }
      catch (System.Data.SQLite.SQLiteException)
      {
        // Only SQLite errors are reported as false; other exceptions propagate. The connection
        // that failed is dropped, so a later call opens the map again.
        Conn.Dispose();
        Conn = null;
        return false;
      }
      return true;
    }

    /// <summary>
    /// Returns the cached way or loads it with all its nodes. When more than 10000 ways are cached,
    /// the whole cache is dropped before the new way is added, so ways returned earlier, and EScore
    /// values set on their nodes, are no longer shared with later calls.
    /// </summary>
    internal P2PWay GetWay(int id)
    {
      P2PWay way;
      ways.TryGetValue(id, out way);
      if (way == null)
      {
        if (ways.Count > 10000)
        {
          ways.Clear();
        }
        way = new P2PWay(id, this);
        ways.Add(id, way);
      }
      return way;
    }

    /// <summary>
    /// Reads a stored route for this exact pair of OldIds, ordered by Order. No rows means no
    /// stored route and gives null.
    /// </summary>
    private int[] loadCachedPath(long StartOldNodeId,long EndOldNodeId)
    {
      List<int> path = new List<int>();
      SQLiteCommand cmdLoadPath = this.cmdLoadPath;

      if (cmdLoadPath == null)
      {
        cmdLoadPath = Conn.CreateCommand();
        cmdLoadPath.CommandText = "SELECT Node FROM Paths WHERE Start=@Start AND End=@End ORDER BY [Order]";
        cmdLoadPath.Parameters.Add("Start", System.Data.DbType.Int64);
        cmdLoadPath.Parameters.Add("End", System.Data.DbType.Int64);
        cmdLoadPath.Prepare();
        this.cmdLoadPath = cmdLoadPath;
      }

      cmdLoadPath.Parameters[0].Value = StartOldNodeId;
      cmdLoadPath.Parameters[1].Value = EndOldNodeId;
      SQLiteDataReader reader = cmdLoadPath.ExecuteReader();
      while (reader.Read())
      {
        path.Add(reader.GetInt32(0));
      }
      reader.Close();
      reader.Dispose();
      if (path.Count == 0)
      {
        return null;
      }
      return path.ToArray();
    }

    /// <summary>
    /// Returns internal node Ids from start to end, or null when both OldIds are equal or when A*
    /// finds nothing or gives up. A stored route is used in place of a new search; doCachePath only
    /// controls storing a new result, which is keyed by the OldIds given, not by the nodes reached.
    /// </summary>
    public int[] FindPath(long StartOldNodeId, long EndOldNodeId,bool doCachePath)
    {
      if (StartOldNodeId == EndOldNodeId)
      {
        return null;
      }
      int[] path = loadCachedPath(StartOldNodeId, EndOldNodeId);
      if (path != null)
      {
        return path;
      }
      P2PNode[] nodePath = aStar(StartOldNodeId, EndOldNodeId);
      if (nodePath == null)
      {
        return null;
      }
      if (doCachePath)
      {
        cachePath(StartOldNodeId, EndOldNodeId, nodePath);
      }
      int[] result = new int[nodePath.Length];
      for (int i = 0; i < nodePath.Length; i++)
      {
        result[i] = nodePath[i].Id;
      }
      return result;
    }

    /// <summary>
    /// Disposes every lazily prepared command before closing the connection and sets each field
    /// back to null, so after a later OpenMap the next query prepares its command again.
    /// </summary>
    public void Close()
    {
      P2PNode.Close(this);
      P2PWay.Close(this);
      if (cmdLoadPath != null)
      {
        cmdLoadPath.Dispose();
        cmdLoadPath = null;
      }
      if (cmdNearestNode != null)
      {
        cmdNearestNode.Dispose();
        cmdNearestNode = null;
      }
      if (cmdGetNeighborNodes != null)
      {
        cmdGetNeighborNodes.Dispose();
        cmdGetNeighborNodes = null;
      }
      if (Conn != null)
      {
        Conn.Close();
      }
      Conn = null;
    }

    private int compareWays(P2PWay w1, P2PWay w2)
    {
      if (w1.Id == w2.Id)
      {
        return 0;
      }
      if (w1.Id < w2.Id)
      {
        return -1;
      }
      return 1;
    }

    /// <summary>
    /// Great-circle distance in meters by the spherical law of cosines, where 0.01745329252 is
    /// π/180; one degree of latitude gives about 111195 m. For equal points the Acos argument can
    /// round just above 1 and give NaN, and the early return avoids that.
    /// </summary>
    private double distance(P2PNode p1, P2PNode p2)
    {
      if (p1.Lat == p2.Lat && p1.Lon == p2.Lon)
      {
        return 0.0;
      }

      double Lat1 = p1.Lat * 0.01745329252;
      double Lon1 = p1.Lon * 0.01745329252;
      double Lat2 = p2.Lat * 0.01745329252;
      double Lon2 = p2.Lon * 0.01745329252;

      const double EarthRadius = 6371.0; // km

      double d = 1000 * EarthRadius * Math.Acos(Math.Sin(Lat1)*Math.Sin(Lat2) + Math.Cos(Lat1)*Math.Cos(Lat2)*Math.Cos(Lon2 - Lon1));
      return d;
    }

    //------------------------------------------------------------------------------
    public static double Distance(double Lat1, double Lon1, double Lat2, double Lon2)
    {
      if (Lat1 == Lat2 && Lon1 == Lon2)
      {
        return 0.0;
      }

      Lat1 = Lat1 * 0.01745329252;
      Lon1 = Lon1 * 0.01745329252;
      Lat2 = Lat2 * 0.01745329252;
      Lon2 = Lon2 * 0.01745329252;

      const double EarthRadius = 6371.0; // km

      double d = 1000 * EarthRadius * Math.Acos(Math.Sin(Lat1) * Math.Sin(Lat2) + Math.Cos(Lat1) * Math.Cos(Lat2) * Math.Cos(Lon2 - Lon1));
      return d;
    }

    /// <summary>
    /// Lower bound of travel time in seconds, used as the A* heuristic: meters × 3.6 / km/h. For
    /// 1500 m at a MaxSpeed of 90 it gives 60 s.
    /// </summary>
    private double timeBestPossible(P2PNode p1, P2PNode p2)
    {
      if (p1.Lat == p2.Lat && p1.Lon == p2.Lon)
      {
        return 0.0;
      }

      double Lat1 = p1.Lat * 0.01745329252;
      double Lon1 = p1.Lon * 0.01745329252;
      double Lat2 = p2.Lat * 0.01745329252;
      double Lon2 = p2.Lon * 0.01745329252;

      const double EarthRadius = 6371.0; // km

      double d = 1000 * EarthRadius * Math.Acos(Math.Sin(Lat1) * Math.Sin(Lat2) + Math.Cos(Lat1) * Math.Cos(Lat2) * Math.Cos(Lon2 - Lon1));
      return (float)d * 3.6 / MaxSpeed;
    }
    
    /// <summary>
    /// Holds one node's position for GetPathLength.
    /// </summary>
    private class Coordinates
    {
      public double Lat;
      public double Lon;
    }

    /// <summary>
    /// Sums the great-circle legs between consecutive ids, in meters, and loads all coordinates in
    /// one query. The ids are written straight into an IN list, and the trailing -1 closes the
    /// comma list, so an empty path gives IN (-1) and a length of 0. An id that is absent from
    /// Nodes makes dict[id] throw KeyNotFoundException.
    /// </summary>
    public double GetPathLength(int[] path)
    {
      double Length = 0.0;

      SQLiteCommand cmd = Conn.CreateCommand();

      StringBuilder sb = new StringBuilder();
      sb.Append("SELECT Id,Lat,Lon FROM Nodes WHERE Id IN (");
      foreach (int nodeId in path)
      {
        sb.Append(nodeId.ToString());
        sb.Append(',');
      }
      sb.Append("-1)");
      cmd.CommandText = sb.ToString();

      SQLiteDataReader reader = cmd.ExecuteReader();

      SortedDictionary<int, Coordinates> dict = new SortedDictionary<int, Coordinates>();

      Coordinates node;
      while (reader.Read())
      {
        node = new Coordinates();
        // Coordinates are read as float here, so lengths can differ slightly from those computed
        // with GetDouble elsewhere.
        node.Lat = reader.GetFloat(1);
        node.Lon = reader.GetFloat(2);
        dict.Add(reader.GetInt32(0), node);
      }
      reader.Close();reader.Dispose();
      cmd.Dispose();

      Coordinates prevNode = null;
      foreach (int id in path)
      {
        node = dict[id];
        if (node != null)
        {
          if (prevNode != null)
          {
            Length += P2PRouter.Distance(prevNode.Lat,prevNode.Lon,node.Lat,node.Lon);
          }
          prevNode = node;
        }
      }
      return Length;
    }

    /// <summary>
    /// Estimated travel time in seconds along a path of internal Ids, using the same cost function
    /// as the search. Each consecutive pair is looked up as a NeighborNodes edge. When no edge
    /// exists, prevNode does not move and the next id is tried from the same node, so ids produced
    /// by expanding collapsed runs are skipped until the end of the run matches an edge. The first
    /// id is loaded from Nodes only to start the walk.
    /// </summary>
    public double GetPathTime(int[] path)
    {
      if (path.Length == 0)
      {
        return 0;
      }
      SQLiteCommand cmd = Conn.CreateCommand();

      cmd.CommandText =
       "SELECT Lat, Lon, [Class], SpeedLimit, Distance, DelayType, OldId " +
       "FROM NeighborNodes " +
       "WHERE NeighborNodes.Id=@CurId AND NeighborNodes.Next=@NextId";

      cmd.Parameters.Add("CurId", System.Data.DbType.Int32);
      cmd.Parameters.Add("NextId", System.Data.DbType.Int32);

      P2PNode prevNode = null;

      P2PNode currentNode = null;
      double time = 0.0;
      double distance2 = 0.0;
      foreach (int nextNodeId in path)
      {
        if (prevNode == null)
        {
          currentNode = new P2PNode(nextNodeId, this);
          prevNode = currentNode;
          continue;
        }
        cmd.Parameters[0].Value = prevNode.Id;
        cmd.Parameters[1].Value = nextNodeId;
        SQLiteDataReader reader = cmd.ExecuteReader();

        if (reader.Read())
        {
          NeighborNode node = new NeighborNode();
          // The row already gives the target's position and attributes, so Next is built without
          // another query, and its Ways stay null.
          node.Next = new P2PNode(nextNodeId, reader.GetDouble(0), reader.GetDouble(1), reader.GetInt64(6), reader.GetByte(2), (int)(reader.GetInt16(3)), this);
          node.SpeedLimit = reader.GetInt16(3);
          node.Distance = reader.GetDouble(4);
          node.DelayType = reader.GetByte(5);

          time += this.time(prevNode, node);
          distance2 += node.Distance;
          prevNode = node.Next;

        }

        reader.Close();
        reader.Dispose();

      }
      // If the walk stalled before the end, the remaining ids up to the last are costed with
      // straight-line distances.
      if (prevNode.Id != path[path.Length - 1])
      {
        // Finds the first position of the last matched node; if that id also occurs earlier in the
        // path, the fallback starts from that earlier position.
        int startIndex = 0;
        while (path[startIndex] != prevNode.Id)
        {
          startIndex++;
        }
        startIndex++;
        for (int i = startIndex; i < path.Length; i++)
        {
          currentNode = new P2PNode(path[i], this);

          NeighborNode node = new NeighborNode();
          node.Next = currentNode;
          node.SpeedLimit = currentNode.SpeedLimit;
          node.Distance = distance(prevNode, currentNode);
          node.DelayType = currentNode.DelayType;

          time += this.time(prevNode, node);
          distance2 += node.Distance;

          prevNode = node.Next;
        }
      }
      cmd.Dispose();
      return time;
    }

    /// <summary>
    /// Sets the HardTurn flag for travel N1→N2→N3 when the angle at N2 is sharper than 120°. By the
    /// law of cosines, x is the cosine of that angle, with a = |N2N3|, b = |N1N2| and c = |N1N3|. A
    /// straight line gives x = -1 and a right angle gives x = 0, so x &gt; -0.5 marks any turn of
    /// more than 60° from straight. Nothing is set when another delay is already present or when N2
    /// is a service node.
    /// </summary>
    private void checkHardTurn(P2PNode N1, P2PNode N2, P2PNode N3, ref byte DelayType)
    {
      if (N1 == null) {return;}
      // себе задержку на поворот нам не нужно,
      // каждый будет сам учитывать
      if (DelayType != 0)
      {
        return;
      }
      if (N2.NodeClass == (byte)Class.service)
      {
        return;
      }

      double a = distance(N3, N2);
      double b = distance(N1, N2);
      double c = distance(N1, N3);
      // ошибка в данных, это не реальный поворот
      // если это вершины округленного угла дороги
      if ((a == 0) || (b == 0) || (c == 0)) { return; }
      double x = (a * a + b * b - c * c) / (2 * a * b);
      if (x > -0.5)
      {
        DelayType |= (byte)DelayTypes.HardTurn;
      }
    }

    /// <summary>
    /// Text trace of GetPathTime: the same walk and fallback, with one line per matched edge. Each
    /// line gives the time and distance accumulated before that edge, the node, its delay flags,
    /// its speed limit and the larger class of the two ends; a total line follows at the end.
    /// </summary>
    public string DumpPathTime(int[] path)
    {
      if (path.Length == 0)
      {
        return "";
      }
      StringBuilder s = new StringBuilder();

      SQLiteCommand cmd = Conn.CreateCommand();

      cmd.CommandText =
       "SELECT Lat, Lon, [Class], SpeedLimit, Distance, DelayType, OldId " +
       "FROM NeighborNodes " +
       "WHERE NeighborNodes.Id=@CurId AND NeighborNodes.Next=@NextId";

      cmd.Parameters.Add("CurId", System.Data.DbType.Int32);
      cmd.Parameters.Add("NextId", System.Data.DbType.Int32);

      P2PNode prevNode = null;

      P2PNode currentNode = null;
      double time=0.0;
      double distance2=0.0;
      foreach (int nextNodeId in path)
      {
        if (prevNode == null)
        {
          currentNode = new P2PNode(nextNodeId, this);
          prevNode = currentNode;
          continue;
        }
        cmd.Parameters[0].Value = prevNode.Id;
        cmd.Parameters[1].Value = nextNodeId;
        SQLiteDataReader reader = cmd.ExecuteReader();

        if (reader.Read())
        {
          NeighborNode node = new NeighborNode();
          node.Next = new P2PNode(nextNodeId, reader.GetDouble(0), reader.GetDouble(1),reader.GetInt64(6),reader.GetByte(2),(int)(reader.GetInt16(3)), this);
          node.SpeedLimit = reader.GetInt16(3);
          node.Distance = reader.GetDouble(4);
          node.DelayType = reader.GetByte(5);
                              
          s.AppendLine((int)time+"с. Расст "+(int)distance2+"м. Id "+nextNodeId+" Узел "+node.Next.OldId+" Задержка "+node.DelayType+" Макс. скор "+node.SpeedLimit+" Класс "+Math.Max(node.Next.NodeClass,prevNode.NodeClass));
          time += this.time(prevNode, node);
          distance2 += node.Distance;
          prevNode = node.Next;

        }

        reader.Close();
        reader.Dispose();

      }
      if (prevNode.Id != path[path.Length - 1])
      {
        int startIndex = 0;
        while(path[startIndex]!=prevNode.Id)
        {
          startIndex++;
        }
        startIndex++;
        for (int i = startIndex; i < path.Length; i++)
        {
          currentNode = new P2PNode(path[i], this);

          NeighborNode node = new NeighborNode();
          node.Next = currentNode;
          node.SpeedLimit = currentNode.SpeedLimit;
          node.Distance = distance(prevNode, currentNode);
          node.DelayType = currentNode.DelayType;

          time += this.time(prevNode, node);
          distance2 += node.Distance;

          prevNode = node.Next;
        }
      }
      s.AppendLine((int)time + "с. Расст " + (int)distance2 + "м.");
      cmd.Dispose();
      return s.ToString();
    }

    

    /// <summary>
    /// Seconds to traverse one NeighborNodes edge from p1. The speed starts at NormalSpeed and
    /// rises only if both limits exceed it. It is then capped at MaxSpeed, forced to
    /// ServiceWaySpeed if either end has class 5, and finally lowered to a positive edge limit.
    /// Example: limits of 80 and 100 give 80, so a 1000 m edge takes 1000 × 3.6 / 80 = 45 s. A
    /// limit of 0 never lowers the speed.
    /// </summary>
    private double time(P2PNode p1, NeighborNode Neighbor)
    {
      int speed = NormalSpeed;
      if (Math.Min(Neighbor.SpeedLimit, p1.SpeedLimit) > NormalSpeed)
      {
        speed = Math.Min(Neighbor.SpeedLimit, p1.SpeedLimit);
      }
      if (speed > MaxSpeed)
      {
        speed = MaxSpeed;
      }
      if (p1.NodeClass == 5 || Neighbor.Next.NodeClass == 5)
      {
        speed = ServiceWaySpeed;
      }
      if ((Neighbor.SpeedLimit > 0)&&(Neighbor.SpeedLimit<speed))
      {
        speed = Neighbor.SpeedLimit;
      }

      double result = Neighbor.Distance * 3.6 / (double) speed;
      // время прибавляем

      if ((Neighbor.DelayType & (byte)DelayTypes.TrafficSignals) > 0)
      {
        result += TrafficSignalsTime;
      }
      else
      if ((Neighbor.DelayType & (byte)DelayTypes.RailwayCrossing) > 0)
      {
        result += RailwayCrossingTime;
      }
      else
      if ((Neighbor.DelayType & (byte)DelayTypes.EnterToMainWay) > 0)
      {
        result += this.EnterMainWayTime;
      }
      else
      if ((Neighbor.DelayType & (byte)DelayTypes.EnterToMainWayPriorityAtRight) > 0)
      {
        result += this.EnterMainWayPriorityAtRightTime;
      }
      else
      if ((Neighbor.DelayType & (byte)DelayTypes.HardTurn) > 0)
      {
        result += this.HardTurnTime;
      }
      return result;
    }

    /// <summary>
    /// Returns the OldId of the node closest to a point, searching only a box of ±0.005° around it,
    /// or -1 if the box holds no node. Instead of computing Acos, it minimizes the negated cosine
    /// of the central angle. This orders candidates the same way as distance, because cosine falls
    /// as the angle grows from 0 to π.
    /// </summary>
    public long GetNearestNode(double lat, double lon)
    {
      if (cmdNearestNode == null)
      {
        cmdNearestNode = Conn.CreateCommand();
        cmdNearestNode.CommandText = " SELECT Nodes.OldId, Nodes.Lat, Nodes.Lon "+
        "FROM Nodes "+
        "WHERE (Lat BETWEEN @Lat-0.005 AND @Lat+0.005) "+
        "  AND (Lon BETWEEN @Lon-0.005 AND @Lon+0.005)";
        cmdNearestNode.Parameters.Add("Lat",System.Data.DbType.Single);
        cmdNearestNode.Parameters.Add("Lon", System.Data.DbType.Single);
        cmdNearestNode.Prepare();
      }

      cmdNearestNode.Parameters[0].Value = lat;
      cmdNearestNode.Parameters[1].Value = lon;

      // The sine and cosine of the query point are computed once and reused for every candidate.
      double SIN1=Math.Sin(lat * 0.01745329252);
      double COS1=Math.Cos(lat * 0.01745329252);
      double LON1 = lon * 0.01745329252;
      
      long res=-1;
      double dist2, dist=double.MaxValue;
      double LON2;
      double LAT2;
      SQLiteDataReader reader = cmdNearestNode.ExecuteReader();
      while (reader.Read())
      {
        LAT2 = reader.GetDouble(1) * 0.01745329252;
        LON2 = reader.GetDouble(2) * 0.01745329252;

        dist2 = -(Math.Sin(LAT2) * SIN1 + Math.Cos(LAT2) * COS1 * Math.Cos(LON1 - LON2));
        if (dist2 < dist)
        {
          dist = dist2;
          res = reader.GetInt64(0);
        }
      }
      reader.Close();
      reader.Dispose();

      return res;
    }

    /// <summary>
    /// Both commands are prepared lazily on first use and disposed by Close.
    /// </summary>
    private SQLiteCommand cmdNearestNode;

    private SQLiteCommand cmdGetNeighborNodes;


    /// <summary>
    /// Returns all internal nodes that share one OldId, each loaded in full with its ways, because
    /// one source point can map to several nodes.
    /// </summary>
    private P2PNode[] getNodesForOldId(long id)
    {
      List<P2PNode> nodes = new List<P2PNode>();
      SQLiteCommand cmd = Conn.CreateCommand();
      cmd.CommandText = "SELECT Id FROM Nodes WHERE OldId=" + id.ToString();
      SQLiteDataReader reader = cmd.ExecuteReader();
      while (reader.Read())
      {
        nodes.Add(new P2PNode(reader.GetInt32(0), this));
      }
      reader.Close();
      cmd.Dispose();
      return nodes.ToArray();
    }

    /// <summary>
    /// Orders the open set by FScore, breaks ties by Id, and treats equal Ids as the same key.
    /// Because lookups depend on the node's FScore, a node's scores must not change while it sits
    /// in the SortedDictionary, or Remove can no longer find it.
    /// </summary>
    private class NodeComparer : IComparer<P2PNode>
    {
      public int Compare(P2PNode x, P2PNode y)
      {
        if (x.Id == y.Id)
        {
          return 0;
        }
        if (x.FScore == y.FScore)
        {
          return x.Id - y.Id;
        }
        return Math.Sign(x.FScore - y.FScore);

      }
    }

    /// <summary>
    /// One outgoing NeighborNodes edge: the target node, the distance in meters of the whole
    /// collapsed run, the target's speed limit and the edge's DelayTypes flags.
    /// </summary>
    class NeighborNode
    {
      public P2PNode Next;
      public double Distance;
      public int SpeedLimit;
      public byte DelayType;
    }

    /// <summary>
    /// Cached list of the edges that leave one node.
    /// </summary>
    class NeighborCacheItem
    {
      public List<NeighborNode> Nexts;
    }

    // алгоритм A*
    private P2PNode[] aStar(long StartOldNodeId, long EndOldNodeId)
    {
      P2PNode[] startNodes = getNodesForOldId(StartOldNodeId);
      P2PNode[] endNodes = getNodesForOldId(EndOldNodeId);
      // An OldId with no nodes, such as the -1 of GetNearestNode, has no path.
      if (startNodes.Length == 0 || endNodes.Length == 0)
      {
        return null;
      }
      
      // Maps each way's first node Id to that node, with EScore set to the time from it along the
      // way to the end node; ways where the end node is the last node are skipped. Example: for
      // way A-B-E with end node E, index is 2 and EScore = time(A→B) + time(B→E). When several
      // ways start at the same node, the smallest EScore is kept. Delays are not included, because
      // the edges built here have DelayType 0.
      SortedDictionary<int, P2PNode> endNodes2 = new SortedDictionary<int, P2PNode>();

      foreach (P2PNode endNode in endNodes)
      {
        foreach (int wayId in endNode.Ways)
        {
          P2PWay way=GetWay(wayId);
          int index = way.Nodes.FindIndex(n => n.Id == endNode.Id);
          if (index < (way.Nodes.Count-1))
          {
            way.Nodes[0].EScore = 0;
            for (int i = 1; i <= index; i++)
            {
              NeighborNode neighbor = new NeighborNode();
              neighbor.Next = way.Nodes[i];
              neighbor.Distance = this.distance(way.Nodes[i - 1], way.Nodes[i]);
              neighbor.SpeedLimit = way.Nodes[i].SpeedLimit;
              way.Nodes[0].EScore += this.time(way.Nodes[i-1],neighbor);
            }
            P2PNode tmp=null;
            endNodes2.TryGetValue(way.Nodes[0].Id,out tmp);
            if (tmp != null)
            {
              tmp.EScore = Math.Min(tmp.EScore,way.Nodes[0].EScore);
            }
            else
            {
              endNodes2.Add(way.Nodes[0].Id, way.Nodes[0]);
            }
          }
        }
      }

      SortedDictionary<int, P2PNode> cameFrom = new SortedDictionary<int, P2PNode>();

      // All start nodes get one heuristic value, computed between the first start node and the
      // first end node.
      double time = timeBestPossible(startNodes[0],endNodes[0]);
      
      // Two views of the open set: openNodesSorted returns the lowest FScore first, and
      // openNodesDict finds an open node by Id. Both must always be updated together.
      SortedDictionary<P2PNode, P2PNode> openNodesSorted = new SortedDictionary<P2PNode, P2PNode>(new NodeComparer());

      SortedDictionary<int, P2PNode> openNodesDict = new SortedDictionary<int, P2PNode>();

      foreach (P2PNode node in startNodes)
      {
        node.GScore = 0.0;
        node.HScore = time;
        node.FScore = node.HScore + node.GScore;
        // When the estimate exceeds 60 s, start nodes of class service get FScore × 1.5, so long
        // routes tend to begin from another node with the same OldId.
        if (node.HScore > 60)
        {
          node.FScore *= (node.NodeClass == (byte)Class.service ? 1.5 : 1.0);
        }
        openNodesSorted[node] = node;
        openNodesDict[node.Id] = node;
      }

      SortedDictionary<int, P2PNode> closedNodesDict = new SortedDictionary<int, P2PNode>();

      cameFrom.Clear();

      int iterationCount = 0;
      double bestTime = double.MaxValue;
      List<NeighborNode> neighbors = new List<NeighborNode>();
      while (openNodesSorted.Count > 0)
      {

        P2PNode x = null;
        // Takes the first key, which has the lowest FScore.
        foreach (P2PNode node in openNodesSorted.Keys)
        {
          x = node;
          break;
        }

        if (x == null)
        {
          break;
        }

        P2PNode node2 = null;
        endNodes2.TryGetValue(x.Id,out node2);

        // The goal test runs when a node leaves the open set, not when it is reached. The goal is
        // the first node of a way through an end node, and reconstructPath later walks along that
        // way to the end.
        if (node2 != null)
        {
          return reconstructPath(cameFrom, x, StartOldNodeId, EndOldNodeId);
        }

        openNodesSorted.Remove(x);
        openNodesDict.Remove(x.Id);
        closedNodesDict[x.Id]=x;
        neighbors.Clear();
        // The same call also preloads the edges of other open nodes into the cache.
        getNeighborNodes(x,openNodesSorted,neighbors);
        for (int i = 0; i < neighbors.Count; i++)
        {
          P2PNode y = neighbors[i].Next;
          // Closed nodes are never reopened, even if a cheaper route to them appears later.
          if (closedNodesDict.ContainsKey(y.Id))
          {
            continue;
          }

          // Moving from a service node to a normal node is allowed only if every earlier node on
          // the path was also a service node. Example: service→service→normal passes, but
          // normal→service→normal is dropped.
          if (x.IsServiceWayNode)
          {
            if(!y.IsServiceWayNode)
            {
              P2PNode prev = x;

              cameFrom.TryGetValue(prev.Id, out prev);
              bool isNoService = false;
              while(prev!=null)
              {
                if (!prev.IsServiceWayNode)
                {
                  isNoService = true;
                  break;
                }
                
                cameFrom.TryGetValue(prev.Id, out prev);
              }
              if (isNoService)
              {
                continue;
              }
            }
          }

          // Goal nodes add their remaining time to the end node into GScore, so FScore compares
          // complete routes.
          double tentative_g_score = x.GScore + this.time(x,neighbors[i]);

          P2PNode tmp2 = null;
          endNodes2.TryGetValue(y.Id, out tmp2);
          if (tmp2 != null)
          {
            tentative_g_score += tmp2.EScore;
          }

          bool tentative_is_better = false;

          // Looks up an open entry with the same Id; y may be a different object from that entry
          // when it was reached through another node's edge list.
          P2PNode node4 = null;
          P2PNode node5 = null;
          openNodesDict.TryGetValue(y.Id, out node5);
          if (node5 != null)
          {
            node4 = node5;
          }
          if (node4 == null)
          {
            tentative_is_better = true;
          }
          else if (tentative_g_score < node4.GScore)
          {
            tentative_is_better = true;
          }

          if (tentative_is_better)
          {
            // The old entry is removed before y's scores change, because the sorted set locates it
            // by FScore.
            if (node4 != null)
            {
              openNodesSorted.Remove(node4);
            }
            cameFrom[y.Id] = x;
            y.GScore = tentative_g_score;
            double time2=timeBestPossible(y,endNodes[0]);
            iterationCount++;
            y.HScore = time2;
            y.FScore = (y.HScore + y.GScore);
            openNodesSorted.Add(y, y);
            openNodesDict[y.Id] = y;
            // Logs progress only when a node with a smaller estimate to the first end node
            // appears.
            if (bestTime > time2)
            {
              bestTime = time2;
              Console.WriteLine(iterationCount+": "+y.GScore + " " + time2 + " "+y.FScore +" Node: "+y.OldId);
            }

            if (iterationCount > MaxIterationCount)
            {
              return null;
            }
          }
        }
      }

      // The open set is exhausted: no way start that leads to an end node is reachable.
      return null;
    }

    /// <summary>
    /// Appends x's outgoing edges to Neighbors, reading them from neighborsCache when present.
    /// Otherwise a single query fetches edges for x and for up to 19 uncached open nodes, taken
    /// from the first 49 in FScore order. Unused parameter slots get -1, which matches no Id. A
    /// node with no edges gets no cache entry, so it is queried again each time it is expanded.
    /// </summary>
    private void getNeighborNodes(P2PNode x,SortedDictionary<P2PNode,P2PNode> openNodesSorted,List<NeighborNode> Neighbors)
    {
      try
      {
        if (cmdGetNeighborNodes == null)
        {
          cmdGetNeighborNodes = Conn.CreateCommand();
          cmdGetNeighborNodes.CommandText =
            "SELECT Id,Next, Lat,Lon, [Class], SpeedLimit, Distance, DelayType, OldId " +
            "FROM NeighborNodes " +
            "WHERE NeighborNodes.Id IN " +
            "(@Id0,@Id1,@Id2,@Id3,@Id4,@Id5,@Id6,@Id7,@Id8,@Id9," +
            "@Id10,@Id11,@Id12,@Id13,@Id14,@Id15,@Id16,@Id17,@Id18,@Id19)" +
            " ORDER BY NeighborNodes.Id";

          cmdGetNeighborNodes.Parameters.Add("Id0", System.Data.DbType.Int32);
          cmdGetNeighborNodes.Parameters.Add("Id1", System.Data.DbType.Int32);
          cmdGetNeighborNodes.Parameters.Add("Id2", System.Data.DbType.Int32);
          cmdGetNeighborNodes.Parameters.Add("Id3", System.Data.DbType.Int32);
          cmdGetNeighborNodes.Parameters.Add("Id4", System.Data.DbType.Int32);
          cmdGetNeighborNodes.Parameters.Add("Id5", System.Data.DbType.Int32);
          cmdGetNeighborNodes.Parameters.Add("Id6", System.Data.DbType.Int32);
          cmdGetNeighborNodes.Parameters.Add("Id7", System.Data.DbType.Int32);
          cmdGetNeighborNodes.Parameters.Add("Id8", System.Data.DbType.Int32);
          cmdGetNeighborNodes.Parameters.Add("Id9", System.Data.DbType.Int32);
          cmdGetNeighborNodes.Parameters.Add("Id10", System.Data.DbType.Int32);
          cmdGetNeighborNodes.Parameters.Add("Id11", System.Data.DbType.Int32);
          cmdGetNeighborNodes.Parameters.Add("Id12", System.Data.DbType.Int32);
          cmdGetNeighborNodes.Parameters.Add("Id13", System.Data.DbType.Int32);
          cmdGetNeighborNodes.Parameters.Add("Id14", System.Data.DbType.Int32);
          cmdGetNeighborNodes.Parameters.Add("Id15", System.Data.DbType.Int32);
          cmdGetNeighborNodes.Parameters.Add("Id16", System.Data.DbType.Int32);
          cmdGetNeighborNodes.Parameters.Add("Id17", System.Data.DbType.Int32);
          cmdGetNeighborNodes.Parameters.Add("Id18", System.Data.DbType.Int32);
          cmdGetNeighborNodes.Parameters.Add("Id19", System.Data.DbType.Int32);
          cmdGetNeighborNodes.Prepare();
        }

        NeighborCacheItem nci = null;
        neighborsCache.TryGetValue(x.Id, out nci);
        if (nci != null)
        {
          Neighbors.AddRange(nci.Nexts);
          return;
        }

        int index = 0;
        int j = 0;
        // Slot 0 always holds x, so x is fetched even when the open set is empty.
        cmdGetNeighborNodes.Parameters[index].Value = x.Id;
        index++;

        foreach (P2PNode node in openNodesSorted.Keys)
        {
          j++;
          if (j == 50)
          {
            break;
          }
          if (!neighborsCache.ContainsKey(node.Id))
          {
            cmdGetNeighborNodes.Parameters[index].Value = node.Id;
            index++;
            if (index == 20)
            {
              break;
            }
          }
        }

        while (index < 20)
        {
          cmdGetNeighborNodes.Parameters[index].Value = -1;
          index++;
        }

        SQLiteDataReader reader = cmdGetNeighborNodes.ExecuteReader();

        int prevNodeId = -1;
        
        List<NeighborNode> Neighbors2 = null;

        // Rows are ordered by Id, so each run of equal Ids is one node's edge list; a list is
        // stored when the Id changes, and the last one is stored after the loop.
        while (reader.Read())
        {
          int id = reader.GetInt32(0);
          if (id != prevNodeId)
          {
            if (prevNodeId != -1)
            {
              NeighborCacheItem nsi = new NeighborCacheItem();
              nsi.Nexts = Neighbors2;
              neighborsCache.Add(prevNodeId, nsi);
            }
            prevNodeId = id;

            Neighbors2 = new List<NeighborNode>();
          }
          NeighborNode node = new NeighborNode();
          node.Next = new P2PNode(reader.GetInt32(1), reader.GetDouble(2), reader.GetDouble(3), reader.GetInt64(8), reader.GetByte(4), (int)(reader.GetInt16(5)), this);
          node.SpeedLimit = reader.GetInt16(5);
          node.Distance = reader.GetDouble(6);
          node.DelayType = reader.GetByte(7);

          Neighbors2.Add(node);
        }
        if (prevNodeId != -1)
        {
          NeighborCacheItem nsi = new NeighborCacheItem();
          nsi.Nexts = Neighbors2;
          neighborsCache.Add(prevNodeId, nsi);
        }
        reader.Close();
        reader.Dispose();

        neighborsCache.TryGetValue(x.Id, out nci);
        if (nci != null)
        {
          Neighbors.AddRange(nci.Nexts);
        }

      }
      catch (Exception)
      {
        throw;
      }
    }

    /// <summary>
    /// Finds successors from way geometry rather than from NeighborNodes: for each way through x,
    /// the node right after x's last occurrence in that way. Only the direction of node order is
    /// followed, and a way that ends at x adds nothing. Nodes built from NeighborNodes rows have no
    /// Ways, so in that case x is reloaded from Nodes.
    /// </summary>
    private P2PNode[] getNeighborNodes2(P2PNode x)
    {
      List<P2PNode> neighbors = new List<P2PNode>();
      try
      {
        foreach (int wayId in x.Ways ?? new P2PNode(x.Id, this).Ways)
        {
          P2PWay way = GetWay(wayId);
          int index = way.Nodes.FindLastIndex(n => n.Id == x.Id);
          if ((index + 1) < way.Nodes.Count)
          {
            P2PNode next = way.Nodes[index + 1];
            neighbors.Add(next);
          }
        }

      }
      catch (Exception)
      {
        throw;
      }
      return neighbors.ToArray();
    }

    /// <summary>
    /// Angle at nodeVia from the ray toward nodeFrom to the ray toward nodeTo, in radians from 0 to
    /// 2π, treating Lon and Lat as plane x and y. Acos gives a value from 0 to π; when the cross
    /// product vx1·vy2 − vy1·vx2 is negative, the angle is measured the other way round. Example:
    /// from due west (−1,0) to due north (0,1), the dot product 0 gives π/2 and the cross product
    /// −1 turns it into 3π/2. A zero-length ray gives NaN.
    /// </summary>
    private double getAngle(P2PNode nodeFrom, P2PNode nodeVia, P2PNode nodeTo)
    {
      double vx1 = nodeFrom.Lon - nodeVia.Lon;
      double vy1 = nodeFrom.Lat - nodeVia.Lat;

      double vx2 = nodeTo.Lon - nodeVia.Lon;
      double vy2 = nodeTo.Lat - nodeVia.Lat;

      double fi = Math.Acos((vx1 * vx2 + vy1 * vy2) / (Math.Sqrt(vx1 * vx1 + vy1 * vy1) * Math.Sqrt(vx2 * vx2 + vy2 * vy2)));
      if (vx1 * vy2 < vy1 * vx2)
      {
        fi = 2 * Math.PI - fi;
      }
      return fi;
    }

    /// <summary>
    /// Tells whether, arriving at nodeVia from nodeFrom, some other branch in otherNodes has a
    /// smaller getAngle value than nodeTo. A branch that copies nodeVia (same OldId) is replaced by
    /// its next successor with a different OldId, or dropped if there is none. Any NaN angle gives
    /// false, and so does nodeFrom equal to nodeVia.
    /// </summary>
    private bool checkPriorityAtRight(P2PNode nodeFrom, P2PNode nodeVia, P2PNode nodeTo, P2PNode[] otherNodes)
    {
      if (nodeFrom != nodeVia)
      {

        if (nodeTo.OldId == nodeVia.OldId)
        {
          P2PNode[] neighbors = getNeighborNodes2(nodeTo);
          foreach (P2PNode neighbor in neighbors)
          {
            if (neighbor.OldId != nodeVia.OldId && neighbor.OldId != nodeFrom.OldId)
            {
              nodeTo = neighbor;
              break;
            }
          }
          if (nodeTo.OldId == nodeVia.OldId)
          {
            return false;
          }


        }

        double fi = getAngle(nodeFrom, nodeVia, nodeTo);
        if (double.IsNaN(fi))
        {
          return false;
        }

        bool result = false;
        foreach (P2PNode node in otherNodes)
        {
          P2PNode otherNode = node;
          if (otherNode.OldId != nodeTo.OldId)
          {
            if (otherNode.OldId == nodeVia.OldId)
            {
              P2PNode[] neighbors = getNeighborNodes2(otherNode);
              foreach (P2PNode neighbor in neighbors)
              {
                if (neighbor.OldId != nodeVia.OldId && neighbor.OldId != nodeFrom.OldId && neighbor.OldId != nodeTo.OldId)
                {
                  otherNode = neighbor;
                  break;
                }
              }
              if (otherNode.OldId == nodeVia.OldId)
              {
                continue;
              }
            }

            double fi2 = getAngle(nodeFrom, nodeVia, otherNode);
            if (double.IsNaN(fi2))
            {
              result = false;
              break;
            }
            else
            {
              if (fi2 < fi)
              {
                result = true;
                break;
              }
            }
          }
        }
        return result;
      }
      return false;

    }

    /// <summary>
    /// Rebuilds NeighborNodes from Nodes and way geometry, one start node at a time. From each node
    /// it follows a run of single successors, summing their distances. It then writes an edge from
    /// the start node to every successor of the run's last node, with the run length plus the last
    /// leg. A* thus crosses plain stretches in one edge, and findDirectPath later restores the
    /// skipped nodes. Stopping through StopWorking leaves the table partly filled, since its old
    /// rows are already deleted.
    /// </summary>
    public void CalculateNeighborNodes()
    {
      StopWorking = false;
      try
      {
        SQLiteCommand cmd = Conn.CreateCommand();
        cmd.CommandText = "INSERT INTO NeighborNodes(Id,Next,Class,DelayType,SpeedLimit,Distance,Lat,Lon,OldId) VALUES(?,?,?,?,?,?,?,?,?)";
        cmd.Parameters.Add("Id",System.Data.DbType.Int32);
        cmd.Parameters.Add("Next", System.Data.DbType.Int32);
        cmd.Parameters.Add("Class", System.Data.DbType.Byte);
        cmd.Parameters.Add("DelayType", System.Data.DbType.Byte);
        cmd.Parameters.Add("SpeedLimit", System.Data.DbType.Int16);
        cmd.Parameters.Add("Distance", System.Data.DbType.Single);
        cmd.Parameters.Add("Lat", System.Data.DbType.Single);
        cmd.Parameters.Add("Lon", System.Data.DbType.Single);
        cmd.Parameters.Add("OldId", System.Data.DbType.Int64);
        cmd.Prepare();

        SQLiteCommand cmd2 = Conn.CreateCommand();
        cmd2.CommandText = "PRAGMA journal_mode=OFF";
        cmd2.ExecuteNonQuery();

        cmd2.CommandText = "PRAGMA synchronous=OFF";
        cmd2.ExecuteNonQuery();

        cmd2.CommandText = "DELETE FROM NeighborNodes";
        cmd2.ExecuteNonQuery();

        cmd2.CommandText = "SELECT Id FROM Nodes";
        SQLiteDataReader reader = cmd2.ExecuteReader();

        Dictionary<int, int> visited = new Dictionary<int, int>();
        while (reader.Read())
        {
          if (StopWorking)
          {
            break;
          }
          P2PNode startNode = new P2PNode(reader.GetInt32(0), this);
          P2PNode current = startNode;
          // cameFrom starts equal to current; if the run does not advance, checkPriorityAtRight
          // sees nodeFrom equal to nodeVia and returns false.
          P2PNode cameFrom = current;
          visited.Clear();
          visited.Add(current.Id, current.Id);
          double dist = 0.0;
          P2PNode[] neighbors;
          while (true)
          {
            neighbors = getNeighborNodes2(current);
            // The run stops at a branch or dead end, a loop back, a class change, a delay or a
            // node that lies on more than one way; neighbors then holds the successors of the last
            // node.
            if (neighbors.Length != 1 ||
                visited.ContainsKey(neighbors[0].Id) ||
                neighbors[0].NodeClass != startNode.NodeClass ||
                neighbors[0].DelayType != 0 ||
                neighbors[0].Ways.Length != 1)
            {
              break;
            }
            dist += distance(current, neighbors[0]);
            cameFrom = current;
            current = neighbors[0];
            visited.Add(current.Id, current.Id);
          }

          foreach (P2PNode neighbor in neighbors)
          {
            byte DelayType = neighbor.DelayType;
            // A neighbor with no delay of its own and a lower class number than the run's last
            // node gets EnterToMainWay. It gets EnterToMainWayPriorityAtRight instead when there
            // are several branches and checkPriorityAtRight finds one with a smaller angle.
            if (DelayType == 0 && neighbor.NodeClass < current.NodeClass)
            {
              DelayType |= (byte)DelayTypes.EnterToMainWay;
              if (neighbors.Length > 1 && checkPriorityAtRight(cameFrom, current, neighbor, neighbors))
              {
                DelayType = (byte)(DelayType & ~(byte)DelayTypes.EnterToMainWay);
                DelayType |= (byte)DelayTypes.EnterToMainWayPriorityAtRight;
              }
            }

            cmd.Parameters[0].Value = startNode.Id;
            cmd.Parameters[1].Value = neighbor.Id;
            cmd.Parameters[2].Value = neighbor.NodeClass;
            cmd.Parameters[3].Value = DelayType;
            cmd.Parameters[4].Value = neighbor.SpeedLimit;
            // The distance is the whole run from the start node plus the final leg, in meters.
            cmd.Parameters[5].Value = dist + distance(current, neighbor);
            cmd.Parameters[6].Value = neighbor.Lat;
            cmd.Parameters[7].Value = neighbor.Lon;
            cmd.Parameters[8].Value = neighbor.OldId;

            cmd.ExecuteNonQuery();
          }
        }
        cmd.Dispose();

        reader.Close();
        reader.Dispose();

        cmd2.Dispose();
      }
      catch (Exception ex)
      {
        throw ex;
      }
      
    }



    /// <summary>
    /// Turns the cameFrom chain into a node list from the start to the popped goal, then completes
    /// and expands it. The goal is a way's first node, so if its OldId is not the end, the end node
    /// found along one of its ways, measured from the way's start, is appended. Finally, each
    /// consecutive pair is filled in with the nodes skipped by collapsed NeighborNodes edges.
    /// </summary>
    private P2PNode[] reconstructPath(SortedDictionary<int, P2PNode> cameFrom, P2PNode currentNode, long StartOldNodeId, long EndOldNodeId)
    {
      List<P2PNode> path = new List<P2PNode>();
      P2PNode current2 = currentNode;
      while (current2 != null)
      {
        path.Insert(0, current2);
        cameFrom.TryGetValue(current2.Id, out current2);
      }

      foreach (P2PNode node in path)
      {
        Console.WriteLine(node.Id + "(" + node.OldId + ")");
      }
      
      if (path.Count > 0)
      {
        // Reloaded from Nodes because nodes created from NeighborNodes rows carry no Ways.
        P2PNode lastPathNode = new P2PNode(path[path.Count - 1].Id, this);
        if (lastPathNode.OldId != EndOldNodeId)
        {
          double dist=double.MaxValue;
          P2PNode lastNode = null;
          foreach (int wayId in lastPathNode.Ways)
          {
            P2PWay way = GetWay(wayId);
            double dist2 = 0.0;
            P2PNode prevNode = null;
            foreach (P2PNode node in way.Nodes)
            {
              if (prevNode != null)
              {
                dist2 += distance(prevNode, node);
              }
              prevNode = node;
              // Only the first end node in each way counts, and the way with the shortest prefix
              // up to it wins.
              if ((node.OldId == EndOldNodeId)&&(dist2<dist))
              {
                dist = dist2;
                lastNode = node;
                break;
              }
            }
          }
          if (lastNode != null)
          {
            path.Add(lastNode);
          }
        }
        // i is advanced past each inserted node, so the pair check resumes at the original next
        // node. Example: for [A, D] with findDirectPath(A, D) = [B, C], B goes in at 1 and C at 2,
        // leaving i at 3 and the path [A, B, C, D]; the loop then ends.
        for (int i = 1; i < path.Count; i++)
        {
          P2PNode prev = path[i - 1];
          P2PNode node = path[i];
          // findDirectPath returns null when the chain from prev ends or branches away from node;
          // nothing is inserted then.
          P2PNode[] items = findDirectPath(prev, node);
          foreach (P2PNode item in items ?? new P2PNode[0])
          {
            path.Insert(i, item);
            i++;
          }
        }
      }

      return path.ToArray();
    }

    /// <summary>
    /// Stores the expanded path under the requested OldIds, one row per node with its position in
    /// Order, in a single transaction committed at the end. FindPath calls it only after
    /// loadCachedPath found no rows for the pair.
    /// </summary>
    private void cachePath(long StartOldNodeId, long EndOldNodeId, P2PNode[] Path)
    {
      SQLiteTransaction tx = Conn.BeginTransaction();
      SQLiteCommand cmd = Conn.CreateCommand();
      cmd.Transaction = tx;
      cmd.CommandText = "INSERT INTO Paths(Start,End,Node,[Order]) VALUES(@Start,@End,@Node,@Order)";
      cmd.Parameters.Add("Start", System.Data.DbType.Int64);
      cmd.Parameters.Add("End", System.Data.DbType.Int64);
      cmd.Parameters.Add("Node", System.Data.DbType.Int32);
      cmd.Parameters.Add("Order", System.Data.DbType.Int32);
      cmd.Prepare();
      cmd.Parameters[0].Value = StartOldNodeId;
      cmd.Parameters[1].Value = EndOldNodeId;
      
      int Order = 0;
      foreach (P2PNode node in Path)
      {
        cmd.Parameters[2].Value = node.Id;
        cmd.Parameters[3].Value = Order;
        cmd.ExecuteNonQuery();
        Order++;
      }
      tx.Commit();
      cmd.Dispose();
      
    }

    /// <summary>
    /// Deletes all stored routes in Paths; the in-memory way and neighbor caches are left as they
    /// are.
    /// </summary>
    public void ClearCache()
    {
      SQLiteTransaction tx = Conn.BeginTransaction();
      SQLiteCommand cmd = Conn.CreateCommand();
      cmd.Transaction = tx;
      cmd.CommandText = "DELETE FROM Paths";
      cmd.ExecuteNonQuery();
      tx.Commit();
      cmd.Dispose();
    }

    /// <summary>
    /// Follows the only successor from n1 step by step, collecting the nodes passed, until n2 is
    /// the next node. At a branch point it returns the collected nodes if n2 is one of the branches
    /// and null otherwise; a dead end also gives null. Neither n1 nor n2 is in the result.
    /// </summary>
    private P2PNode[] findDirectPath(P2PNode n1, P2PNode n2)
    {
      List<P2PNode> resultPath = new List<P2PNode>();
      P2PNode node = n1;
      P2PNode[] neighbors;
      while (true)
      {
        neighbors = getNeighborNodes2(node);
        if (neighbors.Length == 0)
        {
          return null;
        }
        if (neighbors.Length > 1)
        {
          foreach (P2PNode n in neighbors)
          {
            if (n.Id == n2.Id)
            {
              return resultPath.ToArray();
            }
          }
          return null;
        }
        if (neighbors[0].Id == n2.Id)
        {
          return resultPath.ToArray();
        }
        resultPath.Add(neighbors[0]);
        node = neighbors[0];
      }
    }


    /// <summary>
    /// Loads the node in full just to read its position; an unknown Id leaves both values at 0.
    /// </summary>
    public void GetNodeLatLon(int Id, out double Lat, out double Lon)
    {
      P2PNode node = new P2PNode(Id,this);
      Lat = node.Lat;
      Lon = node.Lon;
    }
    
  }

  
}
