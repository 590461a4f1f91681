/*
 * Installs a launcher from a zip embedded in the executable, creates Start menu and optional
 * desktop shortcuts, then starts the launcher. Main either runs a windowless extraction for
 * "--test-install <folder>" or shows SetupWindow, and turns any exception into an error dialog and
 * exit code 1. The window's button runs Install first, then Shortcut for the Programs folder and,
 * if ticked, the desktop, and finally starts the extracted executable. Install rejects links
 * (reparse points) at the destination, in the folders above each file and at each file, and keeps
 * an existing launcher.json.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Windows.Forms;

public static class Setup {
    public static void Install(string destination) {
        // The path is made absolute first, so the later prefix comparison and the length bound in
        // the folder walk work on full paths.
        destination = Path.GetFullPath(destination);
        // A destination that is already a link is refused before anything is created in it.
        if (Directory.Exists(destination) && (File.GetAttributes(destination) & FileAttributes.ReparsePoint) != 0)
            throw new IOException("Elige una carpeta sin enlaces.");
        Directory.CreateDirectory(destination);
        using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("launcher.zip"))
        using (var zip = new ZipArchive(s, ZipArchiveMode.Read)) {
            foreach (var entry in zip.Entries) {
                // Directory entries end in "/" and are skipped, because the folders each file
                // needs are created just before extraction.
                if (entry.FullName.EndsWith("/")) continue;
                string name = entry.FullName;
                // An entry name must be a relative forward-slash path with no backslash, no drive
                // colon and no empty, "." or ".." segment. For example, "assets//a.png" fails on
                // its empty segment.
                if (name.Contains("\\") || name.Contains(":") || Array.Exists(name.Split('/'), x => x == ".." || x == "." || x == ""))
                    throw new InvalidDataException("Paquete del instalador inválido.");
                // Only the two top-level files and entries under assets/ or contenido/ are
                // accepted, so any other entry aborts the whole install.
                if (name != "IxleraLauncher.exe" && name != "launcher.json" && !name.StartsWith("assets/") && !name.StartsWith("contenido/"))
                    throw new InvalidDataException("Archivo inesperado.");
                string target = Path.GetFullPath(Path.Combine(destination, name.Replace('/', Path.DirectorySeparatorChar)));
                // The trailing separator keeps a sibling from passing. For example,
                // "C:\Ixlera2\x" does not start with "C:\Ixlera\".
                if (!target.StartsWith(destination.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase)) throw new IOException("Ruta inválida.");
                // Climbs from the file's folder through its parents while the full path is no
                // shorter than the destination's, so only the folders from the destination
                // downward are checked for links.
                for (var folder = new DirectoryInfo(Path.GetDirectoryName(target)); folder != null && folder.FullName.Length >= destination.Length; folder = folder.Parent)
                    if (folder.Exists && (folder.Attributes & FileAttributes.ReparsePoint) != 0) throw new IOException("Carpeta enlazada.");
                if (File.Exists(target) && (File.GetAttributes(target) & FileAttributes.ReparsePoint) != 0) throw new IOException("Archivo enlazado.");
                // An existing launcher.json is left in place on reinstall instead of being
                // replaced by the packaged one.
                if (name == "launcher.json" && File.Exists(target)) continue;
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                // Overwrite is true, so every other packaged file replaces any copy already there.
                entry.ExtractToFile(target, true);
            }
        }
    }
    public static void Shortcut(string directory, string destination) {
        Directory.CreateDirectory(directory);
        // Late binding through dynamic reaches the WScript.Shell COM object, which writes the .lnk
        // file.
        dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell"));
        // The fixed name means a second install saves over the same shortcut instead of adding a
        // new one.
        dynamic link = shell.CreateShortcut(Path.Combine(directory, "Ixlera.lnk"));
        link.TargetPath = Path.Combine(destination, "IxleraLauncher.exe");
        link.WorkingDirectory = destination;
        link.IconLocation = Path.Combine(destination, "assets", "ixlera.ico");
        link.Save();
    }
    [STAThread]
    public static void Main(string[] args) {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        try {
            // Test mode needs exactly two arguments; any other command line opens the window.
            if (args.Length == 2 && args[0] == "--test-install") {
                Install(args[1]);
                // The marker file is written only if Install returned without throwing.
                File.WriteAllText(Path.Combine(args[1], "installer-test.txt"), "PASS: launcher extracted; no client bundled");
                return;
            }
            Application.Run(new SetupWindow());
        } catch (Exception ex) {
            MessageBox.Show(ex.Message, "Instalar Ixlera", MessageBoxButtons.OK, MessageBoxIcon.Error);
            Environment.ExitCode = 1;
        }
    }
}
public class SetupWindow : Form {
    private TextBox folder;
    private Button install;
    private CheckBox desktop;
    private Label status;
    public SetupWindow() {
        Text = "Instalar Ixlera"; ClientSize = new Size(600, 340); FormBorderStyle = FormBorderStyle.FixedDialog; MaximizeBox = false; StartPosition = FormStartPosition.CenterScreen;
        BackColor = Color.FromArgb(9, 23, 38); ForeColor = Color.FromArgb(222, 233, 241); Font = new Font("Segoe UI", 10);
        using (Stream icon = Assembly.GetExecutingAssembly().GetManifestResourceStream("ixlera.ico")) Icon = new Icon(icon);
        Controls.Add(new Label { Text = "IXLERA", Font = new Font("Segoe UI", 25, FontStyle.Bold), ForeColor = Color.FromArgb(239, 193, 103), Bounds = new Rectangle(26, 20, 545, 55) });
        Controls.Add(new Label { Text = "Instala el launcher. Al abrirlo descargará el cliente y comprobará\nlas versiones aprobadas antes de jugar.", Bounds = new Rectangle(28, 84, 545, 52) });
        Controls.Add(new Label { Text = "Carpeta de instalación", Bounds = new Rectangle(28, 146, 400, 24) });
        // The default folder is Ixlera under the user's local application data folder.
        folder = new TextBox { Text = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Ixlera"), Bounds = new Rectangle(28, 176, 445, 29) };
        Controls.Add(folder);
        var choose = new Button { Text = "Elegir…", Bounds = new Rectangle(482, 175, 88, 30) };
        Controls.Add(choose);
        choose.Click += delegate { using (var picker = new FolderBrowserDialog { Description = "Selecciona la carpeta para Ixlera", SelectedPath = folder.Text }) if (picker.ShowDialog() == DialogResult.OK) folder.Text = picker.SelectedPath; };
        desktop = new CheckBox { Text = "Crear acceso directo en el escritorio", Checked = true, Bounds = new Rectangle(28, 218, 450, 26) }; Controls.Add(desktop);
        status = new Label { Text = "Windows 10/11 · 64 bits · sin permisos de administrador", Bounds = new Rectangle(28, 294, 545, 32) }; Controls.Add(status);
        install = new Button { Text = "INSTALAR Y ABRIR", Bounds = new Rectangle(335, 252, 235, 38), BackColor = Color.FromArgb(27, 67, 86), ForeColor = Color.FromArgb(239, 193, 103), FlatStyle = FlatStyle.Flat }; Controls.Add(install);
        install.Click += delegate {
            // Any failure re-enables the button and shows the message; files and shortcuts already
            // written stay in place.
            try {
                string destination = Path.GetFullPath(folder.Text);
                // Stops if a running IxleraLauncher was started from this destination's
                // executable. A process whose module path can't be read throws Win32Exception and
                // is skipped.
                foreach (var process in Process.GetProcessesByName("IxleraLauncher")) using (process) try { if (string.Equals(process.MainModule.FileName, Path.Combine(destination, "IxleraLauncher.exe"), StringComparison.OrdinalIgnoreCase)) throw new IOException("Cierra el launcher antes de reinstalarlo."); } catch (System.ComponentModel.Win32Exception) { }
                // DoEvents lets the disabled button and new status repaint before the extraction
                // blocks the UI thread.
                install.Enabled = false; status.Text = "Instalando el launcher…"; Application.DoEvents();
                Setup.Install(destination);
                Setup.Shortcut(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), "Ixlera"), destination);
                if (desktop.Checked) Setup.Shortcut(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), destination);
                Process.Start(new ProcessStartInfo(Path.Combine(destination, "IxleraLauncher.exe")) { WorkingDirectory = destination, UseShellExecute = true });
                // Closing the only form ends Application.Run, so setup exits once the launcher has
                // started.
                Close();
            } catch (Exception ex) { install.Enabled = true; status.Text = "No se completó la instalación."; MessageBox.Show(ex.Message, "Ixlera", MessageBoxButtons.OK, MessageBoxIcon.Error); }
        };
    }
}
