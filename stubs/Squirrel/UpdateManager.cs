// Stand-in for Squirrel.Windows (namespace Squirrel): a small working replacement for the update calls
// NorviLio makes. The installed app lives in <root>\app-<version>\. CheckForUpdate reads the feed's
// RELEASES file (the feed is a folder or an http(s) URL) and keeps the full packages newer than the
// installed version; DownloadReleases fetches packages into <root>\packages\; ApplyReleases unpacks the
// newest package's lib\<framework>\ files (a .nupkg is a zip) into <root>\app-<version>\; RestartApp
// starts the app's exe from the newest app-<version> folder and ends this process.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Squirrel
{
    /// <summary>
    /// Only Update is defined here, while Squirrel's own enum also has Install.
    /// </summary>
    public enum UpdaterIntention
    {
        Update,
    }

    /// <summary>One line of a RELEASES file: "SHA1 file-name-or-URL size".</summary>
    public class ReleaseEntry
    {
        /// <summary>
        /// The SHA1 and size that a line must carry are matched but kept nowhere, and
        /// DownloadReleases checks neither. Squirrel itself checks each downloaded package against
        /// its listed size and SHA1 and rejects a mismatch.
        /// </summary>
        private static readonly Regex LineRegex = new Regex(@"^\s*([0-9a-fA-F]{40})\s+(\S+)\s+(\d+)\s*$");
        private static readonly Regex FullPackageRegex = new Regex(@"-(\d+(?:\.\d+){1,3})-full\.nupkg$", RegexOptions.IgnoreCase);

        private ReleaseEntry(Version version, string baseUrl, string filename, string query)
        {
            Version = version;
            BaseUrl = baseUrl;
            Filename = filename;
            Query = query;
        }

        public Version Version { get; }
        public string BaseUrl { get; }
        public string Filename { get; }
        public string Query { get; }

        /// <summary>The entry of a full package, or null for any other line.</summary>
        internal static ReleaseEntry ParseFullRelease(string line)
        {
            var match = LineRegex.Match(line);
            if (!match.Success)
            {
                return null;
            }
            string file = match.Groups[2].Value, baseUrl = "", query = "";
            if (Uri.TryCreate(file, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                string path = uri.GetLeftPart(UriPartial.Path);
                baseUrl = path.Substring(0, path.LastIndexOf('/') + 1);
                file = Uri.UnescapeDataString(path.Substring(baseUrl.Length));
                query = uri.Query;
            }
            var version = FullPackageRegex.Match(file);
            // Only full packages give an entry. Delta packages, which Squirrel can apply, come
            // back null here and are dropped by CheckForUpdate.
            return version.Success ? new ReleaseEntry(Version.Parse(version.Groups[1].Value), baseUrl, file, query) : null;
        }
    }

    public class UpdateInfo
    {
        internal UpdateInfo(List<ReleaseEntry> releasesToApply)
        {
            ReleasesToApply = releasesToApply;
            FutureReleaseEntry = releasesToApply.LastOrDefault();
        }

        /// <summary>The feed's full releases newer than the installed version, oldest first.</summary>
        public List<ReleaseEntry> ReleasesToApply { get; }

        /// <summary>The newest release, the one ApplyReleases installs.</summary>
        public ReleaseEntry FutureReleaseEntry { get; }
    }

    public class UpdateManager : IDisposable
    {
        private readonly string _urlOrPath;
        private readonly string _appDirectory;
        private readonly string _rootDirectory;

        public UpdateManager(string urlOrPath)
        {
            _urlOrPath = urlOrPath;
            _appDirectory = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            _rootDirectory = Path.GetDirectoryName(_appDirectory);
        }

        private string PackagesDirectory => Path.Combine(_rootDirectory, "packages");

        /// <summary>The version in the name of the app's app-&lt;version&gt; folder, else the app's assembly version.</summary>
        public Version CurrentlyInstalledVersion()
        {
            string folder = Path.GetFileName(_appDirectory);
            if (folder.StartsWith("app-", StringComparison.OrdinalIgnoreCase) && Version.TryParse(folder.Substring(4), out var version))
            {
                return version;
            }
            return Assembly.GetEntryAssembly()?.GetName().Version;
        }

        public async Task<UpdateInfo> CheckForUpdate(UpdaterIntention intention, Action<int> progress = null)
        {
            string releases;
            if (IsWebUrl(_urlOrPath))
            {
                using (var client = new WebClient())
                {
                    releases = await client.DownloadStringTaskAsync(new Uri(new Uri(_urlOrPath.TrimEnd('/') + "/"), "RELEASES"));
                }
            }
            else
            {
                releases = File.ReadAllText(Path.Combine(_urlOrPath, "RELEASES"));
            }
            progress?.Invoke(50);

            Version current = Normalize(CurrentlyInstalledVersion() ?? new Version(0, 0));
            var newer = releases.Split('\n')
                .Select(ReleaseEntry.ParseFullRelease)
                .Where(entry => entry != null && Normalize(entry.Version) > current)
                .OrderBy(entry => Normalize(entry.Version))
                .ToList();
            progress?.Invoke(100);
            return new UpdateInfo(newer);
        }

        public async Task DownloadReleases(IEnumerable<ReleaseEntry> releasesToDownload, Action<int> progress = null)
        {
            Directory.CreateDirectory(PackagesDirectory);
            var releases = releasesToDownload.ToList();
            for (int i = 0; i < releases.Count; i++)
            {
                var entry = releases[i];
                string target = Path.Combine(PackagesDirectory, entry.Filename);
                string source = entry.BaseUrl != "" ? entry.BaseUrl + entry.Filename + entry.Query : entry.Filename;
                if (!IsWebUrl(source) && IsWebUrl(_urlOrPath))
                {
                    source = new Uri(new Uri(_urlOrPath.TrimEnd('/') + "/"), source).AbsoluteUri;
                }
                if (IsWebUrl(source))
                {
                    using (var client = new WebClient())
                    {
                        int done = i;
                        client.DownloadProgressChanged += (s, e) => progress?.Invoke((done * 100 + e.ProgressPercentage) / releases.Count);
                        await client.DownloadFileTaskAsync(new Uri(source), target);
                    }
                }
                else
                {
                    File.Copy(Path.Combine(_urlOrPath, source), target, true);
                }
            }
            progress?.Invoke(100);
        }

        public Task ApplyReleases(UpdateInfo updateInfo, Action<int> progress = null)
        {
            return Task.Run(() =>
            {
                var entry = updateInfo.FutureReleaseEntry;
                string package = Path.Combine(PackagesDirectory, entry.Filename);
                if (!File.Exists(package))
                {
                    throw new FileNotFoundException("The release package was not downloaded", package);
                }
                // Only the newest release's lib files are unpacked. Squirrel's ApplyReleases also
                // runs the app's update hooks and removes old app folders, which is left undone
                // here.
                string target = Path.Combine(_rootDirectory, "app-" + entry.Version);
                using (var zip = ZipFile.OpenRead(package))
                {
                    // The app's files are those under lib\<framework>\; the rest is package metadata.
                    var files = zip.Entries.Where(e => e.Name != "" && e.FullName.StartsWith("lib/", StringComparison.OrdinalIgnoreCase)).ToList();
                    if (files.Count == 0)
                    {
                        throw new InvalidDataException("The package holds no lib folder: " + entry.Filename);
                    }
                    for (int i = 0; i < files.Count; i++)
                    {
                        string relative = string.Join(Path.DirectorySeparatorChar.ToString(), files[i].FullName.Split('/').Skip(2).Select(Uri.UnescapeDataString));
                        string destination = Path.Combine(target, relative);
                        Directory.CreateDirectory(Path.GetDirectoryName(destination));
                        files[i].ExtractToFile(destination, true);
                        progress?.Invoke((i + 1) * 99 / files.Count);
                    }
                }
                progress?.Invoke(100);
            });
        }

        /// <summary>Starts the app's exe from the newest app-&lt;version&gt; folder, then ends this process.</summary>
        public static void RestartApp()
        {
            string appDirectory = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string exeName = Path.GetFileName((Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).Location);
            string newest = Directory.GetDirectories(Path.GetDirectoryName(appDirectory), "app-*")
                .Select(dir => (dir, ok: Version.TryParse(Path.GetFileName(dir).Substring(4), out var v), version: v))
                .Where(app => app.ok && File.Exists(Path.Combine(app.dir, exeName)))
                .OrderBy(app => Normalize(app.version))
                .Select(app => app.dir)
                .LastOrDefault() ?? appDirectory;
            // Squirrel restarts through its Update.exe in the root folder, while this starts the
            // newest folder's exe directly.
            Process.Start(new ProcessStartInfo(Path.Combine(newest, exeName)) { WorkingDirectory = newest, UseShellExecute = false });
            Environment.Exit(0);
        }

        public void Dispose()
        {
        }

        private static bool IsWebUrl(string urlOrPath)
        {
            return urlOrPath.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || urlOrPath.StartsWith("https://", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>1.2.3 and 1.2.3.0 compare equal.</summary>
        private static Version Normalize(Version version)
        {
            return new Version(version.Major, version.Minor, Math.Max(version.Build, 0), Math.Max(version.Revision, 0));
        }
    }
}
