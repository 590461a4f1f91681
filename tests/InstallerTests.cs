/*
 * Runs the installer into a scratch folder and checks the unpacked files, then checks that a
 * second install keeps an edited launcher.json and that a target reached through a link is refused
 * with an IOException.
 */
using System.IO;
using System.Linq;
using Xunit;

public class InstallerTests {
    [Fact]
    public void TestInstallUnpacksTheLauncherKeepsItsSettingsAndRefusesALink() {
        string folder = Path.Combine(Scratch.Folder(), "Ixlera");
        Setup.Main(new[] { "--test-install", folder });
        Assert.Equal(new[] { "IxleraLauncher.exe", "installer-test.txt", "launcher.json" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(x => x, System.StringComparer.Ordinal));
        Assert.True(File.Exists(Path.Combine(folder, "assets", "logo.png")) && File.Exists(Path.Combine(folder, "contenido", "noticias.json")));
        // The settings file is overwritten with a stub so the next install can be seen to leave it
        // as it is.
        File.WriteAllText(Path.Combine(folder, "launcher.json"), "{}");
        Setup.Install(folder);
        Assert.Equal("{}", File.ReadAllText(Path.Combine(folder, "launcher.json")));
        string link = Path.Combine(Scratch.Folder(), "enlace");
        Scratch.Link(link, folder);
        Assert.Equal("Elige una carpeta sin enlaces.", Assert.Throws<IOException>(() => Setup.Install(link)).Message);
    }
}
