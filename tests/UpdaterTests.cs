/*
 * Checks the updater's pure steps against scratch folders. Target keeps manifest paths inside the
 * client folder, Source limits where manifests may come from, and Validate refuses malformed
 * releases. Apply swaps staged files in with a backup and rollback, ExtractPackage checks an
 * archive against the file list, and UpdateErrors classifies failures. Scratch.Listed builds a
 * release whose entries carry the hashes and sizes of the named files, and the tests then break
 * one thing at a time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using Xunit;

public class UpdaterTests {
    [Fact]
    public void TargetKeepsEveryPathInsideTheClient() {
        string root = Scratch.Folder();
        Assert.Equal(Path.Combine(root, "data", "a.pak"), Updater.Target(root, "data/a.pak"));
        // Each of these paths must raise InvalidDataException: one climbing out through "..", a
        // rooted path, a backslash separator, an unlisted top folder, and the launcher's own
        // settings file.
        foreach (string path in new[] { "data/../../x", "/data/a.pak", "data\\a.pak", "otros/a.pak", "launcher.json" })
            Assert.Throws<InvalidDataException>(() => Updater.Target(root, path));
        // A folder inside the client that links elsewhere is refused with an IOException instead
        // of being followed.
        Scratch.Link(Path.Combine(root, "mods"), Scratch.Folder());
        Assert.Throws<IOException>(() => Updater.Target(root, "mods/a.lua"));
    }

    [Fact]
    public void SourceTakesHttpsLocalPathsAndLoopbackHttpOnly() {
        Assert.Equal("https", Updater.Source("https://ixlera.example/manifest.json").Scheme);
        Assert.True(Updater.Source("manifest.json").IsFile);
        Assert.True(Updater.Source("http://localhost:4176/manifest.json").IsLoopback);
        // Plain http is accepted only for a loopback host, and any other host raises
        // InvalidDataException.
        Assert.Throws<InvalidDataException>(() => Updater.Source("http://ixlera.example/manifest.json"));
    }

    [Fact]
    public void ValidateRefusesEveryBrokenManifest() {
        var manifest = new Uri("https://ixlera.example/manifest.json");
        // Sixty-four characters match the length of a hex SHA-256, so these entries are well
        // formed apart from what each spoiler changes.
        Func<string, AssetFile> file = path => new AssetFile { path = path, sha256 = new string('a', 64), size = 1 };
        var spoilers = new Dictionary<string, Action<Release>> {
            { "duplicate ignoring case", r => r.files.Add(file("INIT.LUA")) },
            { "bad hash", r => r.files[0].sha256 = "abc" },
            { "no init.lua", r => r.files.RemoveAt(1) },
            { "download on another host", r => r.files[1].url = "https://otro.example/init.lua" },
            { "installed and removed", r => r.removed = new List<string> { "init.lua" } },
            { "bad package", r => r.package = new AssetFile { url = "cliente.zip", sha256 = new string('a', 64), size = 0 } },
        };
        foreach (var spoiler in spoilers) {
            var release = new Release { version = "2.0", files = new List<AssetFile> { file("Ixlera.exe"), file("init.lua") } };
            // The untouched release must validate first, so any later failure comes from the
            // spoiler alone.
            Updater.Validate(release, Scratch.Folder(), manifest);
            spoiler.Value(release);
            // Record.Exception with an is test fails with the spoiler's key as the message, naming
            // the case that slipped through.
            Assert.True(Record.Exception(() => Updater.Validate(release, Scratch.Folder(), manifest)) is InvalidDataException, spoiler.Key);
        }
    }

    [Fact]
    public void ApplyBacksUpReplacesAndRemoves() {
        string root = Scratch.Folder(), stage = Scratch.Folder(), backup = Path.Combine(Scratch.Folder(), "respaldo");
        File.WriteAllText(Path.Combine(root, "init.lua"), "viejo");
        Directory.CreateDirectory(Path.Combine(root, "data"));
        File.WriteAllText(Path.Combine(root, "data", "viejo.pak"), "pak");
        File.WriteAllText(Path.Combine(stage, "init.lua"), "nuevo");
        File.WriteAllText(Path.Combine(stage, "Ixlera.exe"), "exe");
        // The null argument is the write callback, and the final list holds paths to remove from
        // the client.
        Updater.Apply(root, stage, backup, Scratch.Listed(stage, "init.lua", "Ixlera.exe").files, null, new List<string> { "data/viejo.pak" });
        Assert.Equal("nuevo", File.ReadAllText(Path.Combine(root, "init.lua")));
        Assert.Equal("exe", File.ReadAllText(Path.Combine(root, "Ixlera.exe")));
        Assert.False(File.Exists(Path.Combine(root, "data", "viejo.pak")));
        Assert.Equal("viejo", File.ReadAllText(Path.Combine(backup, "init.lua")));
        // Removed files are also backed up, under the same relative path inside the backup folder.
        Assert.Equal("pak", File.ReadAllText(Path.Combine(backup, "data", "viejo.pak")));
        Assert.Equal("Instalación completa", File.ReadAllText(Path.Combine(backup, "status.txt")));
    }

    [Fact]
    public void ApplyLeavesTheClientAsItWasWhenAnythingFails() {
        string root = Scratch.Folder(), stage = Scratch.Folder(), backup = Path.Combine(Scratch.Folder(), "respaldo");
        File.WriteAllText(Path.Combine(root, "init.lua"), "viejo");
        File.WriteAllText(Path.Combine(stage, "init.lua"), "nuevo");
        File.WriteAllText(Path.Combine(stage, "Ixlera.exe"), "exe");
        var files = Scratch.Listed(stage, "init.lua", "Ixlera.exe").files;
        // The callback gets a running count of written files. Throwing at the second one simulates
        // a failure halfway through the write.
        Assert.Throws<IOException>(() => Updater.Apply(root, stage, backup, files, written => { if (written == 2) throw new IOException("corte"); }));
        Assert.Equal("viejo", File.ReadAllText(Path.Combine(root, "init.lua")));
        // The rollback deletes the file the update added and puts back the one it replaced.
        Assert.False(File.Exists(Path.Combine(root, "Ixlera.exe")));
        Assert.Equal("Cambios revertidos", File.ReadAllText(Path.Combine(backup, "status.txt")));
        // The staged content changes after Listed recorded its hash, so Apply must refuse before
        // touching anything.
        File.WriteAllText(Path.Combine(stage, "Ixlera.exe"), "otro");
        Assert.Throws<InvalidDataException>(() => Updater.Apply(root, stage, backup + "2", files));
        Assert.Equal("viejo", File.ReadAllText(Path.Combine(root, "init.lua")));
        // No backup folder exists afterwards, which shows the hash check runs before any file is
        // backed up or written.
        Assert.False(Directory.Exists(backup + "2"));
    }

    [Fact]
    public void ExtractPackageTakesOnlyTheListedFiles() {
        string source = Scratch.Folder(), archive = Path.Combine(Scratch.Folder(), "cliente.zip");
        File.WriteAllText(Path.Combine(source, "Ixlera.exe"), "exe");
        File.WriteAllText(Path.Combine(source, "init.lua"), "lua");
        ZipFile.CreateFromDirectory(source, archive);
        var package = new AssetFile { sha256 = Updater.Hash(archive), size = new FileInfo(archive).Length };
        Func<Release, Release> packaged = release => { release.package = package; return release; };
        string stage = Scratch.Folder();
        Updater.ExtractPackage(archive, stage, packaged(Scratch.Listed(source, "Ixlera.exe", "init.lua")));
        Assert.Equal("lua", File.ReadAllText(Path.Combine(stage, "init.lua")));
        // The archive also holds init.lua, which this release does not list, so the extraction is
        // refused.
        Assert.Throws<InvalidDataException>(() => Updater.ExtractPackage(archive, Scratch.Folder(), packaged(Scratch.Listed(source, "Ixlera.exe"))));
        var missing = packaged(Scratch.Listed(source, "Ixlera.exe", "init.lua"));
        // A listed file absent from the archive is refused as well.
        missing.files.Add(new AssetFile { path = "data/a.pak", sha256 = new string('a', 64), size = 1 });
        Assert.Throws<InvalidDataException>(() => Updater.ExtractPackage(archive, Scratch.Folder(), missing));
        package.sha256 = new string('0', 64);
        // package is shared through the lambda, so the hash set just above applies here, and an
        // archive whose hash no longer matches is refused.
        Assert.Throws<InvalidDataException>(() => Updater.ExtractPackage(archive, Scratch.Folder(), packaged(Scratch.Listed(source, "Ixlera.exe", "init.lua"))));
    }

    [Fact]
    public void UpdateErrorsFindTheSecurityBlockAndTheAffectedFile() {
        var blocked = new UpdateFileException("data/a.pak", new Win32Exception(225));
        // The security block is found through an outer IOException wrapping the
        // UpdateFileException and its Win32Exception.
        Assert.True(UpdateErrors.IsSecurityBlock(new IOException("envuelto", blocked)));
        Assert.False(UpdateErrors.IsSecurityBlock(new IOException("otro")));
        // Describe names the affected path in its message.
        Assert.Contains(": data/a.pak.", UpdateErrors.Describe(blocked));
    }
}
