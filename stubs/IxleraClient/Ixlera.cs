// Stand-in for the game client Ixlera.exe, which is outside this project: it only records in
// ixlera-started.log, beside itself, that it was started, and ends.
using System;
using System.IO;

public static class IxleraClient {
    public static void Main(string[] args) {
        File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ixlera-started.log"), DateTime.Now.ToString("s") + " Ixlera iniciado" + Environment.NewLine);
    }
}
