using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

// Form tests and the installer share the display and the test output's launcher files.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Scratch {
    public static string Folder() { string folder = Path.Combine(Path.GetTempPath(), "ixlera-" + Path.GetRandomFileName()); Directory.CreateDirectory(folder); return folder; }
    public static void Link(string link, string target) { using (var ln = Process.Start("ln", "-s \"" + target + "\" \"" + link + "\"")) ln.WaitForExit(); }
    // A release that lists the given files of a folder with their real size and SHA-256.
    public static Release Listed(string folder, params string[] paths) {
        return new Release { version = "2.0", files = paths.Select(p => new AssetFile { path = p, sha256 = Updater.Hash(Path.Combine(folder, p)), size = new FileInfo(Path.Combine(folder, p)).Length }).ToList() };
    }
}
