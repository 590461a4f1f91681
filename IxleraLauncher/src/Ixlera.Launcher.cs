/*
 * Runs a borderless Windows Forms launcher for the Ixlera client. It reads launcher.json, checks a
 * release manifest through the Updater helpers, downloads and applies changed files or a full
 * package, and starts Ixlera.exe. A left navigation bar switches between the home controls and a
 * shared page panel that is rebuilt on every switch. That panel shows either a two-month calendar,
 * fed by a server JSON feed with a disk cache, or notices read from local JSON files. The busy
 * flag, set through State, keeps Check, Install, Launch and window closing from overlapping. Main
 * allows one instance per install directory, or renders preview screenshots instead.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows.Forms;

/// <summary>
/// Main window and controller. All UI building, update flow and calendar syncing live on this form
/// and share its fields, so every handler runs on the UI thread except the work passed to Task.Run.
/// </summary>
public class Launcher : Form {
  /// <summary>
  /// ReleaseCapture and SendMessage are used only by DragWindow, so the frameless window can be
  /// moved by dragging the form or the version label.
  /// </summary>
  [DllImport("user32.dll")] private static extern bool ReleaseCapture();
  [DllImport("user32.dll")] private static extern IntPtr SendMessage(IntPtr handle, int message, IntPtr wParam, IntPtr lParam);
  /// <summary>
  /// home is the executable's directory and the base for every relative path. release holds the
  /// last manifest read by Check, and feed is its source URI, which Install uses to resolve
  /// relative file and package URLs.
  /// </summary>
  private readonly string home; private Settings config; private Release release; private Uri feed;
  /// <summary>
  /// Files that Check found different from the manifest. A non-empty list turns the play button
  /// into an install action, and the list is cleared once Apply succeeds or a check fails.
  /// </summary>
  private List<AssetFile> changes = new List<AssetFile>();
  private Label status, headline, notes, version; private Button play, check; private ProgressBar progress;
  /// <summary>
  /// busy is true while Check or Install runs. ready is true only after the client has been found
  /// current or was just installed. Launch refuses to start the client unless ready is set.
  /// </summary>
  private bool busy, ready; private Image background, christmasCalendarArt, newYearCalendarArt, noticeDividerArt; private RainbowFrame border; private Panel page; private List<Control> homeControls;
  private Dictionary<string,Button> navigation = new Dictionary<string,Button>();
  /// <summary>
  /// The calendar year is fixed when the form is created. calendarMonth starts at 11 and the arrow
  /// buttons keep it within 11 to 12, so only November and December of that year can be shown.
  /// </summary>
  private readonly int calendarYear = DateTime.Today.Year; private int calendarMonth = 11; private DateTime? selectedCalendarDay;
  private Label calendarDetailTitle; private TextBox calendarDescription; private ToolTip calendarTips = new ToolTip();
  /// <summary>
  /// serverEvents holds the last feed that passed validation. calendarLoading keeps refreshes from
  /// running at the same time. calendarLastCheck throttles the refresh that ShowSection starts.
  /// </summary>
  private List<CalendarEntry> serverEvents = new List<CalendarEntry>(); private bool calendarLoading; private DateTime calendarLastCheck = DateTime.MinValue;
  private string activeSection = "Inicio"; private string calendarFeedState = "Consultando los eventos del servidor…";
  /// <summary>
  /// Ticks every minute. The Tick handler in the constructor only refreshes while the calendar
  /// section is open and the window is not minimized.
  /// </summary>
  private readonly System.Windows.Forms.Timer calendarTimer = new System.Windows.Forms.Timer { Interval=60000 };
  private Color gold = Color.FromArgb(231,189,111), blue = Color.FromArgb(83,211,245);
  public Launcher() {
    // Resolved once. The asset, settings, cache, log and backup paths are all built from it.
    home = AppDomain.CurrentDomain.BaseDirectory;
    FormBorderStyle = FormBorderStyle.None; MaximizeBox = false; MinimizeBox = true; Text = "Ixlera · Launcher";
    ClientSize = new Size(1108, 650); MinimumSize = new Size(1008,620); MaximumSize = new Size(1280,900); StartPosition = FormStartPosition.CenterScreen;
    BackColor = Color.FromArgb(7,17,30); DoubleBuffered = true; Font = new Font("Segoe UI", 10F);
    // The icon, background, icon.png and logo.png are required, and a missing file throws out of
    // the constructor to the message box in Main. The three event and divider images below are
    // optional and may stay null.
    Icon = new Icon(Path.Combine(home,"assets","ixlera.ico"));
    background = Image.FromFile(Path.Combine(home,"assets","background.png"));
    string eventArt = Path.Combine(home,"assets","evento-navidad.png"); if (File.Exists(eventArt)) christmasCalendarArt = Image.FromFile(eventArt);
    string newYearArt = Path.Combine(home,"assets","evento-ano-nuevo.png"); if (File.Exists(newYearArt)) newYearCalendarArt = Image.FromFile(newYearArt);
    string dividerArt = Path.Combine(home,"assets","separacion-ixlera.png"); if (File.Exists(dividerArt)) noticeDividerArt = Image.FromFile(dividerArt);
    // launcher.json must exist and parse, or construction fails.
    config = Updater.Json.Deserialize<Settings>(File.ReadAllText(Path.Combine(home,"launcher.json")));
    // A missing, unreadable or invalid cache is ignored silently. A cache written for another year
    // fails ValidateCalendarFeed, so old events are never shown.
    try { var cached = Updater.Json.Deserialize<CalendarFeed>(File.ReadAllText(Path.Combine(home,"contenido","eventos-servidor-cache.json"))); ValidateCalendarFeed(cached); serverEvents = cached.events; calendarFeedState = "Eventos guardados · comprobando el servidor…"; } catch {}
    // A relative client_directory is taken against the launcher directory and then normalised to a
    // full path, which every later path build and Updater call relies on.
    config.client_directory = Path.GetFullPath(Path.IsPathRooted(config.client_directory) ? config.client_directory : Path.Combine(home, config.client_directory));
    // The comparison is exact and case-sensitive, so any other executable name stops the launcher
    // before the UI is built.
    if (config.executable != "Ixlera.exe") throw new InvalidDataException("El ejecutable configurado debe ser Ixlera.exe");
    var left = new Panel { Dock = DockStyle.Left, Width = 124, BackColor = Color.FromArgb(7,16,29) };
    Controls.Add(left);
    var logo = new PictureBox { Image = Image.FromFile(Path.Combine(home,"assets","icon.png")), SizeMode=PictureBoxSizeMode.Zoom, Bounds=new Rectangle(43,20,38,38) };
    left.Controls.Add(logo);
    var sideHome = new Label { Text="INICIO", ForeColor=blue, Font=new Font("Segoe UI",8F,FontStyle.Bold), Bounds=new Rectangle(0,102,76,44), TextAlign=ContentAlignment.MiddleCenter };
    left.Controls.Add(sideHome);
    var selected = new Panel { BackColor=blue, Bounds=new Rectangle(0,106,3,35) };
    left.Controls.Add(selected);
    var mark = new Label { Text="V\nE\nL\nO\nR\nI\nA", ForeColor=gold, TextAlign=ContentAlignment.MiddleCenter, Bounds=new Rectangle(0,450,124,166), Anchor=AnchorStyles.Bottom|AnchorStyles.Left };
    left.Controls.Add(mark);
    version = LabelAt("IXLERA BETA  ·  " + config.installed_version, 110, 25, 650, 25, 9, gold);
    // Both buttons are placed against the initial 1108-pixel width and anchored top-right, so they
    // follow the window when ClientSize grows at the end of the constructor.
    var minimize = WindowButton("—", ClientSize.Width-92); var close = WindowButton("×", ClientSize.Width-49);
    minimize.Click += (s,e) => WindowState = FormWindowState.Minimized;
    close.Click += (s,e) => Close();
    close.FlatAppearance.MouseOverBackColor = Color.FromArgb(155,43,48);
    // The same drag handler is attached to the version label so the top strip can move the window
    // even where the label covers it.
    MouseDown += DragWindow; version.MouseDown += DragWindow;
    var banner = new PictureBox { Image=Image.FromFile(Path.Combine(home,"assets","logo.png")), SizeMode=PictureBoxSizeMode.Zoom, Bounds=new Rectangle(108,76,360,145), BackColor=Color.Transparent };
    Controls.Add(banner);
    LabelAt("TU PRÓXIMA AVENTURA", 116,247,600,24,10,blue);
    headline = LabelAt("Bienvenido a Ixlera", 110,279,790,64,30,Color.FromArgb(253,239,207)); headline.Font=new Font("Georgia",30);
    LabelAt("Un mundo por descubrir. Una historia que escribir.", 115, 350, 710, 30, 12, Color.FromArgb(216,226,237));
    var panel = new Panel { Bounds=new Rectangle(650,421,370,173), Anchor=AnchorStyles.Bottom|AnchorStyles.Right, BackColor=Color.FromArgb(12,28,44), Padding=new Padding(18) };
    Controls.Add(panel);
    var label = new Label { Text="VERSIÓN 1.0", ForeColor=gold, Dock=DockStyle.Top, Height=30, Font=new Font("Segoe UI",9,FontStyle.Bold) };
    panel.Controls.Add(label); notes=new Label { Text="Ixlera RPG Online\n\nTu acceso al mundo de Ixlera.", ForeColor=Color.FromArgb(207,222,236), Bounds=new Rectangle(18,49,332,111), AutoEllipsis=true }; panel.Controls.Add(notes);
    status = LabelAt("Preparando el cliente…", 116, 443, 505, 43, 10, Color.White);
    status.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
    progress = new ProgressBar { Bounds=new Rectangle(116,494,475,6), Anchor=AnchorStyles.Bottom|AnchorStyles.Left, Style=ProgressBarStyle.Continuous };
    Controls.Add(progress);
    play = new LaunchActionButton(true) {
      Text="COMPROBANDO…", Bounds=new Rectangle(116,519,310,59), Anchor=AnchorStyles.Bottom|AnchorStyles.Left, FlatStyle=FlatStyle.Flat,
      BackColor=Color.FromArgb(18,50,73), ForeColor=gold, Font=new Font("Segoe UI",16,FontStyle.Bold), Enabled=false, Cursor=Cursors.Hand
    };
    play.FlatAppearance.BorderColor=gold;
    Controls.Add(play);
    check = new LaunchActionButton(false) {
      Text="Revisar", Bounds=new Rectangle(438,519,153,59), Anchor=AnchorStyles.Bottom|AnchorStyles.Left, FlatStyle=FlatStyle.Flat,
      BackColor=Color.FromArgb(10,26,41), ForeColor=Color.White, Cursor=Cursors.Hand
    };
    check.FlatAppearance.BorderColor=Color.FromArgb(59,89,112);
    Controls.Add(check);
    var footer = LabelAt("IXLERA RPG ONLINE   /   LA AVENTURA CONTINÚA", 116,608,800,20,8,Color.FromArgb(173,190,205));
    footer.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
    // One button serves two roles. With pending changes it installs, otherwise it launches.
    // Install and Launch each check busy and ready themselves.
    play.Click += async (s,e) => { if (changes.Count > 0) await Install(); else Launch(); };
    check.Click += async (s,e) => await Check();
    // Runs the first update check as soon as the window appears. It is registered before the other
    // Shown handlers, so it starts first.
    Shown += async (s,e) => await Check();
    // Closing is cancelled while a check or install is running, so a download or Apply is never
    // cut off by the window closing.
    FormClosing += (s,e) => { if (busy) { e.Cancel=true; status.Text="Espera a que termine la operación antes de cerrar."; } };
    // Moves the content 48 pixels right to clear the sidebar. It runs before the page, navigation
    // and frame are added, so only the controls created so far are moved.
    foreach (Control c in Controls) if (c != left && c != minimize && c != close) c.Left += 48;
    // Picks the home content by its position. Controls whose top lies in [70, 440) are the banner,
    // the three headline labels and the notes panel. The version label at 25 and the window
    // buttons at 10 stay visible in every section.
    homeControls = Controls.Cast<Control>().Where(c => c != left && c.Top >= 70 && c.Top < 440).ToList();
    // The bottom controls sit below 440, so they are added to the list by hand. This lets
    // ShowSection hide the play controls on other sections.
    homeControls.AddRange(new Control[]{status,progress,play,check,footer});
    page = new Panel { Bounds=new Rectangle(158,76,910,536), Anchor=AnchorStyles.Top|AnchorStyles.Bottom|AnchorStyles.Left|AnchorStyles.Right, BackColor=Color.FromArgb(11,27,43), Visible=false };
    // The placeholder sidebar label and marker are replaced by the navigation buttons built below,
    // which show the selected section by colour instead.
    Controls.Add(page); left.Controls.Remove(sideHome); sideHome.Dispose(); left.Controls.Remove(selected); selected.Dispose();
    string[] sections={"Inicio","Calendario","Actualizaciones","Noticias","Página"};
    // Each lambda captures its own copy, section, rather than the loop index. The buttons are 55
    // pixels apart, starting at y=100.
    for(int i=0;i<sections.Length;i++) { string section=sections[i]; var nav=new Button { Text=section.ToUpperInvariant(), Bounds=new Rectangle(2,100+i*55,120,48), FlatStyle=FlatStyle.Flat, ForeColor=Color.FromArgb(173,190,205), BackColor=left.BackColor, Font=new Font("Segoe UI",7.4f,FontStyle.Bold), Cursor=Cursors.Hand };
      nav.FlatAppearance.BorderSize=0; nav.FlatAppearance.MouseOverBackColor=Color.FromArgb(22,48,67); nav.Click += (s,e)=>ShowSection(section); left.Controls.Add(nav); navigation.Add(section,nav);
    }
    ShowSection("Inicio");
    // The frame covers the whole client area and is anchored on all sides, so it keeps covering
    // the window after resizing. ValidateInterface checks this.
    border = new RainbowFrame { Bounds=ClientRectangle, Anchor=AnchorStyles.Top|AnchorStyles.Bottom|AnchorStyles.Left|AnchorStyles.Right };
    // The frame is brought to front above everything and is switched off while minimized. The
    // calendar timer and first feed fetch start only when the form is shown.
    Controls.Add(border); border.BringToFront(); Shown += (s,e)=>border.SetActive(true); Resize += (s,e)=>{ if (border!=null) border.SetActive(WindowState!=FormWindowState.Minimized); }; Shown += async (s,e)=>{ calendarTimer.Start(); await RefreshCalendarEvents(); };
    calendarTimer.Tick += async (s,e)=>{ if (WindowState!=FormWindowState.Minimized && activeSection=="Calendario") await RefreshCalendarEvents(); };
    // Enlarges the window after layout. Anchored controls such as the bottom-anchored play area
    // and the fully anchored page panel move or stretch with it, within the MaximumSize set above.
    ClientSize = new Size(1168, 810);
  }
  /// <summary>
  /// Switches the visible section. Página only opens the website and leaves the current section and
  /// highlight unchanged. Every other section updates the highlight, toggles the home controls and
  /// rebuilds the page panel from scratch.
  /// </summary>
  private void ShowSection(string section) {
    // Without website_url it falls back to a local address. Only http and https are passed to the
    // shell, and any failure is shown in the status line rather than thrown.
    if (section=="Página") { try { Uri u=new Uri(config.website_url ?? "http://127.0.0.1:4176"); if(u.Scheme!="http" && u.Scheme!="https") throw new InvalidDataException("Dirección web inválida"); Process.Start(new ProcessStartInfo(u.AbsoluteUri) { UseShellExecute=true }); } catch(Exception ex){ status.Text="No se pudo abrir la página: "+ex.Message; } return; }
    activeSection=section;
    foreach(var pair in navigation) { pair.Value.ForeColor=pair.Key==section?blue:Color.FromArgb(173,190,205); pair.Value.BackColor=pair.Key==section?Color.FromArgb(17,43,62):Color.FromArgb(7,16,29); }
    bool home = section=="Inicio";
    foreach(Control c in homeControls) c.Visible=home;
    page.Visible=!home;
    if(home) return;
    // Old page content is disposed before rebuilding, because BuildCalendar and BuildNotices only
    // add controls.
    foreach(Control c in page.Controls.Cast<Control>().ToArray()) c.Dispose();
    // The refresh is started without waiting for it. It runs only once the window is on screen and
    // more than 60 seconds after the last attempt. RefreshCalendarEvents sets calendarLastCheck
    // before it calls back into ShowSection, so the two cannot loop.
    if(section=="Calendario") { BuildCalendar(); if (IsHandleCreated && Visible && (DateTime.UtcNow-calendarLastCheck).TotalSeconds>60) RefreshCalendarEvents(); }
    else BuildNotices(section);
  }
  /// <summary>
  /// Rejects the whole feed on its first bad entry. It needs schema 1, a year equal to
  /// calendarYear, at most 40000 events, each dated exactly yyyy-MM-dd within that year, with a
  /// non-blank title of at most 300 characters and a description of at most 16000 characters.
  /// </summary>
  private void ValidateCalendarFeed(CalendarFeed data) {
    if (data==null || data.schema!=1 || data.year!=calendarYear || data.events==null || data.events.Count>40000) throw new InvalidDataException("Calendario del servidor inválido");
    DateTime parsed; foreach(var item in data.events) if (item==null || !DateTime.TryParseExact(item.date,"yyyy-MM-dd",CultureInfo.InvariantCulture,DateTimeStyles.None,out parsed) || parsed.Year!=calendarYear || string.IsNullOrWhiteSpace(item.title) || item.title.Length>300 || (item.description??"").Length>16000) throw new InvalidDataException("Evento del servidor inválido");
  }
  /// <summary>
  /// Fetches the year's events, replaces serverEvents, rewrites the disk cache and redraws the
  /// calendar if it is open. Failures keep the previous events and only change the status text.
  /// </summary>
  private async Task RefreshCalendarEvents() {
    if (calendarLoading || string.IsNullOrWhiteSpace(config.events_url)) return;
    // The timestamp is set before the request, so a failed attempt also throttles the next refresh
    // that ShowSection starts.
    calendarLoading=true; calendarLastCheck=DateTime.UtcNow;
    try {
      // File URLs are refused. The year goes in as a query parameter, joined with ? or & depending
      // on whether the URL already has a query. For example, .../eventos becomes .../eventos?year=
      // followed by calendarYear.
      Uri source=Updater.Source(config.events_url); if(source.IsFile) throw new InvalidDataException("events_url debe apuntar a la página de Ixlera"); string url=source.AbsoluteUri+(source.Query.Length==0?"?":"&")+"year="+calendarYear;
      var handler=new HttpClientHandler { AllowAutoRedirect=false }; CalendarFeed data;
      // Redirects are disabled and the request times out after 8 seconds. The length limit of
      // 16777216 characters is checked after the body is read, and it stops oversized text before
      // it is deserialized.
      using(HttpClient http=new HttpClient(handler)) { http.Timeout=TimeSpan.FromSeconds(8); string json=await http.GetStringAsync(url); if(json.Length>16777216) throw new InvalidDataException("Calendario demasiado grande"); data=Updater.Json.Deserialize<CalendarFeed>(json); ValidateCalendarFeed(data); }
      // The form may have closed during the await. Returning here avoids touching disposed
      // controls.
      if(IsDisposed || Disposing) return;
      serverEvents=data.events;
      calendarFeedState = serverEvents.Count==0 ? "Servidor conectado · sin eventos programados este año" : "Calendario sincronizado con el servidor";
      // Writes to a .tmp file first, then replaces or moves it into place, so a failed write does
      // not corrupt the existing cache. A cache failure is only logged and does not undo the
      // events that were just loaded.
      string cache=Path.Combine(home,"contenido","eventos-servidor-cache.json"); try { File.WriteAllText(cache+".tmp",Updater.Json.Serialize(data),System.Text.Encoding.UTF8); if(File.Exists(cache)) File.Replace(cache+".tmp",cache,null); else File.Move(cache+".tmp",cache); } catch(Exception cacheError) { Log(cacheError); }
    } catch (Exception ex) { if(IsDisposed || Disposing) return; Log(ex); calendarFeedState = serverEvents.Count>0 ? "Sin conexión · mostrando eventos guardados" : "No se pudo consultar el calendario del servidor"; }
    finally { calendarLoading=false; }
    // Rebuilds the calendar with the new data and status. calendarLastCheck was just set, so this
    // ShowSection call does not start another refresh.
    if(!IsDisposed && !Disposing && activeSection=="Calendario") ShowSection("Calendario");
  }
  /// <summary>
  /// Same as LabelAt, but it adds to the page panel, so these labels are disposed on the next
  /// section switch.
  /// </summary>
  private Label PageLabel(string text,int x,int y,int width,int height,float size,Color color) { var label=new Label { Text=text, Bounds=new Rectangle(x,y,width,height), ForeColor=color, BackColor=Color.Transparent, Font=new Font("Segoe UI",size), AutoEllipsis=true }; page.Controls.Add(label); return label; }
  /// <summary>
  /// Draws one month as a Monday-first grid of day buttons, with a detail panel below. testEntries
  /// lets ValidateInterface inject events without touching serverEvents.
  /// </summary>
  private void BuildCalendar(List<CalendarEntry> testEntries=null) {
    // Month names in this culture are lower case, so the first letter is capitalised for the
    // heading.
    var culture=CultureInfo.GetCultureInfo("es-CL"); string monthName=culture.DateTimeFormat.GetMonthName(calendarMonth); monthName=char.ToUpper(monthName[0])+monthName.Substring(1);
    PageLabel(calendarFeedState,330,24,page.Width-466,22,9,Color.FromArgb(173,190,205));
    PageLabel(monthName+" de "+calendarYear,20,13,650,38,21,gold);
    // The back arrow is enabled only above November and the forward arrow only below December, so
    // calendarMonth never leaves 11 to 12.
    var back=new Button { Text="‹", Bounds=new Rectangle(page.Width-124,12,43,39), FlatStyle=FlatStyle.Flat, ForeColor=Color.White, Font=new Font("Segoe UI",17,FontStyle.Regular), Enabled=calendarMonth>11 }; page.Controls.Add(back);
    var forward=new Button { Text="›", Bounds=new Rectangle(page.Width-71,12,43,39), FlatStyle=FlatStyle.Flat, ForeColor=Color.White, Font=new Font("Segoe UI",17,FontStyle.Regular), Enabled=calendarMonth<12 }; page.Controls.Add(forward);
    back.Click+=(s,e)=>{ calendarMonth--; ShowSection("Calendario"); }; forward.Click+=(s,e)=>{ calendarMonth++; ShowSection("Calendario"); };
    string[] days={"LUN","MAR","MIÉ","JUE","VIE","SÁB","DOM"}; var events=testEntries??serverEvents;
    // DayOfWeek counts Sunday as 0, and adding 6 mod 7 makes Monday column 0. For example, a month
    // starting on Sunday gets offset 6. With 31 days, rows = (6+31+6)/7 = 6.
    int offset=((int)new DateTime(calendarYear,calendarMonth,1).DayOfWeek+6)%7, daysInMonth=DateTime.DaysInMonth(calendarYear,calendarMonth), rows=(offset+daysInMonth+6)/7, left=20, top=86, width=132, height=76;
    for(int d=0;d<7;d++) { var label=PageLabel(days[d],left+d*width,57,width-4,24,9,blue); label.TextAlign=ContentAlignment.MiddleCenter; }
    // Cells before day 1 or after the last day are disabled and blank. Events are matched by exact
    // date string. The Christmas art covers December 21 to 25 and the New Year art covers December
    // 31, each only if its file loaded. Today gets a brighter fill, and the tooltip lists every
    // title while the label shows only the first. Tag holds the date so ShowCalendarDay and
    // ValidateInterface can find day buttons.
    for(int cell=0;cell<rows*7;cell++) { int day=cell-offset+1; bool inside=day>=1 && day<=daysInMonth; DateTime cellDate=inside?new DateTime(calendarYear,calendarMonth,day):DateTime.MinValue; var dayEvents=inside?events.Where(x=>x.date==cellDate.ToString("yyyy-MM-dd")).ToList():new List<CalendarEntry>(); bool hasEvent=dayEvents.Count>0; string eventName=hasEvent?"\n"+dayEvents[0].title:""; Image eventArt=inside && calendarMonth==12 ? (day>=21&&day<=25 ? christmasCalendarArt : (day==31 ? newYearCalendarArt : null)) : null; Button button = eventArt!=null ? new CalendarImageButton{ Artwork=eventArt } : new Button(); button.Text=inside?day+(dayEvents.Count>1?" · "+dayEvents.Count+" eventos":"")+eventName:""; button.Bounds=new Rectangle(left+(cell%7)*width, top+(cell/7)*height, width-4, height-3); button.TextAlign=ContentAlignment.MiddleCenter; button.ForeColor=hasEvent?gold:Color.FromArgb(218,229,240); button.BackColor=Color.FromArgb(17,37,54); button.Font=new Font("Segoe UI",hasEvent?8.2f:10,FontStyle.Regular); button.FlatStyle=FlatStyle.Flat; button.AutoEllipsis=true; button.Enabled=inside; button.Tag=inside?(object)cellDate:null; button.Cursor = inside ? Cursors.Hand : Cursors.Default; button.FlatAppearance.BorderSize=0; button.FlatAppearance.MouseOverBackColor=Color.FromArgb(30,66,86); if(inside && DateTime.Today==cellDate) { button.BackColor=Color.FromArgb(27,104,137); button.ForeColor=Color.White; } if(hasEvent) calendarTips.SetToolTip(button,String.Join("\n",dayEvents.Select(x=>x.title).ToArray()));
      if(inside) button.Click+=(s,e)=>ShowCalendarDay(cellDate,dayEvents); page.Controls.Add(button);
    }
    // The detail panel starts 12 pixels below the last grid row and fills the rest of the page
    // height, so a six-row month leaves less room than a five-row one.
    int detailTop=top+rows*height+12; var detail=new Panel { Bounds=new Rectangle(left,detailTop,width*7-4,page.Height-detailTop-18), BackColor=Color.FromArgb(17,37,54) }; page.Controls.Add(detail);
    calendarDetailTitle=new Label { Text="DETALLES DEL EVENTO", Bounds=new Rectangle(14,10,detail.Width-28,23), ForeColor=gold, Font=new Font("Segoe UI",10,FontStyle.Bold) }; detail.Controls.Add(calendarDetailTitle);
    calendarDescription=new TextBox { Text="Selecciona un día para consultar sus eventos.", Bounds=new Rectangle(14,38,detail.Width-28,detail.Height-48), BackColor=detail.BackColor, ForeColor=Color.FromArgb(216,229,239), Font=new Font("Segoe UI",10), BorderStyle=BorderStyle.None, Multiline=true, ReadOnly=true, ScrollBars=ScrollBars.Vertical }; detail.Controls.Add(calendarDescription);
    // Restores the selected day after a rebuild, but only when it belongs to the month being
    // shown.
    if(selectedCalendarDay.HasValue && selectedCalendarDay.Value.Month==calendarMonth) ShowCalendarDay(selectedCalendarDay.Value,events.Where(x=>x.date==selectedCalendarDay.Value.ToString("yyyy-MM-dd")).ToList());
  }
  /// <summary>
  /// Marks the chosen day with a 1-pixel gold border, clearing the border on all other day buttons,
  /// and fills the detail panel with each event's title and description.
  /// </summary>
  private void ShowCalendarDay(DateTime date,List<CalendarEntry> entries) {
    selectedCalendarDay=date; foreach(var b in page.Controls.OfType<Button>().Where(b=>b.Tag is DateTime)) { b.FlatAppearance.BorderSize=((DateTime)b.Tag)==date?1:0; b.FlatAppearance.BorderColor=gold; }
    // A multiline TextBox breaks lines only on CRLF, so descriptions are normalised to \n first
    // and then widened to \r\n. The caret is reset so long text opens at the top.
    calendarDetailTitle.Text=date.ToString("dd 'de' MMMM 'de' yyyy",CultureInfo.GetCultureInfo("es-CL")); calendarDescription.Text=entries.Count==0?"No hay eventos programados para este día.":String.Join("\r\n\r\n",entries.Select(x=>x.title+"\r\n"+(x.description??"").Replace("\r\n","\n").Replace("\r","\n").Replace("\n","\r\n")).ToArray()); calendarDescription.SelectionStart=0; calendarDescription.SelectionLength=0; calendarDescription.ScrollToCaret();
  }
  /// <summary>
  /// Builds a scrolling list of notice cards from noticias.json or, for any other section,
  /// actualizaciones.json. Each card's height is measured from its text, and cards are stacked by a
  /// running top offset.
  /// </summary>
  private void BuildNotices(string section) {
    PageLabel(section.ToUpperInvariant()+" DE IXLERA",20,14,860,33,18,gold);
    var feed=new Panel { Bounds=new Rectangle(20,59,page.Width-40,page.Height-78), AutoScroll=true, BackColor=Color.FromArgb(11,27,43) }; page.Controls.Add(feed);
    string file=Path.Combine(home,"contenido",section=="Noticias"?"noticias.json":"actualizaciones.json"); List<Notice> entries;
    // A missing or malformed file is logged and replaced by a single placeholder notice, so the
    // section never opens empty because of a read error.
    try { entries=Updater.Json.Deserialize<List<Notice>>(File.ReadAllText(file)); }
    catch(Exception ex){ Log(ex); entries=new List<Notice>{ new Notice{ title="Contenido pendiente", text="Todavía no hay publicaciones disponibles." } }; }
    int top=0;
    foreach(Notice n in entries ?? new List<Notice>()) {
      // Notices with a sections list get the tall article layout. All others get the compact
      // fixed-width card in the else branch.
      if(n.sections!=null) {
        int width=feed.Width-24,text=width-40,y=18;
        var panel=new Panel { Location=new Point(0,top), Width=width, BackColor=Color.FromArgb(11,32,49) };
        var date=new Label { Text=n.date, Bounds=new Rectangle(20,y,text,20), ForeColor=blue, Font=new Font("Segoe UI",9) }; panel.Controls.Add(date); y+=30;
        var title=new Label { Text=n.title, Location=new Point(20,y), Width=text, ForeColor=gold, Font=new Font("Georgia",19), AutoSize=false };
        // The height is measured by wrapping at the label width, with 10000 as an upper bound on
        // height. A long title therefore grows the label instead of being cut off.
        title.Height=TextRenderer.MeasureText(title.Text,title.Font,new Size(text,10000),TextFormatFlags.WordBreak).Height+8; panel.Controls.Add(title); y+=title.Height+12;
        // The notice's own text becomes an untitled first section. Dividers then go only between
        // sections, plus one after the last.
        var sections=new List<NoticeSection>{ new NoticeSection{ text=n.text } }; sections.AddRange(n.sections);
        for(int i=0;i<sections.Count;i++) { if(i>0){ var divider=new IxleraDivider{ Artwork=noticeDividerArt, Bounds=new Rectangle(20,y,text,68), BackColor=panel.BackColor }; panel.Controls.Add(divider); y+=80; } var part=sections[i];
        if(!String.IsNullOrWhiteSpace(part.title)) { var sub=new Label { Text=part.title, Location=new Point(20,y), Width=text, ForeColor=gold, Font=new Font("Segoe UI",12,FontStyle.Bold), AutoSize=false }; sub.Height=TextRenderer.MeasureText(sub.Text,sub.Font,new Size(text,10000),TextFormatFlags.WordBreak).Height+6; panel.Controls.Add(sub); y+=sub.Height+8; }
        var body=new Label { Text=part.text, Location=new Point(20,y), Width=text, ForeColor=Color.FromArgb(212,225,237), Font=new Font("Segoe UI",11), AutoSize=false };
        // Text may be null, and the empty-string fallback keeps MeasureText from failing. y moves
        // past each block so the next one starts below it.
        body.Height=TextRenderer.MeasureText(body.Text??"",body.Font,new Size(text,10000),TextFormatFlags.WordBreak).Height+10; panel.Controls.Add(body); y+=body.Height+6; }
        var endDivider=new IxleraDivider{ Artwork=noticeDividerArt, Bounds=new Rectangle(20,y,text,68), BackColor=panel.BackColor }; panel.Controls.Add(endDivider);
        // The panel height is the final y plus a 20-pixel margin. top moves past the card plus a
        // 16-pixel gap, and the AutoScroll feed panel scrolls once the cards overflow.
        y+=68; panel.Height=y+20; feed.Controls.Add(panel); top+=panel.Height+16;
      } else {
      var panel=new Panel { Bounds=new Rectangle(0,top,842,110), BackColor=Color.FromArgb(17,37,54) };
      var title=new Label { Text=n.title, Bounds=new Rectangle(14,11,675,28), ForeColor=gold, Font=new Font("Segoe UI",11,FontStyle.Bold) }; panel.Controls.Add(title);
      var date=new Label { Text=n.date, Bounds=new Rectangle(694,13,132,22), TextAlign=ContentAlignment.MiddleRight, ForeColor=blue, Font=new Font("Segoe UI",9) }; panel.Controls.Add(date);
      var body=new Label { Text=n.text, Bounds=new Rectangle(14,43,810,58), ForeColor=Color.FromArgb(212,225,237), Font=new Font("Segoe UI",10), AutoSize=false };
      // The body is at least 50 pixels tall, and the card is 51 pixels taller than its body. For
      // example, text measuring 30 pixels gives h = max(50, 38) = 50 and a card 101 pixels tall.
      int h=Math.Max(50,TextRenderer.MeasureText(n.text??"",body.Font,new Size(810,10000),TextFormatFlags.WordBreak).Height+8);
      body.Height=h; panel.Height=51+h; panel.Controls.Add(body); feed.Controls.Add(panel); top+=panel.Height+12;
      }
    }
  }
  /// <summary>
  /// Self-check of the layout and calendar that throws on the first mismatch. It leaves
  /// calendarMonth at 12 and ends on the home section.
  /// </summary>
  public void ValidateInterface(){
    if(FormBorderStyle!=FormBorderStyle.None || MaximizeBox) throw new Exception("Unexpected native title bar");
    if(border.Left!=0 || border.Width!=ClientSize.Width) throw new Exception("Border does not cover full window: "+border.Bounds);
    ShowSection("Calendario");
    // Counts only buttons tagged with a date, which are the in-month day cells. November must give
    // 30 and December 31.
    Func<int> shown=()=>page.Controls.OfType<Button>().Count(b=>b.Tag is DateTime); if(shown()!=30) throw new Exception("November is incomplete");
    calendarMonth=12; ShowSection("Calendario"); if(shown()!=31) throw new Exception("December is incomplete");
    // BuildCalendar does not clear the page, so the old grid is disposed first. Otherwise Single
    // below would find two buttons for the 24th.
    foreach(Control c in page.Controls.Cast<Control>().ToArray()) c.Dispose();
    var sample=new CalendarEntry{date=calendarYear+"-12-24",title="Evento de prueba",description="Descripción de prueba"}; BuildCalendar(new List<CalendarEntry>{sample});
    Button decorated=page.Controls.OfType<Button>().Single(b=>b.Tag is DateTime && ((DateTime)b.Tag).Day==24); if(!decorated.Text.Contains(sample.title)) throw new Exception("Calendar event name missing");
    ShowCalendarDay(new DateTime(calendarYear,12,24),new List<CalendarEntry>{sample}); if(!calendarDescription.Text.Contains(sample.description)) throw new Exception("Calendar event details missing");
    // The calendar is showing at this point, so every home play control must be hidden.
    if(play.Visible || status.Visible || check.Visible || progress.Visible) throw new Exception("Play controls visible outside home");
    if(!navigation.ContainsKey("Página") || navigation.Count!=5) throw new Exception("Navigation missing");
    // Visits the two notice sections and returns home, so both JSON layouts are built at least
    // once.
    ShowSection("Actualizaciones"); ShowSection("Noticias"); ShowSection("Inicio");
  }
  /// <summary>
  /// Adds directly to the form, not to the page, so these labels survive section switches.
  /// </summary>
  private Label LabelAt(string text,int x,int y,int w,int h,float size,Color color) { var label=new Label{Text=text,Bounds=new Rectangle(x,y,w,h),BackColor=Color.Transparent,ForeColor=color,Font=new Font("Segoe UI",size),AutoEllipsis=true}; Controls.Add(label); return label; }
  /// <summary>
  /// Releases the mouse capture and sends WM_NCLBUTTONDOWN with HTCAPTION, which makes Windows drag
  /// the frameless window as if its title bar had been pressed.
  /// </summary>
  private void DragWindow(object sender, MouseEventArgs e) { if(e.Button==MouseButtons.Left){ ReleaseCapture(); SendMessage(Handle,0xA1,new IntPtr(2),IntPtr.Zero); } }
  private Button WindowButton(string text,int x) { var button=new Button{ Text=text,Bounds=new Rectangle(x,10,39,32),Anchor=AnchorStyles.Top|AnchorStyles.Right,BackColor=Color.FromArgb(10,25,42),ForeColor=Color.White,FlatStyle=FlatStyle.Flat,Font=new Font("Segoe UI",14),TabStop=false,Cursor=Cursors.Hand }; button.FlatAppearance.BorderSize=0; button.FlatAppearance.MouseOverBackColor=Color.FromArgb(30,65,88); Controls.Add(button); return button; }
  protected override void OnPaintBackground(PaintEventArgs e) {
    e.Graphics.Clear(BackColor); if(background==null) return;
    // Scales the background to cover the client area and centres it, cropping the overflow. For
    // example, a 1920×1080 image in 1168×810 gives scale = max(0.608, 0.75) = 0.75, drawn at
    // 1440×810 and offset 136 pixels to the left.
    float scale=Math.Max((float)ClientSize.Width/background.Width,(float)ClientSize.Height/background.Height),w=background.Width*scale,h=background.Height*scale;
    e.Graphics.DrawImage(background,(ClientSize.Width-w)/2,(ClientSize.Height-h)/2,w,h);
    // A horizontal gradient from dark on the left to lighter on the right keeps the left-side text
    // readable. The next brush darkens the image towards the bottom.
    using(var overlay=new System.Drawing.Drawing2D.LinearGradientBrush(ClientRectangle,Color.FromArgb(225,3,14,29),Color.FromArgb(105,4,12,24),0F)) e.Graphics.FillRectangle(overlay,ClientRectangle);
    using(var fade=new System.Drawing.Drawing2D.LinearGradientBrush(ClientRectangle,Color.FromArgb(0,3,14,29),Color.FromArgb(249,3,14,29),90F)) e.Graphics.FillRectangle(fade,ClientRectangle);
    using(var pen=new Pen(gold)) e.Graphics.DrawRectangle(pen,0,0,ClientSize.Width-1,ClientSize.Height-1);
  }
  /// <summary>
  /// Every busy/idle change goes through this method. Play stays enabled when idle if the client is
  /// ready or changes are pending, so a failed check leaves it disabled.
  /// </summary>
  private void State(bool working,string text){busy=working;check.Enabled=!working;play.Enabled=!working&&(ready||changes.Count>0);status.Text=text;}
  /// <summary>
  /// Appends a sortable timestamp and the full exception text, stack included, to launcher.log next
  /// to the executable.
  /// </summary>
  private void Log(Exception ex){File.AppendAllText(Path.Combine(home,"launcher.log"),DateTime.Now.ToString("s")+" "+ex+Environment.NewLine);}
  /// <summary>
  /// Fetches and validates the manifest, finds changed files and either marks the client ready or
  /// goes straight on to Install. It only runs while no other operation is busy.
  /// </summary>
  private async Task Check(){
    if(busy)return; ready=false;changes.Clear();State(true,"Comprobando actualizaciones…"); play.Text="COMPROBANDO…";progress.Style=ProgressBarStyle.Marquee;progress.Value=0;
    try{
      // Without a manifest URL there is no update channel. The client is considered ready if the
      // executable exists, and otherwise the check fails.
      if(string.IsNullOrWhiteSpace(config.manifest_url)){
        if(!File.Exists(Path.Combine(config.client_directory,config.executable))) throw new FileNotFoundException("Falta el cliente y no hay canal de instalación configurado.");
        ready=true;play.Text="JUGAR";State(false,"Cliente local listo. Canal de actualizaciones aún sin configurar.");return;
      }
      // A rooted path is passed as is. Anything else is resolved as a relative URI against the
      // launcher directory.
      feed=Updater.Source(Path.IsPathRooted(config.manifest_url)?config.manifest_url:new Uri(new Uri(home),config.manifest_url).AbsoluteUri);
      string manifest=Path.Combine(home,"cache","manifest.json");
      await Updater.Fetch(feed,manifest,null);
      release=Updater.Json.Deserialize<Release>(File.ReadAllText(manifest));
      Updater.Validate(release,config.client_directory,feed);
      status.Text="Verificando archivos del cliente…";
      // File comparison runs off the UI thread. Its result replaces changes only after it
      // completes.
      changes=await Task.Run(() => Updater.Changed(release,config.client_directory));
      notes.Text=release.notes??"Versión "+release.version;
      // Up to date means no changed files and no file listed in removed still present on disk.
      // Only then is the manifest version saved as installed.
      if(changes.Count==0&&!(release.removed??new List<string>()).Any(p=>File.Exists(Updater.Target(config.client_directory,p)))){ready=true;play.Text="JUGAR";config.installed_version=release.version;SaveSettings();version.Text="CLIENTE ACTUALIZADO  ·  "+release.version;State(false,"Todo listo. Tu cliente está actualizado.");return;}
      // State(false) must come before Install, because Install returns at once while busy is still
      // set.
      play.Text=File.Exists(Path.Combine(config.client_directory,config.executable))?"ACTUALIZAR":"INSTALAR"; State(false,changes.Count+" archivos pendientes · versión "+release.version); progress.Style=ProgressBarStyle.Continuous;
      await Install();
    }catch(Exception ex){Log(ex);play.Text="REINTENTAR";changes.Clear();ready=false;State(false,"No se pudo comprobar: "+UpdateErrors.Describe(ex));}finally{progress.Style=ProgressBarStyle.Continuous;if(!ready)progress.Value=0;}
  }
  /// <summary>
  /// Writes the settings to a .tmp file, then swaps it in with File.Replace, or File.Move when no
  /// file exists yet. A failed write leaves the old launcher.json unchanged.
  /// </summary>
  private void SaveSettings() {
    string path=Path.Combine(home,"launcher.json"), temporary=path+".tmp";
    File.WriteAllText(temporary,Updater.Json.Serialize(config),System.Text.Encoding.UTF8);
    if(File.Exists(path)) File.Replace(temporary,path,null); else File.Move(temporary,path);
  }
  /// <summary>
  /// Downloads into a unique stage folder, checks again that the client is closed, then lets
  /// Updater.Apply install the files with a backup. It needs release and feed set by a previous
  /// Check.
  /// </summary>
  private async Task Install(){
    if(busy)return;
    if(Updater.Running(config.client_directory)){status.Text="Cierra el cliente Ixlera antes de actualizar. Tu partida no se cerrará automáticamente.";return;}
    // A timestamp plus six GUID hex digits gives each run its own stage and backup folder, so runs
    // started in the same second do not collide.
    string marker=DateTime.Now.ToString("yyyyMMdd-HHmmss")+"-"+Guid.NewGuid().ToString("N").Substring(0,6), stage=Path.Combine(home,"cache",marker), backup=Path.Combine(home,"respaldos",marker);
    State(true,"Descargando actualización…"); play.Text="ACTUALIZANDO…"; progress.Value=0;
    try{
      // When the executable is missing and the manifest offers a package, the whole package is
      // installed instead of single files.
      bool mandatory=!File.Exists(Path.Combine(config.client_directory,config.executable));
      if(mandatory&&release.package!=null) {
        // The cached zip is named after its hash. A file left from a previous attempt is reused
        // only if both its size and its Updater.Hash result match the manifest.
        string package=Path.Combine(home,"cache","cliente-"+release.package.sha256+".zip");
        if(!File.Exists(package)||new FileInfo(package).Length!=release.package.size||await Task.Run(()=>Updater.Hash(package))!=release.package.sha256) {
          play.Text="INSTALANDO…"; await Updater.Fetch(Updater.Source(new Uri(feed,release.package.url).AbsoluteUri),package,BytesProgress);
        }
        status.Text="Comprobando y preparando el cliente…"; await Task.Run(()=>Updater.ExtractPackage(package,stage,release));
      } else for(int i=0;i<changes.Count;i++){var f=changes[i]; status.Text="Descargando "+(i+1)+"/"+changes.Count+" · "+f.path;
        await Updater.Fetch(Updater.Source(new Uri(feed,f.url??f.path).AbsoluteUri),Updater.Target(stage,f.path),null);
        // The download phase fills up to 85 percent. With 4 files the bar shows 21, 42, 63 and 85.
        progress.Value=(i+1)*85/changes.Count;
      }
      // The client may have been started during the download. The check is repeated right before
      // Apply so running files are not overwritten.
      if(Updater.Running(config.client_directory)) throw new IOException("El cliente se abrió durante la descarga. Ciérralo y vuelve a actualizar.");
      status.Text="Verificando e instalando. Guardando respaldo…"; await Task.Run(()=>Updater.Apply(config.client_directory,stage,backup,changes,null,release.removed));
      config.installed_version=release.version;SaveSettings();changes.Clear();ready=true;play.Text="JUGAR";progress.Value=100; version.Text="CLIENTE ACTUALIZADO  ·  "+release.version;State(false,"Actualización completada. ¡Nos vemos en Ixlera!");
      // Removes the staged copies and then, on a full install, the cached package. This only
      // happens after the new version was saved.
      foreach(var f in release.files){string temporary=Updater.Target(stage,f.path); if(File.Exists(temporary))File.Delete(temporary);}
      if(mandatory&&release.package!=null){string package=Path.Combine(home,"cache","cliente-"+release.package.sha256+".zip"); if(File.Exists(package))File.Delete(package);}
    }catch(Exception ex){Log(ex);ready=false;play.Text="ACTUALIZAR";State(false,"No se completó la actualización: "+UpdateErrors.Describe(ex));}
  }
  /// <summary>
  /// Starts the client from its own directory and closes the launcher. It needs ready and no
  /// running operation, and at most four client processes may already be running.
  /// </summary>
  private void Launch(){
    if(busy||!ready)return;
    if(Updater.RunningCount(config.client_directory)>=4){status.Text="Ya tienes 4 clientes abiertos. Cierra uno para abrir otro.";return;}
    try{Process.Start(new ProcessStartInfo(Path.Combine(config.client_directory,config.executable)){WorkingDirectory=config.client_directory,UseShellExecute=true});Close();}
    catch(Exception ex){Log(ex);status.Text="No se pudo abrir el cliente: "+ex.Message;}
  }
  /// <summary>
  /// The timer, tooltip and four form-owned images are disposed here. Images loaded with
  /// Image.FromFile keep their files locked until disposed.
  /// </summary>
  protected override void Dispose(bool disposing) { if(disposing) { calendarTimer.Dispose(); calendarTips.Dispose(); if(background!=null) background.Dispose(); if(christmasCalendarArt!=null) christmasCalendarArt.Dispose(); if(newYearCalendarArt!=null) newYearCalendarArt.Dispose(); if(noticeDividerArt!=null) noticeDividerArt.Dispose(); } base.Dispose(disposing); }
  /// <summary>
  /// Shows whole megabytes using integer division by 1048576, and scales the bar to at most 80
  /// percent of release.package.size. For example, 50 MiB of 200 MiB gives 20.
  /// </summary>
  private void BytesProgress(long received,long total){ status.Text="Instalando cliente · "+(received/1048576)+" / "+(release.package.size/1048576)+" MB"; progress.Value=(int)Math.Min(80,received*80/release.package.size); }
  [STAThread] public static void Main(string[] args){
    // Forces TLS 1.2 for the HTTP downloads made during this run.
    System.Net.ServicePointManager.SecurityProtocol=System.Net.SecurityProtocolType.Tls12;
    Application.EnableVisualStyles(); Application.SetCompatibleTextRenderingDefault(false);
    try {
      using(var window=new Launcher()) {
        // Preview mode shows the window, optionally switches section, pumps messages once and
        // saves a screenshot PNG beside the executable. It returns without entering the message
        // loop or taking the instance lock.
        if(args.Any(x=>x.StartsWith("--preview"))) { window.Show(); if(args.Contains("--preview-calendar")) window.ShowSection("Calendario"); if(args.Contains("--preview-updates")) window.ShowSection("Actualizaciones"); Application.DoEvents(); using(var bitmap=new Bitmap(window.Width,window.Height)) { window.DrawToBitmap(bitmap,new Rectangle(0,0,window.Width,window.Height)); bitmap.Save(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,args.Contains("--preview-calendar")?"preview-calendar.png":(args.Contains("--preview-updates")?"preview-updates.png":"preview.png"))); } return; }
        // The mutex name comes from the lower-cased install path, so separate install folders can
        // each run one launcher. The window is already constructed before this check, and a second
        // copy only shows a message and exits.
        bool first; using(var guard=new Mutex(true,@"Local\IxleraLauncher-"+Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory).ToLowerInvariant().GetHashCode().ToString("x"),out first)) { if(!first) { MessageBox.Show("El launcher de Ixlera ya está abierto.", "Ixlera"); return; } Application.Run(window); }
      }
    } catch(Exception ex) { MessageBox.Show(ex.Message,"Ixlera Launcher",MessageBoxButtons.OK,MessageBoxIcon.Error); }
  }
}
