/*
 * Verifies and installs a client release described by a JSON manifest. Validate checks every
 * listed path, size, hash and download URL, and Changed keeps only the files whose size or SHA-256
 * differ on disk. Fetch copies or downloads each file into a staging folder, or ExtractPackage
 * unpacks one whole package there. Apply then rehashes the staged copies and swaps them into the
 * client folder with a backup and rollback. Target is the shared path gate that every step runs
 * each relative path through before touching disk.
 */
using System; using System.Collections.Generic; using System.ComponentModel; using System.Diagnostics; using System.Drawing; using System.Globalization; using System.IO; using System.IO.Compression; using System.Linq; using System.Net.Http; using System.Runtime.CompilerServices; using System.Security.Cryptography; using System.Text; using System.Threading.Tasks; using System.Web.Script.Serialization;
/// <summary>
/// Property names are lowercase so JavaScriptSerializer maps them directly from the matching JSON
/// keys.
/// </summary>
public class Settings { public string client_directory {get;set;} public string executable {get;set;} public string manifest_url {get;set;} public string installed_version {get;set;} public string website_url {get;set;} public string events_url {get;set;} }
public class NoticeSection { public string title {get;set;} public string text {get;set;} }
public class Notice { public string title {get;set;} public string date {get;set;} public string text {get;set;} public List<NoticeSection> sections {get;set;} }
public class CalendarEntry { public string date {get;set;} public string title {get;set;} public string description {get;set;} }
public class CalendarFeed { public int schema {get;set;} public int year {get;set;} public string timeZone {get;set;} public List<CalendarEntry> events {get;set;} }
/// <summary>
/// path is a forward-slash relative path, and sha256 must be 64 hex digits. When url is null,
/// Validate resolves path itself against the manifest URI.
/// </summary>
public class AssetFile { public string path {get;set;} public string sha256 {get;set;} public long size {get;set;} public string url {get;set;} }
/// <summary>
/// package is an optional zip that holds every entry of files. removed lists relative paths that
/// Apply backs up and deletes after all writes.
/// </summary>
public class Release { public string version {get;set;} public string notes {get;set;} public List<AssetFile> files {get;set;} public AssetFile package {get;set;} public List<string> removed {get;set;} }
/// <summary>
/// Carries the failing path through exception wrapping so that Describe can name the file in the
/// message it shows.
/// </summary>
public sealed class UpdateFileException : IOException { public string AffectedFile { get; private set; } public UpdateFileException(string path, Exception inner) : base("No se pudo leer o preparar el archivo: " + path, inner) { AffectedFile = path; } }
/// <summary>
/// Both methods walk the whole InnerException chain. A code of 225 or 226, taken from the low 16
/// bits of HResult or from a Win32Exception's NativeErrorCode, counts as a security block. Describe
/// reports the first UpdateFileException it finds.
/// </summary>
public static class UpdateErrors { public static bool IsSecurityBlock(Exception error) { for (Exception e=error; e!=null; e=e.InnerException) { int code=e.HResult & 0xffff; var win=e as Win32Exception; if (win!=null) code=win.NativeErrorCode; if (code==225 || code==226) return true; } return false; } public static string Describe(Exception error) { string file=null; for (Exception e=error; e!=null; e=e.InnerException) { var affected=e as UpdateFileException; if (affected!=null) { file=affected.AffectedFile; break; } } if (IsSecurityBlock(error)) return "Windows ha bloqueado un archivo por seguridad"+(file==null?".":": "+file)+". Mantén el antivirus activo y revisa Historial de protección. No se habilitará Jugar. Detalles: launcher.log"; return error.Message+". Detalles: launcher.log"; } }
/// <summary>
/// Redirects are not followed, so a 3xx reply fails EnsureSuccessStatusCode instead of pulling data
/// from a host Validate never checked. The timeout covers each whole request. The serializer's
/// length limit is raised to 33554432 characters.
/// </summary>
public static class Updater { static readonly HttpClient Http = new HttpClient(new HttpClientHandler{AllowAutoRedirect=false}){Timeout=TimeSpan.FromMinutes(15)}; public static JavaScriptSerializer Json=new JavaScriptSerializer{MaxJsonLength=33554432};
/// <summary>
/// Returns lowercase hex with the dashes stripped, always 64 characters. Read and access errors are
/// rewrapped with the path so Describe can show it.
/// </summary>
public static string Hash(string file){try{using(FileStream f=File.OpenRead(file)) using(SHA256 s=SHA256.Create()) return BitConverter.ToString(s.ComputeHash(f)).Replace("-","").ToLowerInvariant();}catch(IOException ex){throw new UpdateFileException(file,ex);}catch(UnauthorizedAccessException ex){throw new UpdateFileException(file,ex);}}
/// <summary>
/// Nested paths must start with data, mods, modules or voice, and top-level names must be one of
/// four files compared in lowercase. For example, "mods/a.lua" and "Ixlera.exe" pass, while
/// "readme.txt" and "data/./x" throw. The parent walk stops at the root itself, whose path is one
/// character shorter than boundary. It rejects any existing linked folder on the way, and also a
/// linked target file.
/// </summary>
public static string Target(string root,string path){if(string.IsNullOrWhiteSpace(path)||Path.IsPathRooted(path)||path.Contains(":")||path.Contains("\\")||path.Split('/').Any(x=>x==".."||x=="."||x==""))throw new InvalidDataException("Ruta de actualización inválida: "+path);string top=path.Split('/')[0].ToLowerInvariant();string[] dirs={"data","mods","modules","voice"};string[] tops={"ixlera.exe","init.lua","cacert.pem","launcher_config.json"};if(!(path.Contains("/")?dirs.Contains(top):tops.Contains(top)))throw new InvalidDataException("Archivo protegido o ajeno al cliente: "+path);string full=Path.GetFullPath(Path.Combine(root,path.Replace('/',Path.DirectorySeparatorChar)));string boundary=Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar)+Path.DirectorySeparatorChar;if(!full.StartsWith(boundary,StringComparison.OrdinalIgnoreCase))throw new InvalidDataException("Ruta fuera del cliente");for(var d=new DirectoryInfo(Path.GetDirectoryName(full));d!=null&&d.FullName.Length>=boundary.Length-1;d=d.Parent){if(d.Exists&&(d.Attributes&FileAttributes.ReparsePoint)!=0)throw new IOException("No se actualizan carpetas enlazadas: "+d.FullName);}if(File.Exists(full)&&(File.GetAttributes(full)&FileAttributes.ReparsePoint)!=0)throw new IOException("Archivo enlazado no permitido");return full;}
/// <summary>
/// A string that is not an absolute URI is treated as a local path. Plain http is accepted only for
/// loopback hosts.
/// </summary>
public static Uri Source(string source){Uri uri; if(!Uri.TryCreate(source,UriKind.Absolute,out uri)) uri=new Uri(Path.GetFullPath(source)); if(!uri.IsFile && uri.Scheme!="https" && !(uri.Scheme=="http" && uri.IsLoopback)) throw new InvalidDataException("Usa HTTPS, una ruta local o localhost para pruebas."); return uri;}
/// <summary>
/// Local sources are copied and overwrite the destination. Progress fires at most every 100 ms and
/// once more at the end, and total is 0 when the response has no Content-Length.
/// </summary>
public static async Task Fetch(Uri uri,string destination,Action<long,long> progress=null){Directory.CreateDirectory(Path.GetDirectoryName(destination));try{if(uri.IsFile){await Task.Run(()=>File.Copy(uri.LocalPath,destination,true));return;}using(HttpResponseMessage r=await Http.GetAsync(uri,HttpCompletionOption.ResponseHeadersRead)){r.EnsureSuccessStatusCode();using(Stream input=await r.Content.ReadAsStreamAsync()) using(FileStream output=File.Create(destination)){var b=new byte[131072];long n=0,total=r.Content.Headers.ContentLength??0;var clock=Stopwatch.StartNew();int x;while((x=await input.ReadAsync(b,0,b.Length))>0){await output.WriteAsync(b,0,x);n+=x;if(progress!=null&&clock.ElapsedMilliseconds>=100){progress(n,total);clock.Restart();}}if(progress!=null)progress(n,total);}}}catch(IOException ex){throw new UpdateFileException(destination,ex);}catch(UnauthorizedAccessException ex){throw new UpdateFileException(destination,ex);}}
/// <summary>
/// Duplicate paths are found case-insensitively. Each file may be up to 1 GiB and the package up to
/// 4 GiB. Unless the manifest is local, every download must share its scheme and host. A path may
/// not be both installed and removed.
/// </summary>
public static void Validate(Release release,string root,Uri manifest){if(release==null||string.IsNullOrWhiteSpace(release.version)||release.files==null||release.files.Count>50000)throw new InvalidDataException("Manifiesto incompleto");var seen=new HashSet<string>(StringComparer.OrdinalIgnoreCase);foreach(var f in release.files){Target(root,f.path);if(!seen.Add(f.path)||f.size<0||f.size>1073741824L||f.sha256==null||f.sha256.Length!=64||!f.sha256.All(Uri.IsHexDigit))throw new InvalidDataException("Datos inválidos para "+f.path);var u=Source(new Uri(manifest,f.url??f.path).AbsoluteUri);if(!manifest.IsFile && (u.IsFile || u.Host!=manifest.Host || u.Scheme!=manifest.Scheme))throw new InvalidDataException("La descarga debe pertenecer al mismo servidor HTTPS.");}if(!release.files.Any(f=>f.path=="Ixlera.exe")||!release.files.Any(f=>f.path=="init.lua"))throw new InvalidDataException("Falta el ejecutable o init.lua en la versión");if(release.package!=null){var p=release.package;var u=Source(new Uri(manifest,p.url).AbsoluteUri);if(p.size<=0||p.size>4294967296L||p.sha256==null||p.sha256.Length!=64||!p.sha256.All(Uri.IsHexDigit) || (!manifest.IsFile && (u.IsFile || u.Host!=manifest.Host || u.Scheme!=manifest.Scheme)))throw new InvalidDataException("Paquete inicial inválido");}if(release.removed!=null)foreach(var item in release.removed){Target(root,item);if(seen.Contains(item))throw new InvalidDataException("Un archivo no puede instalarse y eliminarse a la vez");}}
/// <summary>
/// The whole archive is checked against the package size and hash before it is opened. Each
/// non-directory entry must be a listed file, appear once and match its listed size. The final
/// count check catches listed files missing from the zip. Per-file hashes are left to Apply's
/// staged check.
/// </summary>
public static void ExtractPackage(string archive,string stage,Release release){if(new FileInfo(archive).Length!=release.package.size || !string.Equals(Hash(archive),release.package.sha256,StringComparison.OrdinalIgnoreCase))throw new InvalidDataException("La descarga inicial está incompleta o dañada");var expected=release.files.ToDictionary(f=>f.path,f=>f,StringComparer.OrdinalIgnoreCase);var found=new HashSet<string>(StringComparer.OrdinalIgnoreCase);using(ZipArchive z=ZipFile.OpenRead(archive)) foreach(var entry in z.Entries){if(entry.FullName.EndsWith("/"))continue;AssetFile f;if(!expected.TryGetValue(entry.FullName,out f)||!found.Add(entry.FullName)||entry.Length!=f.size)throw new InvalidDataException("Archivo inesperado en el paquete: "+entry.FullName);var output=Target(stage,entry.FullName);Directory.CreateDirectory(Path.GetDirectoryName(output));ZipFileExtensions.ExtractToFile(entry,output,true);}if(found.Count!=expected.Count)throw new InvalidDataException("Faltan archivos en el paquete inicial");}
/// <summary>
/// The || chain tests size before hashing, so a file whose size differs is never read in full.
/// </summary>
public static List<AssetFile> Changed(Release release,string root){return release.files.Where(f=>{string p=Target(root,f.path);return !File.Exists(p)||new FileInfo(p).Length!=f.size||!string.Equals(Hash(p),f.sha256,StringComparison.OrdinalIgnoreCase);}).ToList();}
/// <summary>
/// Counts processes named Ixlera whose main module is root\Ixlera.exe. If a process's module can't
/// be read, the catch still counts it, so an unknown process is treated as running.
/// </summary>
public static int RunningCount(string root){int count=0;foreach(var p in Process.GetProcessesByName("Ixlera")){try{if(string.Equals(Path.GetFullPath(p.MainModule.FileName),Path.Combine(Path.GetFullPath(root),"Ixlera.exe"),StringComparison.OrdinalIgnoreCase))count++;}catch{count++;}finally{p.Dispose();}}return count;}
public static bool Running(string root){return RunningCount(root)>0;}
/// <summary>
/// This first pass checks every staged file before any write, so a bad download throws while the
/// client folder is still untouched.
/// </summary>
public static void Apply(string root,string stage,string backup,List<AssetFile> files,Action<int> afterWrite=null,List<string> removals=null){foreach(AssetFile f in files){Target(root,f.path);var staged=Target(stage,f.path);if(!File.Exists(staged)||new FileInfo(staged).Length!=f.size||!string.Equals(Hash(staged),f.sha256,StringComparison.OrdinalIgnoreCase))throw new InvalidDataException("Descarga incompleta o hash incorrecto: "+f.path);}
// Each file is backed up and added to the applied list before it is written, so rollback restores
// the old copy or deletes a new one even if the failure happens halfway through that file. The new
// content first goes to a ".ixlera-pending" copy next to the target, so the live file is only
// ever swapped as a whole.
var applied=new List<AssetFile>();var replaced=new HashSet<string>();var removed=new List<string>();if(removals!=null)foreach(var rel in removals)Target(root,rel);Directory.CreateDirectory(backup);File.WriteAllText(Path.Combine(backup,"files.json"),Json.Serialize(files));try{foreach(AssetFile f in files){string p=Target(root,f.path),b=Target(backup,f.path);if(File.Exists(p)){Directory.CreateDirectory(Path.GetDirectoryName(b));File.Copy(p,b,true);replaced.Add(f.path);}applied.Add(f);Directory.CreateDirectory(Path.GetDirectoryName(p));string pending=p+".ixlera-pending";File.Copy(Target(stage,f.path),pending,true);if(File.Exists(p))File.Replace(pending,p,null);else File.Move(pending,p);if(afterWrite!=null)afterWrite(applied.Count);}
// Removals run only after every write has succeeded. Each path is added to removed after its
// backup copy exists and before it is deleted, so rollback can always restore it.
if(removals!=null)foreach(var rel in removals){string p=Target(root,rel);if(File.Exists(p)){string b=Target(backup,rel);Directory.CreateDirectory(Path.GetDirectoryName(b));File.Copy(p,b,true);removed.Add(rel);File.Delete(p);}}
// Rollback restores deleted files first, then undoes the written files in reverse order. Files
// that existed before are copied back from the backup, and new ones are deleted. Each failure is
// logged to status.txt; if any occurred, an IOException naming the backup replaces the original
// error, otherwise the original error is rethrown.
File.WriteAllText(Path.Combine(backup,"status.txt"),"Instalación completa");}catch{var failures=new List<string>();foreach(var rel in removed){try{File.Copy(Target(backup,rel),Target(root,rel),true);}catch(Exception ex){failures.Add(rel+": "+ex.Message);}}foreach(AssetFile f in applied.AsEnumerable().Reverse()){try{string p=Target(root,f.path);if(replaced.Contains(f.path))File.Copy(Target(backup,f.path),p,true);else if(File.Exists(p))File.Delete(p);}catch(Exception ex){failures.Add(f.path+": "+ex.Message);}}File.WriteAllText(Path.Combine(backup,"status.txt"),failures.Count==0?"Cambios revertidos":string.Join(Environment.NewLine,failures));if(failures.Count>0)throw new IOException("No se pudo restaurar todo. Revisa el respaldo: "+backup);throw;}}}
