/*
 * Lets the user open a road map file, type start and end coordinates as latitude and longitude,
 * and see the route between the road nodes nearest to them, with its node count, length, time and
 * a per-step time dump. A button also clears the route cache. Every handler works through the
 * single P2PRouter held in router. OpenMap replaces that router, and closing the form closes it.
 * Each action first checks that a map is open and writes its outcome, result or error, into
 * textResult.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Windows.Forms;

namespace Router
{
  /// <summary>
  /// Route search on an imported map: the nearest road node of each point, the path between them,
  /// its length, its time and the time of each step.
  /// </summary>
  internal class RouteForm : Form
  {
    private IContainer components = null;
    private Label labelMap;
    private TextBox textMap;
    private Button buttonOpenMap;
    private Label labelStart;
    private TextBox textStartLat;
    private TextBox textStartLon;
    private Label labelEnd;
    private TextBox textEndLat;
    private TextBox textEndLon;
    private CheckBox checkCache;
    private Button buttonFind;
    private Button buttonClearCache;
    private TextBox textResult;

    /// <summary>
    /// Null until a map opens. It goes back to null after a failed open or when the form closes,
    /// and every handler reads null as "no map open".
    /// </summary>
    private P2PRouter router;

    public RouteForm()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Opens the map file for the searches that follow; false when it cannot be opened.
    /// </summary>
    public bool OpenMap(string Path)
    {
      // The previous router is closed before a new one is made, so a failed open leaves no map
      // open at all.
      if (router != null)
      {
        router.Close();
      }
      router = new P2PRouter();
      if (!router.OpenMap(Path))
      {
        router = null;
        textMap.Text = "";
        textResult.Text = "Не удалось открыть карту " + Path;
        return false;
      }
      textMap.Text = Path;
      textResult.Text = "";
      return true;
    }

    private void OnOpenMap(object sender, EventArgs e)
    {
      OpenFileDialog dialog = new OpenFileDialog();
      dialog.Filter = "Карты (*.db)|*.db|Все файлы (*.*)|*.*";
      if (dialog.ShowDialog(this) == DialogResult.OK)
      {
        OpenMap(dialog.FileName);
      }
    }

    /// <summary>
    /// A comma is turned into a point before invariant-culture parsing, so both "55,75" and "55.75"
    /// read as 55.75.
    /// </summary>
    private static bool parseCoordinate(TextBox box, out double value)
    {
      return double.TryParse(box.Text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
    }

    private void OnFind(object sender, EventArgs e)
    {
      if (router == null)
      {
        textResult.Text = "Сначала откройте карту";
        return;
      }
      double startLat, startLon, endLat, endLon;
      if (!parseCoordinate(textStartLat, out startLat) || !parseCoordinate(textStartLon, out startLon) ||
          !parseCoordinate(textEndLat, out endLat) || !parseCoordinate(textEndLon, out endLon))
      {
        textResult.Text = "Неверные координаты";
        return;
      }
      // GetNearestNode gives -1 when no road node is near. The start is checked before the end is
      // looked up, so the start error wins when both points fail.
      long start = router.GetNearestNode(startLat, startLon);
      if (start == -1)
      {
        textResult.Text = "Нет дороги рядом с начальной точкой";
        return;
      }
      long end = router.GetNearestNode(endLat, endLon);
      if (end == -1)
      {
        textResult.Text = "Нет дороги рядом с конечной точкой";
        return;
      }
      // The check box state is passed to FindPath as its third argument. A null result means no
      // route.
      int[] path = router.FindPath(start, end, checkCache.Checked);
      if (path == null)
      {
        textResult.Text = "Маршрут не найден";
        return;
      }

      double firstLat, firstLon, lastLat, lastLon;
      // The first and last nodes of the path are shown rather than the typed points, because the
      // route runs between the nearest road nodes.
      router.GetNodeLatLon(path[0], out firstLat, out firstLon);
      router.GetNodeLatLon(path[path.Length - 1], out lastLat, out lastLon);
      StringBuilder s = new StringBuilder();
      s.AppendLine("Узлов в пути: " + path.Length);
      s.AppendLine(string.Format(CultureInfo.InvariantCulture, "Начало: {0:F6}, {1:F6}", firstLat, firstLon));
      s.AppendLine(string.Format(CultureInfo.InvariantCulture, "Конец: {0:F6}, {1:F6}", lastLat, lastLon));
      s.AppendLine(string.Format(CultureInfo.InvariantCulture, "Длина: {0:F0} м", router.GetPathLength(path)));
      s.AppendLine(string.Format(CultureInfo.InvariantCulture, "Время: {0:F0} с", router.GetPathTime(path)));
      s.AppendLine();
      s.Append(router.DumpPathTime(path));
      // Line ends are first folded to \n and then all expanded to \r\n. A multiline TextBox needs
      // CRLF to break lines, and text that already has \r\n would otherwise turn into \r\r\n.
      textResult.Text = s.ToString().Replace("\r\n", "\n").Replace("\n", "\r\n");
    }

    private void OnClearCache(object sender, EventArgs e)
    {
      if (router == null)
      {
        textResult.Text = "Сначала откройте карту";
        return;
      }
      router.ClearCache();
      textResult.Text = "Кэш маршрутов очищен";
    }

    /// <summary>
    /// Closing the router here releases the map file when the window closes, before disposal.
    /// </summary>
    protected override void OnFormClosed(FormClosedEventArgs e)
    {
      if (router != null)
      {
        router.Close();
        router = null;
      }
      base.OnFormClosed(e);
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.labelMap = new Label();
      this.textMap = new TextBox();
      this.buttonOpenMap = new Button();
      this.labelStart = new Label();
      this.textStartLat = new TextBox();
      this.textStartLon = new TextBox();
      this.labelEnd = new Label();
      this.textEndLat = new TextBox();
      this.textEndLon = new TextBox();
      this.checkCache = new CheckBox();
      this.buttonFind = new Button();
      this.buttonClearCache = new Button();
      this.textResult = new TextBox();
      this.SuspendLayout();
      // 
      // labelMap
      // 
      this.labelMap.AutoSize = true;
      this.labelMap.Location = new Point(9, 15);
      this.labelMap.Name = "labelMap";
      this.labelMap.Size = new Size(40, 13);
      this.labelMap.TabIndex = 13;
      this.labelMap.Text = "Карта:";
      // 
      // textMap
      // 
      this.textMap.Location = new Point(120, 12);
      this.textMap.Name = "textMap";
      this.textMap.ReadOnly = true;
      this.textMap.Size = new Size(340, 20);
      this.textMap.TabIndex = 0;
      // 
      // buttonOpenMap
      // 
      this.buttonOpenMap.Location = new Point(466, 10);
      this.buttonOpenMap.Name = "buttonOpenMap";
      this.buttonOpenMap.Size = new Size(106, 24);
      this.buttonOpenMap.TabIndex = 1;
      this.buttonOpenMap.Text = "Открыть...";
      this.buttonOpenMap.UseVisualStyleBackColor = true;
      this.buttonOpenMap.Click += new EventHandler(this.OnOpenMap);
      // 
      // labelStart
      // 
      this.labelStart.AutoSize = true;
      this.labelStart.Location = new Point(9, 45);
      this.labelStart.Name = "labelStart";
      this.labelStart.Size = new Size(105, 13);
      this.labelStart.TabIndex = 14;
      this.labelStart.Text = "Начало (шир., долг.):";
      // 
      // textStartLat
      // 
      this.textStartLat.Location = new Point(120, 42);
      this.textStartLat.Name = "textStartLat";
      this.textStartLat.Size = new Size(100, 20);
      this.textStartLat.TabIndex = 2;
      // 
      // textStartLon
      // 
      this.textStartLon.Location = new Point(226, 42);
      this.textStartLon.Name = "textStartLon";
      this.textStartLon.Size = new Size(100, 20);
      this.textStartLon.TabIndex = 3;
      // 
      // labelEnd
      // 
      this.labelEnd.AutoSize = true;
      this.labelEnd.Location = new Point(9, 71);
      this.labelEnd.Name = "labelEnd";
      this.labelEnd.Size = new Size(99, 13);
      this.labelEnd.TabIndex = 15;
      this.labelEnd.Text = "Конец (шир., долг.):";
      // 
      // textEndLat
      // 
      this.textEndLat.Location = new Point(120, 68);
      this.textEndLat.Name = "textEndLat";
      this.textEndLat.Size = new Size(100, 20);
      this.textEndLat.TabIndex = 4;
      // 
      // textEndLon
      // 
      this.textEndLon.Location = new Point(226, 68);
      this.textEndLon.Name = "textEndLon";
      this.textEndLon.Size = new Size(100, 20);
      this.textEndLon.TabIndex = 5;
      // 
      // checkCache
      // 
      this.checkCache.AutoSize = true;
      this.checkCache.Location = new Point(120, 96);
      this.checkCache.Name = "checkCache";
      this.checkCache.Size = new Size(136, 17);
      this.checkCache.TabIndex = 6;
      this.checkCache.Text = "Кэшировать маршрут";
      this.checkCache.UseVisualStyleBackColor = true;
      // 
      // buttonFind
      // 
      this.buttonFind.Location = new Point(354, 40);
      this.buttonFind.Name = "buttonFind";
      this.buttonFind.Size = new Size(106, 24);
      this.buttonFind.TabIndex = 7;
      this.buttonFind.Text = "Найти";
      this.buttonFind.UseVisualStyleBackColor = true;
      this.buttonFind.Click += new EventHandler(this.OnFind);
      // 
      // buttonClearCache
      // 
      this.buttonClearCache.Location = new Point(466, 40);
      this.buttonClearCache.Name = "buttonClearCache";
      this.buttonClearCache.Size = new Size(106, 24);
      this.buttonClearCache.TabIndex = 8;
      this.buttonClearCache.Text = "Очистить кэш";
      this.buttonClearCache.UseVisualStyleBackColor = true;
      this.buttonClearCache.Click += new EventHandler(this.OnClearCache);
      // 
      // textResult
      // 
      this.textResult.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      this.textResult.Location = new Point(12, 122);
      this.textResult.Multiline = true;
      this.textResult.Name = "textResult";
      this.textResult.ReadOnly = true;
      this.textResult.ScrollBars = ScrollBars.Both;
      this.textResult.Size = new Size(560, 328);
      this.textResult.TabIndex = 9;
      this.textResult.WordWrap = false;
      // 
      // RouteForm
      // 
      this.AcceptButton = this.buttonFind;
      this.AutoScaleDimensions = new SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.ClientSize = new Size(584, 462);
      this.Controls.Add(this.textResult);
      this.Controls.Add(this.buttonClearCache);
      this.Controls.Add(this.buttonFind);
      this.Controls.Add(this.checkCache);
      this.Controls.Add(this.textEndLon);
      this.Controls.Add(this.textEndLat);
      this.Controls.Add(this.labelEnd);
      this.Controls.Add(this.textStartLon);
      this.Controls.Add(this.textStartLat);
      this.Controls.Add(this.labelStart);
      this.Controls.Add(this.buttonOpenMap);
      this.Controls.Add(this.textMap);
      this.Controls.Add(this.labelMap);
      this.MinimizeBox = false;
      this.Name = "RouteForm";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.StartPosition = FormStartPosition.CenterParent;
      this.Text = "Поиск маршрута";
      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }
}
