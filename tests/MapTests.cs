/*
 * Checks the OSM import and the router on a small test map. MapFixture imports Data/map.osm once
 * into a temporary SQLite file that every test in MapTests shares. The fixture reads that file
 * with plain SQL to list each OSM way's one-way copies and the turn links made at a node, and the
 * tests compare these with the expected road layout. Further tests check routes, lengths and times
 * from P2PRouter. Others stop an import through its progress window from a second thread, and
 * check that the route window finds cached routes until the cache is cleared.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Map;
using Router;
using Xunit;

namespace FormEditor.Tests
{
    /// <summary>
    /// Imports Data/map.osm once: roads crossing, a one-way road, a oneway=-1 road, a roundabout, a
    /// no_left_turn at node 2 (from way 100 onto 103), an only_straight_on at node 3 (from 104 onto
    /// 110), tagged and self-closing nodes, and a footway (106) through node 30; apart from these,
    /// road 40-41-42-43 (120), reached from 44 by 40 (121) or by 45 and 43 (122).
    /// </summary>
    public class MapFixture : IDisposable
    {
        public readonly string OsmPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "map.osm");
        public readonly string MapPath = Path.Combine(Path.GetTempPath(), "FormEditorTests-map.db");
        /// <summary>
        /// False when the import failed. Only the first test asserts it, and the other tests read
        /// the file directly.
        /// </summary>
        public readonly bool Imported;

        public MapFixture()
        {
            Imported = new ImportMap().LoadMap(OsmPath, MapPath);
        }

        public void Dispose()
        {
            // xUnit disposes a class fixture after all tests of the class have run, so the shared
            // map file lasts for the whole class.
            File.Delete(MapPath);
        }

        public static List<object[]> Query(string MapPath, string Sql, params object[] Values)
        {
            List<object[]> Rows = new List<object[]>();
            using (SQLiteConnection Conn = new SQLiteConnection("Data Source=" + MapPath))
            {
                Conn.Open();
                SQLiteCommand Cmd = Conn.CreateCommand();
                Cmd.CommandText = Sql;
                for (int i = 0; i < Values.Length; i++)
                    Cmd.Parameters.AddWithValue("@p" + i, Values[i]);
                using (SQLiteDataReader Reader = Cmd.ExecuteReader())
                {
                    while (Reader.Read())
                    {
                        object[] Row = new object[Reader.FieldCount];
                        Reader.GetValues(Row);
                        Rows.Add(Row);
                    }
                }
            }
            return Rows;
        }

        /// <summary>
        /// The OSM node ids of each one-way copy of an OSM way, in driving order.
        /// </summary>
        public List<string> Copies(long WayId)
        {
            // Rows are grouped by the internal way id and their node ids joined in Index order.
            // The copies are then sorted as strings, so the result does not depend on the ids the
            // import assigned. For example, way 100 between 1 and 2 through 11 gives "1,11,2" and
            // "2,11,1".
            return Query(MapPath,
                "SELECT w.Id, n.OldId FROM Ways w JOIN Node_Ways nw ON nw.WayId=w.Id JOIN Nodes n ON n.Id=nw.NodeId " +
                "WHERE w.OldId=@p0 ORDER BY w.Id, nw.[Index]", WayId)
                .GroupBy(Row => Row[0]).Select(Copy => string.Join(",", Copy.Select(Row => Row[1]))).OrderBy(Copy => Copy).ToList();
        }

        /// <summary>
        /// "from way>to way" for each link made at an OSM node, the ways named by their OSM ids.
        /// </summary>
        public List<string> Turns(long Via)
        {
            // A link is a way with OldId -1 and two nodes. Its node 0 lies on the way turned from
            // and its node 1 on the way turned onto, and both ways are found as the other ways
            // through those nodes that have a real OSM id. Only links whose first node has OSM id
            // Via are kept. A pair appears once per matching row, so it repeats when several
            // copies meet there.
            return Query(MapPath,
                "SELECT fw.OldId, tw.OldId FROM Ways l " +
                "JOIN Node_Ways a ON a.WayId=l.Id AND a.[Index]=0 JOIN Node_Ways b ON b.WayId=l.Id AND b.[Index]=1 " +
                "JOIN Nodes n ON n.Id=a.NodeId " +
                "JOIN Node_Ways fa ON fa.NodeId=a.NodeId AND fa.WayId<>l.Id JOIN Ways fw ON fw.Id=fa.WayId AND fw.OldId<>-1 " +
                "JOIN Node_Ways tb ON tb.NodeId=b.NodeId AND tb.WayId<>l.Id JOIN Ways tw ON tw.Id=tb.WayId AND tw.OldId<>-1 " +
                "WHERE l.OldId=-1 AND n.OldId=@p0", Via)
                .Select(Row => Row[0] + ">" + Row[1]).OrderBy(Turn => Turn).ToList();
        }
    }

    public class MapTests : IClassFixture<MapFixture>
    {
        private readonly MapFixture Map;

        public MapTests(MapFixture Map)
        {
            this.Map = Map;
        }

        [Fact]
        public void ImportWritesTheRoadsOfTheFileAndLeavesFootwaysOut()
        {
            Assert.True(Map.Imported);
            // Node 30, which lies only on the footway, is missing. DISTINCT is needed because one
            // OSM node can be written more than once.
            List<long> Nodes = MapFixture.Query(Map.MapPath, "SELECT DISTINCT OldId FROM Nodes ORDER BY OldId").Select(Row => (long)Row[0]).ToList();
            Assert.Equal(new long[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 11, 12, 21, 22, 23, 24, 25, 40, 41, 42, 43, 44, 45 }, Nodes);
            Assert.Empty(Map.Copies(106));
            // MIN is taken over all rows of the node. Node 3, which has the traffic signals, gets
            // delay type 1, and node 12 gets 2.
            Assert.Equal(1L, MapFixture.Query(Map.MapPath, "SELECT MIN(DelayType) FROM Nodes WHERE OldId=@p0", 3)[0][0]);
            Assert.Equal(2L, MapFixture.Query(Map.MapPath, "SELECT MIN(DelayType) FROM Nodes WHERE OldId=@p0", 12)[0][0]);
            Assert.Equal(1L, MapFixture.Query(Map.MapPath, "SELECT MIN(IsRoundabout) FROM Ways WHERE OldId=@p0", 107)[0][0]);
            Assert.NotEmpty(MapFixture.Query(Map.MapPath, "SELECT * FROM NeighborNodes"));
        }

        [Fact]
        public void RoadsAreSplitAtJunctionsIntoCopiesForEachDirection()
        {
            // Way 100 is cut at junctions 2 and 3, with one copy of each piece in each direction.
            // Node 11 is not a junction, so it stays inside its piece.
            Assert.Equal(new[] { "1,11,2", "2,11,1", "2,3", "3,2", "3,4", "4,3" }, Map.Copies(100));
            Assert.Equal(new[] { "2,12,6", "6,12,2" }, Map.Copies(103));
        }

        [Fact]
        public void OneWayRoadsGetOneCopyInTheirDirection()
        {
            // These one-way roads give a single copy of each piece, in one direction only. The
            // roundabout 107 is cut at 22 and 24.
            Assert.Equal(new[] { "5,6", "6,7", "7,8" }, Map.Copies(101));
            Assert.Equal(new[] { "8,4" }, Map.Copies(105));
            Assert.Equal(new[] { "22,21,24", "24,23,22" }, Map.Copies(107));
        }

        [Fact]
        public void JunctionsLinkOnlyTheTurnsThatRestrictionsAllow()
        {
            // No link goes from 100 onto 103 at node 2, because no_left_turn forbids it, while
            // 103>100 and 103>103 are kept.
            Assert.Equal(new[] { "100>100", "100>100", "100>100", "100>100", "103>100", "103>100", "103>103" }, Map.Turns(2));
            // only_straight_on at 3 leaves 104 a single way out, onto 110. Links from 100 onto 104
            // there still exist.
            Assert.Equal(new[] { "104>110" }, Map.Turns(3).Where(Turn => Turn.StartsWith("104>")).ToArray());
            Assert.Contains("100>104", Map.Turns(3));
        }
    

        /// <summary>
        /// The progress window that an import on another thread shows; read again while that
        /// thread changes the list of open forms.
        /// </summary>
        static ProgressForm OpenProgressForm()
        {
            while (true)
            {
                // Enumerating Application.OpenForms can throw InvalidOperationException while
                // another thread changes the list, so the read is retried until it completes. Null
                // means no progress window is open.
                try { return Application.OpenForms.OfType<ProgressForm>().FirstOrDefault(); }
                catch (InvalidOperationException) { }
            }
        }

        [Fact]
        public void StopButtonOfTheProgressWindowEndsTheImport()
        {
            // The import reads the OSM file from a pipe, so it waits at the first step until the
            // Stop button has been pressed and the file is written. Another process writes it,
            // as Mono refuses a second open of the file within one process at random.
            while (OpenProgressForm() != null)
                Thread.Sleep(50);
            string Pipe = Path.Combine(Path.GetTempPath(), "FormEditorTests-stop.osm");
            string StopMap = Path.Combine(Path.GetTempPath(), "FormEditorTests-stop.db");
            File.Delete(Pipe);
            // mkfifo makes a named pipe, and opening it for reading blocks until cp writes into
            // it.
            Process.Start("mkfifo", Pipe).WaitForExit();
            Thread User = new Thread(delegate ()
            {
                Form Progress;
                while ((Progress = OpenProgressForm()) == null)
                    Thread.Sleep(50);
                // Invoke runs the click on the thread that owns the progress window.
                Progress.Invoke((MethodInvoker)delegate { Ui.Find<Button>(Progress, "buttonStop").PerformClick(); });
                Process.Start("cp", "\"" + Map.OsmPath + "\" \"" + Pipe + "\"").WaitForExit();
            });
            User.Start();
            // LoadMap returns false because Stop was pressed, even though the whole file arrives
            // afterwards.
            Assert.False(new ImportMap().LoadMap(Pipe, StopMap));
            User.Join();
            File.Delete(Pipe);
            File.Delete(StopMap);
        }

        [Fact]
        public void RouteFollowsOneWayRoadsAndAvoidsForbiddenTurns()
        {
            P2PRouter Router = new P2PRouter();
            Assert.False(Router.OpenMap(Map.MapPath + ".missing"));
            Assert.True(Router.OpenMap(Map.MapPath));
            long Start = Router.GetNearestNode(55.7521, 37.6089);
            long End = Router.GetNearestNode(55.7519, 37.6031);
            // A point far from every road gives -1, and FindPath given -1 returns null.
            Assert.Equal(-1, Router.GetNearestNode(56.0, 38.0));
            Assert.Null(Router.FindPath(-1, End, false));
            int[] Path = Router.FindPath(Start, End, false);
            double Length = Router.GetPathLength(Path);
            double Time = Router.GetPathTime(Path);
            string Dump = Router.DumpPathTime(Path);
            // Timing the same path again with TrafficSignalsTime at 0 isolates the delay of the
            // signals.
            Router.TrafficSignalsTime = 0;
            double TimeWithoutSignals = Router.GetPathTime(Path);
            Router.Close();

            List<long> Nodes = new List<long>();
            double Expected = 0;
            double Lat = 0, Lon = 0;
            // Path holds internal node ids. Neighbouring ids with the same OSM id are copies at a
            // junction and collapse into one. The distances between the remaining OSM nodes add up
            // to the expected length.
            foreach (int Id in Path)
            {
                object[] Node = MapFixture.Query(Map.MapPath, "SELECT OldId, Lat, Lon FROM Nodes WHERE Id=@p0", Id)[0];
                if (Nodes.Count > 0 && Nodes[Nodes.Count - 1] == (long)Node[0])
                    continue;
                if (Nodes.Count > 0)
                    Expected += P2PRouter.Distance(Lat, Lon, (double)Node[1], (double)Node[2]);
                Nodes.Add((long)Node[0]);
                Lat = (double)Node[1];
                Lon = (double)Node[2];
            }
            // Westwards along B (5-6-7-8) is against its one-way, and from A at 2 the turn onto Y
            // (2-12-6) is forbidden, so the route goes round by A and X.
            Assert.Equal(new long[] { 8, 4, 3, 2, 11, 1, 5, 6 }, Nodes);
            // The router's length must match the summed node distances within 5 m.
            Assert.InRange(Length, Expected - 5, Expected + 5);
            Assert.True(Time > 0);
            // The route passes the traffic signals at 3.
            Assert.Contains(" Узел 3 Задержка 1 ", Dump);
            // The one signal node on the route adds at least 20 s with the router's initial
            // TrafficSignalsTime.
            Assert.True(Time >= TimeWithoutSignals + 20);
        }

        [Fact]
        public void RouteIntoARoadComesByItsNearerEndAndCostsTheLastHop()
        {
            P2PRouter Router = new P2PRouter();
            Assert.True(Router.OpenMap(Map.MapPath));
            // 42 lies next to 43 on road 40-41-42-43: from 44 the way by 45 and 43 is the shorter.
            int[] Path = Router.FindPath(Router.GetNearestNode(55.7582, 37.6230), Router.GetNearestNode(55.76, 37.6305), false);
            // 11 lies inside the road from 1 to 2, so the route from 1 is one hop of 94 m.
            double HopTime = Router.GetPathTime(Router.FindPath(Router.GetNearestNode(55.75, 37.6), Router.GetNearestNode(55.75, 37.6015), false));
            Router.Close();

            // Distinct collapses repeated OSM ids, leaving the route 44, 45, 43, 42.
            Assert.Equal(new long[] { 44, 45, 43, 42 }, Path.Select(Id => (long)MapFixture.Query(Map.MapPath, "SELECT OldId FROM Nodes WHERE Id=@p0", Id)[0][0]).Distinct());
            // Seconds for 94 m at NormalSpeed in km/h are 94 * 3.6 / speed: at 60 km/h that is
            // 338.4 / 60 = 5.64 s, and the measured time must be within 0.5 s of it.
            Assert.InRange(HopTime, 94 * 3.6 / Router.NormalSpeed - 0.5, 94 * 3.6 / Router.NormalSpeed + 0.5);
        }

        [Fact]
        public void RouteWindowFindsCachedRouteUntilTheCacheIsCleared()
        {
            string CacheMap = Path.Combine(Path.GetTempPath(), "FormEditorTests-cache.db");
            // The test works on a copy because it deletes the copy's roads.
            File.Copy(Map.MapPath, CacheMap, true);
            string Found;
            using (RouteForm Form = new RouteForm())
            {
                Form.Show();
                TextBox Result = Ui.Find<TextBox>(Form, "textResult");
                Assert.True(Form.OpenMap(CacheMap));
                // "55,75" with a comma checks that the form reads a comma as a decimal point.
                Ui.Find<TextBox>(Form, "textStartLat").Text = "55,75";
                Ui.Find<TextBox>(Form, "textStartLon").Text = "37.600";
                Ui.Find<TextBox>(Form, "textEndLat").Text = "55.75";
                Ui.Find<TextBox>(Form, "textEndLon").Text = "37.614";
                Ui.Find<CheckBox>(Form, "checkCache").Checked = true;
                Ui.Find<Button>(Form, "buttonFind").PerformClick();
                Found = Result.Text;
                Assert.Contains("Длина: ", Found);
                // The form, and with it its router, is closed before the roads are deleted through
                // another connection.
                Form.Close();

                // With the roads gone only the cache can answer.
                MapFixture.Query(CacheMap, "DELETE FROM NeighborNodes");
                // A non-empty Paths table shows that the first search wrote the cache.
                Assert.NotEmpty(MapFixture.Query(CacheMap, "SELECT * FROM Paths"));
            }
            using (RouteForm Form = new RouteForm())
            {
                Form.Show();
                TextBox Result = Ui.Find<TextBox>(Form, "textResult");
                // The check box stays unchecked here. With the roads gone, a matching first line
                // can only come from the cached route.
                Form.OpenMap(CacheMap);
                // A router open on another map reads that map's cache, not this one's.
                P2PRouter Other = new P2PRouter();
                Assert.True(Other.OpenMap(Map.MapPath));
                // A search on a second router open on the original map must not change what this
                // form's router reads.
                Other.FindPath(1, 4, false);
                Ui.Find<TextBox>(Form, "textStartLat").Text = "55.75";
                Ui.Find<TextBox>(Form, "textStartLon").Text = "37.600";
                Ui.Find<TextBox>(Form, "textEndLat").Text = "55.75";
                Ui.Find<TextBox>(Form, "textEndLon").Text = "37.614";
                Ui.Find<Button>(Form, "buttonFind").PerformClick();
                Assert.Equal(Found.Split('\n')[0], Result.Text.Split('\n')[0]);
                Other.Close();
                Ui.Find<Button>(Form, "buttonClearCache").PerformClick();
                Ui.Find<Button>(Form, "buttonFind").PerformClick();
                // With the cache cleared and NeighborNodes empty, no route can be found.
                Assert.Equal("Маршрут не найден", Result.Text);
                Ui.Find<TextBox>(Form, "textStartLat").Text = "56";
                Ui.Find<Button>(Form, "buttonFind").PerformClick();
                // Latitude 56 is far from every road, so the start check fails before any search
                // runs.
                Assert.Equal("Нет дороги рядом с начальной точкой", Result.Text);
                Form.Close();
            }
            // Clearing the cache emptied the Paths table of the copy; it is read after the form
            // has closed its router.
            Assert.Empty(MapFixture.Query(CacheMap, "SELECT * FROM Paths"));
            File.Delete(CacheMap);
        }
    }
}
