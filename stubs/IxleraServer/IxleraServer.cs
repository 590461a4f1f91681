// Stand-in for the game's server, which is outside this project. It answers on
// http://127.0.0.1:4176/ from the client folder given as its argument (the client stand-in's build
// output): the update manifest (manifest.json), each client file (cliente/…), the release package
// (cliente.zip), the events feed (eventos?year=Y, from eventos.json beside it) and a plain page at /.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;

public static class IxleraServer {
    static string client;
    public static void Main(string[] args) {
        client = Path.GetFullPath(args[0]).TrimEnd(Path.DirectorySeparatorChar);
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:4176/");
        listener.Start();
        Console.WriteLine("Servidor de prueba en http://127.0.0.1:4176/ · cliente: " + client);
        while (true) {
            var context = listener.GetContext();
            try { Answer(context); } catch (Exception ex) { Console.WriteLine(ex.Message); context.Response.StatusCode = 500; }
            context.Response.Close();
        }
    }
    // Publishes only what the launcher may install: the client's own top files and folders.
    static List<string> Files() {
        return Directory.GetFiles(client, "*", SearchOption.AllDirectories).Select(f => f.Substring(client.Length + 1).Replace(Path.DirectorySeparatorChar, '/'))
            .Where(p => { try { Updater.Target(client, p); return true; } catch (Exception) { return false; } }).OrderBy(p => p, StringComparer.Ordinal).ToList();
    }
    // Entries take their files' times, so the same files always give the same package.
    static byte[] Package(List<string> files) {
        using (var memory = new MemoryStream()) {
            using (var zip = new ZipArchive(memory, ZipArchiveMode.Create, true))
                foreach (string path in files) zip.CreateEntryFromFile(Path.Combine(client, path), path);
            return memory.ToArray();
        }
    }
    static string Sha256(byte[] data) {
        using (SHA256 sha = SHA256.Create()) return BitConverter.ToString(sha.ComputeHash(data)).Replace("-", "").ToLowerInvariant();
    }
    static void Answer(HttpListenerContext context) {
        string path = context.Request.Url.AbsolutePath, type = "application/json"; byte[] body = null;
        var files = Files();
        if (path == "/manifest.json") {
            var release = new Release { files = files.Select(p => new AssetFile { path = p, sha256 = Updater.Hash(Path.Combine(client, p)), size = new FileInfo(Path.Combine(client, p)).Length, url = "cliente/" + p }).ToList() };
            byte[] package = Package(files);
            // The version follows the files' hashes, so it changes whenever a client file does.
            release.version = "1.0." + Sha256(Encoding.UTF8.GetBytes(string.Join(",", release.files.Select(f => f.path + ":" + f.sha256)))).Substring(0, 8);
            release.notes = "Cliente de prueba · versión " + release.version;
            release.package = new AssetFile { path = "cliente.zip", url = "cliente.zip", sha256 = Sha256(package), size = package.Length };
            body = Encoding.UTF8.GetBytes(Updater.Json.Serialize(release));
        } else if (path == "/cliente.zip") { body = Package(files); type = "application/zip"; }
        else if (path.StartsWith("/cliente/") && files.Contains(path.Substring(9))) { body = File.ReadAllBytes(Path.Combine(client, path.Substring(9))); type = "application/octet-stream"; }
        else if (path == "/eventos") {
            int year = int.Parse(context.Request.QueryString["year"]);
            var events = Updater.Json.Deserialize<List<CalendarEntry>>(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "eventos.json")));
            body = Encoding.UTF8.GetBytes(Updater.Json.Serialize(new CalendarFeed { schema = 1, year = year, timeZone = "America/Santiago", events = events.Where(e => e.date.StartsWith(year + "-")).ToList() }));
        } else if (path == "/") { body = Encoding.UTF8.GetBytes("<!DOCTYPE html><meta charset=\"utf-8\"><title>Ixlera</title><h1>Ixlera</h1><p>Servidor de prueba del launcher.</p>"); type = "text/html; charset=utf-8"; }
        if (body == null) { context.Response.StatusCode = 404; return; }
        Console.WriteLine(context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery);
        context.Response.ContentType = type; context.Response.ContentLength64 = body.Length;
        context.Response.OutputStream.Write(body, 0, body.Length);
    }
}
