/*
 * Holds one way with its nodes in Node_Ways index order; the router treats the node after a given
 * node as its successor and walks this list to measure the way. Loading runs one joined query plus
 * a full P2PNode load for each node. The prepared command is stored on the router for reuse until
 * Close disposes it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SQLite;

namespace Router
{
  class P2PWay
  {
    private int _Id;
    private long OldId;
    private string _Name;
    private bool _IsRoundabout;
    private List<P2PNode> _Nodes = new List<P2PNode>();
    private bool isLoaded;
    

    public int Id
    {
      get { 
        return _Id; 
      }
    }

    public string Name
    {
      get { 
        return _Name; 
      }
    }

    public bool IsRoundabout
    {
      get
      {
        return _IsRoundabout;
      }
    }

    public List<P2PNode> Nodes
    {
      get
      {
        return _Nodes;
      }
    }

    /// <summary>
    /// Builds an empty way without touching the database.
    /// </summary>
    public P2PWay(int Id, string Name, Boolean IsRoundabout)
    {
      _Id = Id;
      _Name = Name;
      _IsRoundabout=IsRoundabout;
      _Nodes = new List<P2PNode>();
    }

    /// <summary>
    /// Loads the way at once, so constructing one runs queries; GetWay caches the result.
    /// </summary>
    public P2PWay(int Id, P2PRouter Router)
    {
      _Id = Id;
      this.load(Router);
    }

    public static void Close(P2PRouter Router)
    {
      if (Router.cmdLoadWay != null)
      {
        Router.cmdLoadWay.Dispose();
        Router.cmdLoadWay = null;
      }
    }

    /// <summary>
    /// Left join gives one row per node; a way with no nodes yields one row with a null NodeId,
    /// which adds no node.
    /// </summary>
    private void load(P2PRouter Router)
    {
      SQLiteCommand cmdLoadWay = Router.cmdLoadWay;

      if (cmdLoadWay == null)
      {
        cmdLoadWay = Router.Conn.CreateCommand();
        cmdLoadWay.CommandText = 
          "SELECT Ways.OldId,Name,IsRoundabout,Node_Ways.NodeId "+
          "FROM Ways "+
          "LEFT JOIN Node_Ways ON Node_Ways.WayId=Ways.Id "+
          "WHERE Ways.Id=@Id ORDER BY Node_Ways.[Index]";
        cmdLoadWay.Parameters.Add("Id", System.Data.DbType.Int32);
        cmdLoadWay.Prepare();
        Router.cmdLoadWay = cmdLoadWay;
      }

      
      cmdLoadWay.Parameters[0].Value = (long) _Id;
      SQLiteDataReader reader = cmdLoadWay.ExecuteReader();
      try
      {
        bool first = true;
        int prevNodeId = -1;
        while (reader.Read())
        {
          // The way columns repeat on every joined row, so only the first row is read for them.
          if (first)
          {
            OldId = reader.GetInt64(0);
            _Name = reader.GetString(1);
            _IsRoundabout = reader.GetBoolean(2);
            first = false;
          }
          if (reader.IsDBNull(3))
          {
            continue;
          }
          int id = reader.GetInt32(3);
          // A node repeated in consecutive rows is added once.
          if (id != prevNodeId)
          {
            P2PNode node = new P2PNode(reader.GetInt32(3), Router);
            Nodes.Add(node);
          }
          prevNodeId = id;
        }
      }
      finally
      {
        reader.Close();
        reader.Dispose();
      }

      // isLoaded is set even when the way had no row at all; in that case Name stays null and
      // Nodes stays empty.
      isLoaded = true;
    }
  }
}
