/*
 * Represents one routing graph node: its position, OldId, class, speed limit, delay flags, the
 * ways that contain it, and scores that the router's A* search writes. The database constructor
 * loads all of this from Nodes and Node_Ways. It uses commands prepared on first use and kept on
 * the router for every later node, and Close disposes them. The other constructor takes values
 * already read from a NeighborNodes row, which leaves Ways null and DelayType 0.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace Router
{
  class P2PNode
  {
    private int _Id;
    private double _Lat;
    private double _Lon;
    private int[] _Ways;
    /// <summary>
    /// Times in seconds written by the search: GScore from the start, HScore estimated to the goal,
    /// FScore their sum used for ordering, and EScore from a way's first node to an end node.
    /// </summary>
    private double _GScore;
    private double _HScore;
    private double _FScore;
    private double _EScore;
    private long _OldId;
    private byte? _NodeClass;
    private byte? _DelayType;
    private int? _SpeedLimit;

    public int Id
    {
      get { return _Id; }
    }

    public double Lat
    {
      get { return _Lat; }
    }

    public double Lon
    {
      get { return _Lon; }
    }

    public int[] Ways
    {
      get { return _Ways; }
    }

    public double GScore
    {
      get { return _GScore; }
      set { _GScore = value; }
    }

    public double HScore
    {
      get { return _HScore; }
      set { _HScore = value; }
    }

    public double EScore
    {
      get { return _EScore; }
      set { _EScore = value; }
    }

    public double FScore
    {
      get { return _FScore; }
      set { _FScore = value; }
    }

    public long OldId
    {
      get { return _OldId; }
    }

    /// <summary>
    /// Casting the nullable back throws InvalidOperationException when no value was loaded, as when
    /// the database constructor finds no row.
    /// </summary>
    public byte NodeClass
    {
      get { return (byte) _NodeClass; }
    }

    public byte DelayType
    {
      get { return (byte)_DelayType; }
    }

    public int SpeedLimit
    {
      get { return (int)_SpeedLimit; }
    }

    public P2PNode(int Id, double Lat, double Lon, long OldId,byte? NodeClass,int? SpeedLimit,P2PRouter Router)
    {
      _Lat = Lat;
      _Lon = Lon;
      _Id = Id;
      _OldId = OldId;
      _NodeClass = NodeClass;
      _Ways = null;
      _DelayType = 0;
      _SpeedLimit = SpeedLimit;
    }

    public P2PNode(int Id, P2PRouter Router)
    {
      _Id = Id;

      SQLiteCommand cmdLoadNode = Router.cmdLoadNode;

      if (cmdLoadNode == null)
      {
        cmdLoadNode = Router.Conn.CreateCommand();
        cmdLoadNode.CommandText = "SELECT Lat,Lon,OldId,[Class],SpeedLimit FROM Nodes WHERE Id=@Id";
        cmdLoadNode.Parameters.Add("Id", System.Data.DbType.Int32);
        cmdLoadNode.Prepare();
        Router.cmdLoadNode = cmdLoadNode;
      }

      SQLiteCommand cmdGetNodeWays = Router.cmdGetNodeWays;

      if (cmdGetNodeWays == null)
      {
        cmdGetNodeWays = Router.Conn.CreateCommand();
        cmdGetNodeWays.CommandText = "SELECT WayId FROM Node_Ways WHERE NodeId=@Id";
        cmdGetNodeWays.Parameters.Add("Id", System.Data.DbType.Int32);
        cmdGetNodeWays.Prepare();
        Router.cmdGetNodeWays = cmdGetNodeWays;
      }

      cmdLoadNode.Parameters[0].Value = (Int64)Id;
      SQLiteDataReader reader = cmdLoadNode.ExecuteReader();
      // With no matching row, Lat and Lon stay 0, and class and speed limit stay null.
      if (reader.Read())
      {
        _Lat = reader.GetDouble(0);
        _Lon = reader.GetDouble(1);
        _OldId = reader.GetInt64(2);
        _NodeClass = reader.GetByte(3);
        _SpeedLimit = reader.GetInt16(4);
      }
      reader.Close();
      reader.Dispose();

      SQLiteCommand cmdLoadNodeDelayType = Map.Node.Prepare(ref Router.cmdLoadNodeDelayType, Router.Conn, "SELECT DelayType FROM Nodes WHERE Id=@Id", "@Id");
      cmdLoadNodeDelayType.Parameters[0].Value = (Int64)Id;
      object delayType = cmdLoadNodeDelayType.ExecuteScalar();
      // A missing row or a NULL column gives DelayType 0, meaning no delay.
      _DelayType = (delayType == null || delayType is DBNull) ? (byte)0 : Convert.ToByte(delayType);

      cmdGetNodeWays.Parameters[0].Value = (Int64) Id;
      reader = cmdGetNodeWays.ExecuteReader();
      List<int> ways = new List<int>();
      while (reader.Read())
      {
        ways.Add(reader.GetInt32(0));
      }
      reader.Close();
      reader.Dispose();
      // Ways lists every way that contains the node, in query order, and is empty if there are
      // none.
      _Ways = ways.ToArray();
    }

    /// <summary>
    /// Disposes the three shared node commands and clears the fields, so the next load prepares
    /// them again.
    /// </summary>
    public static void Close(P2PRouter Router)
    {
      if (Router.cmdLoadNode != null)
      {
        Router.cmdLoadNode.Dispose();
        Router.cmdLoadNode = null;
      }
      if (Router.cmdGetNodeWays != null)
      {
        Router.cmdGetNodeWays.Dispose();
        Router.cmdGetNodeWays = null;
      }
      Map.Node.Dispose(ref Router.cmdLoadNodeDelayType);
    }

    /// <summary>
    /// True for class 5; both the search and the time costing treat such nodes specially.
    /// </summary>
    public bool IsServiceWayNode
    {
      get
      {
        return (NodeClass == 5);
      }
    }
  }
}
