/*
 * Drives the launcher window in-process with its settings written into the test output folder.
 * Private controls are reached by reflection, and the message loop is pumped until a condition
 * holds. The tests cover installing and updating the client from a local manifest, starting it,
 * and syncing the calendar from a loopback HTTP server. They also cover laying out news notices,
 * refusing a non-HTTP web address and saving a calendar preview. Each test wraps its work in a
 * Files scope, so the shipped launcher.json and content files are restored afterwards.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

public class LauncherTests {
    static readonly string Home = AppDomain.CurrentDomain.BaseDirectory;

    // Writes the launcher's files in the test output, where it reads them, and puts the shipped
    // ones back afterwards. The calendar cache starts absent.
    sealed class Files : IDisposable {
        readonly Dictionary<string, byte[]> saved = new Dictionary<string, byte[]>();
        /// <summary>
        /// Passing null for the calendar cache deletes it, so every test starts without saved
        /// events.
        /// </summary>
        public Files(Settings settings) { Write("launcher.json", Updater.Json.Serialize(settings)); Write("contenido/eventos-servidor-cache.json", null); }
        public void Write(string name, string text) {
            string path = Path.Combine(Home, name);
            // Only the first write to a path records its original bytes, or null when it was
            // absent, so Dispose restores the state from before the test even if a file is written
            // twice.
            if (!saved.ContainsKey(path)) saved[path] = File.Exists(path) ? File.ReadAllBytes(path) : null;
            if (text == null) File.Delete(path); else File.WriteAllText(path, text);
        }
        /// <summary>
        /// A null entry means the file did not exist before, so it is deleted rather than
        /// rewritten.
        /// </summary>
        public void Dispose() { foreach (var pair in saved) if (pair.Value == null) File.Delete(pair.Key); else File.WriteAllBytes(pair.Key, pair.Value); }
    }

    static Settings Client(string manifest = null) { return new Settings { client_directory = Scratch.Folder(), executable = "Ixlera.exe", manifest_url = manifest }; }
    /// <summary>
    /// The do-while makes at least one pass of DoEvents. The wait stops after 60 seconds without
    /// failing, so a timeout shows up only in the assertions that follow.
    /// </summary>
    static void Pump(Func<bool> done) { var clock = Stopwatch.StartNew(); do { Application.DoEvents(); Thread.Sleep(20); } while (!done() && clock.Elapsed.TotalSeconds < 60); }
    /// <summary>
    /// Pumping once with an always-true condition lets the newly shown window handle its pending
    /// messages before the test touches it.
    /// </summary>
    static Launcher Open() { var launcher = new Launcher(); launcher.Show(); Pump(() => true); return launcher; }
    /// <summary>
    /// Reads a private instance field by name. GetField returns null for an unknown name, which
    /// turns into a NullReferenceException here.
    /// </summary>
    static T Field<T>(Launcher launcher, string name) { return (T)typeof(Launcher).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(launcher); }
    static void Go(Launcher launcher, string section) { Field<Dictionary<string, Button>>(launcher, "navigation")[section].PerformClick(); }
    static List<string> PageTexts(Launcher launcher) { return Field<Panel>(launcher, "page").Controls.Cast<Control>().Select(c => c.Text).ToList(); }
    static void CopyClient(string folder) { foreach (string name in new[] { "Ixlera.exe", "init.lua" }) File.Copy(Path.Combine(Home, name), Path.Combine(folder, name), true); }

    [Fact]
    public void CheckInstallsTheClientAndRefusesAFileWithAWrongHash() {
        // The archive is built in a separate folder so that CreateFromDirectory does not pack the
        // zip into itself.
        string source = Scratch.Folder(), archive = Path.Combine(Scratch.Folder(), "cliente.zip");
        CopyClient(source);
        ZipFile.CreateFromDirectory(source, archive);
        var release = Scratch.Listed(source, "Ixlera.exe", "init.lua");
        // The url is relative, and the archive is moved next to manifest.json, so the download
        // resolves beside the manifest.
        release.package = new AssetFile { url = "cliente.zip", sha256 = Updater.Hash(archive), size = new FileInfo(archive).Length };
        File.Move(archive, Path.Combine(source, "cliente.zip"));
        File.WriteAllText(Path.Combine(source, "manifest.json"), Updater.Json.Serialize(release));
        var settings = Client(Path.Combine(source, "manifest.json"));
        using (new Files(settings)) {
            var launcher = Open();
            // The play button's text changing to JUGAR is the sign that the install has finished.
            Pump(() => Field<Button>(launcher, "play").Text == "JUGAR");
            Assert.Equal(Updater.Hash(Path.Combine(source, "init.lua")), Updater.Hash(Path.Combine(settings.client_directory, "init.lua")));
            Assert.True(File.Exists(Path.Combine(settings.client_directory, "Ixlera.exe")));
            Assert.Equal("2.0", Updater.Json.Deserialize<Settings>(File.ReadAllText(Path.Combine(Home, "launcher.json"))).installed_version);
            Assert.Equal(100, Field<ProgressBar>(launcher, "progress").Value);

            File.WriteAllText(Path.Combine(source, "init.lua"), "-- cambiado");
            // init.lua now has new content and a matching size, but its sha256 still holds the old
            // hash, so the downloaded file must fail verification.
            release.version = "2.1"; release.files[1].size = new FileInfo(Path.Combine(source, "init.lua")).Length;
            File.WriteAllText(Path.Combine(source, "manifest.json"), Updater.Json.Serialize(release));
            Field<Button>(launcher, "check").PerformClick();
            Pump(() => Field<Label>(launcher, "status").Text.StartsWith("No se"));
            Assert.StartsWith("No se completó la actualización", Field<Label>(launcher, "status").Text);
            // After the refused update, the client's init.lua still matches the old hash, showing
            // that the previous file was kept.
            Assert.Equal(release.files[1].sha256, Updater.Hash(Path.Combine(settings.client_directory, "init.lua")));
            launcher.Close();
        }
    }

    [Fact]
    public void PlayStartsTheClientAndClosesTheLauncher() {
        var settings = Client();
        CopyClient(settings.client_directory);
        using (new Files(settings)) {
            var launcher = Open();
            Assert.Equal("JUGAR", Field<Button>(launcher, "play").Text);
            Field<Button>(launcher, "play").PerformClick();
            string started = Path.Combine(settings.client_directory, "ixlera-started.log");
            // Waits for both the launcher to be disposed and the started client to write its
            // marker log into the client folder.
            Pump(() => launcher.IsDisposed && File.Exists(started));
            Assert.True(launcher.IsDisposed);
            Assert.True(File.Exists(started));
        }
    }

    [Fact]
    public void CalendarShowsTheServerFeedAndRefusesAnotherYear() {
        int year = DateTime.Today.Year, feedYear = year;
        // Binding to port 0 gets a free port from the system, and the listener is stopped so that
        // HttpListener can claim the same port.
        var listener = new TcpListener(IPAddress.Loopback, 0); listener.Start(); int port = ((IPEndPoint)listener.LocalEndpoint).Port; listener.Stop();
        var server = new HttpListener(); server.Prefixes.Add("http://127.0.0.1:" + port + "/"); server.Start();
        // Each request reads feedYear at that moment, so changing it later changes what the server
        // returns. When server.Close makes GetContext throw, the catch ends the loop.
        Task.Run(() => { try { while (true) { var context = server.GetContext(); byte[] body = Encoding.UTF8.GetBytes(Updater.Json.Serialize(new CalendarFeed { schema = 1, year = feedYear, events = new List<CalendarEntry> { new CalendarEntry { date = year + "-12-24", title = "Fiesta de prueba" } } })); context.Response.OutputStream.Write(body, 0, body.Length); context.Response.Close(); } } catch (Exception) { } });
        var settings = Client(); settings.events_url = "http://127.0.0.1:" + port + "/eventos";
        using (new Files(settings)) {
            var launcher = Open();
            launcher.ValidateInterface();
            // The cache file appears only once the feed has been fetched and saved, so it marks
            // the end of the first sync.
            Pump(() => File.Exists(Path.Combine(Home, "contenido", "eventos-servidor-cache.json")));
            Go(launcher, "Calendario");
            Assert.Contains(PageTexts(launcher), text => text.EndsWith("\nFiesta de prueba"));
            Assert.Contains("Calendario sincronizado con el servidor", PageTexts(launcher));
            // The day that has an event is a CalendarImageButton whose Tag is the event's date.
            Assert.IsType<CalendarImageButton>(Field<Panel>(launcher, "page").Controls.OfType<Button>().Single(b => Equals(b.Tag, new DateTime(year, 12, 24))));
            feedYear = year + 1;
            // RefreshCalendarEvents is private and returns a Task, so it is invoked by reflection
            // and its completion is pumped for.
            var refresh = (Task)typeof(Launcher).GetMethod("RefreshCalendarEvents", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(launcher, null);
            Pump(() => refresh.IsCompleted);
            // A feed for another year is not accepted, and the page falls back to the cached
            // events and says so.
            Assert.Contains("Sin conexión · mostrando eventos guardados", PageTexts(launcher));
            launcher.Close();
        }
        server.Close();
    }

    [Fact]
    public void NewsShowsNoticesWithAndWithoutSections() {
        using (var files = new Files(Client())) {
            files.Write("contenido/noticias.json", Updater.Json.Serialize(new List<Notice> {
                new Notice { title = "Con secciones", text = "Inicio", sections = new List<NoticeSection> { new NoticeSection { title = "Parte", text = "Detalle" } } },
                new Notice { title = "Breve", date = "hoy", text = "Corta" } }));
            var launcher = Open();
            Go(launcher, "Noticias");
            // The page holds a single panel, and each child panel of it is one notice, in list
            // order.
            var notices = Field<Panel>(launcher, "page").Controls.OfType<Panel>().Single().Controls.OfType<Panel>().ToList();
            // Skip(1) drops the first label of the notice that has sections. The rest are its
            // title, text, section title and section text.
            Assert.Equal(new[] { "Con secciones", "Inicio", "Parte", "Detalle" }, notices[0].Controls.OfType<Label>().Select(l => l.Text).Skip(1));
            // One section gives two dividers in that notice, while the plain notice at 141 has
            // none.
            Assert.Equal(2, notices[0].Controls.OfType<IxleraDivider>().Count());
            Assert.Equal(new[] { "Breve", "hoy", "Corta" }, notices[1].Controls.OfType<Label>().Select(l => l.Text));
            Assert.Empty(notices[1].Controls.OfType<IxleraDivider>());
            launcher.Close();
        }
    }

    [Fact]
    public void WebPageRefusesAnAddressThatIsNotHttp() {
        var settings = Client(); settings.website_url = "file:///etc/passwd";
        using (new Files(settings)) {
            var launcher = Open();
            Go(launcher, "Página");
            Assert.StartsWith("No se pudo abrir la página", Field<Label>(launcher, "status").Text);
            launcher.Close();
        }
    }

    [Fact]
    public void PreviewCalendarSavesAnImage() {
        string preview = Path.Combine(Home, "preview-calendar.png");
        // The image is deleted first so that the assertion proves this run wrote it.
        File.Delete(preview);
        using (new Files(Client())) Launcher.Main(new[] { "--preview-calendar" });
        Assert.True(File.Exists(preview));
    }
}
