using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using NamedPipeWrapper;
using Newtonsoft.Json.Linq;
using Xunit;

namespace LikeLiveFileUpload.Tests
{
    /// <summary>
    /// The upload helper from its start, as the live part starts it: its arguments, its pipe, the business server
    /// stand-in and the OSS stand-in (folder "oss" under its working directory, as its app.config says).
    /// </summary>
    public class ProgramTests
    {
        /// <summary> The helper's own process, found by its command line. </summary>
        static async Task<Process> Started(string exe, string serverAddress)
        {
            // Scans /proc every 100 ms for about 10 seconds. A process's cmdline holds its
            // arguments separated by zero bytes, so the match is on mono followed by the exe path,
            // plus this run's server address. Entries that vanish or can't be read during the scan
            // are skipped.
            for (var i = 0; i < 100; i++, await Task.Delay(100))
                foreach (var proc in Directory.GetDirectories("/proc"))
                {
                    string commandLine;
                    try { commandLine = File.ReadAllText(Path.Combine(proc, "cmdline")); }
                    catch (IOException) { continue; }
                    catch (UnauthorizedAccessException) { continue; }
                    if (commandLine.StartsWith("mono\0" + exe) && commandLine.Contains(serverAddress))
                        return Process.GetProcessById(int.Parse(Path.GetFileName(proc)));
                }
            throw new TimeoutException("the upload helper did not start");
        }

        [Fact]
        public async Task File_handed_over_the_pipe_is_uploaded_completed_and_reported()
        {
            var dir = Path.Combine(Path.GetTempPath(), "likelive-program-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var file = Path.Combine(dir, "live.mp3");
            // 2 MiB of seeded random bytes, so the stored object can be compared byte for byte.
            var data = new byte[2 * 1024 * 1024];
            new Random(7).NextBytes(data);
            File.WriteAllBytes(file, data);
            using (var server = new CourseDesignServer.CourseDesignServer(0, Path.Combine(dir, "oss")))
            {
                var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LikeLiveFileUpload.exe");
                // The \" escapes are for script's argument string, whose parsing turns them back
                // into plain quotes. The single quotes then keep the JSON as one shell word for
                // the helper.
                var login = "{\\\"token\\\":\\\"tk\\\",\\\"userInfo\\\":{\\\"id\\\":\\\"u1\\\",\\\"name\\\":\\\"teacher\\\"}}";
                // under a terminal (script), as Mono's Console.ReadKey, which keeps the helper running, needs one
                var command = $"exec mono '{exe}' {Process.GetCurrentProcess().Id} http://127.0.0.1:9 {server.Address} '{login}'";
                // -q runs quietly, -f flushes output, -e passes on the child's exit code and -c
                // gives the command; the transcript goes to /dev/null.
                var start = new ProcessStartInfo("script", $"-qfec \"{command}\" /dev/null")
                {
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    WorkingDirectory = dir,
                };
                // The helper's config home, under which its upload-record folder is checked
                // further down.
                start.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(dir, "config");
                using (var terminal = Process.Start(start))
                {
                    var process = await Started(exe, server.Address);
                    // The pipe is named after the helper's own process id, which is why Started
                    // searched for it above.
                    var client = new NamedPipeClient<string>("LikeLiveFileUpload_" + process.Id);
                    try
                    {
                        var messages = new ConcurrentQueue<JObject>();
                        client.ServerMessage += (connection, message) => messages.Enqueue(JObject.Parse(message));
                        client.Start();
                        Assert.True(client.WaitForConnection(30000));
                        // options is sent as a string holding JSON, and business is itself a JSON
                        // string inside it.
                        var options = new JObject { ["business"] = "{\"liveId\":\"L1\",\"subject\":\"math\"}", ["userIdentity"] = 2 };
                        client.PushMessage(new JObject
                        {
                            ["key"] = "upload-1", ["seq"] = 1, ["paramType"] = 6, ["options"] = options.ToString(), ["filePath"] = file,
                        }.ToString());

                        JObject done = null;
                        // Each notifyStr is itself a JSON string. The loop allows up to 30 s for
                        // one whose data carries a final success or error status.
                        for (var i = 0; i < 300 && done == null; i++, await Task.Delay(100))
                            done = messages.Select(m => JObject.Parse((string)m["notifyStr"])["data"] as JObject)
                                .FirstOrDefault(d => (string)d?["status"] == "success" || (string)d?["status"] == "error");
                        Assert.NotNull(done);
                        Assert.Equal("success", (string)done["status"]);
                        Assert.Equal(100, (int)done["progress"]);
                        // Pushed status notifications carry seq 0 rather than the request's seq 1,
                        // but they keep the request's key.
                        var pushed = messages.First(m => JObject.Parse((string)m["notifyStr"])["data"]?["status"] != null);
                        Assert.Equal(0, (long)pushed["seq"]);
                        Assert.Equal("upload-1", (string)pushed["key"]);

                        // Exactly one completion call reached the server, carrying the bare file
                        // name and the identity taken from options.
                        var completed = server.Completed.Single();
                        Assert.Equal("live.mp3", (string)completed["fileName"]);
                        Assert.Equal(2, (int)completed["userIdentity"]);
                        var url = new Uri((string)completed["filePath"]);
                        Assert.Equal(data, File.ReadAllBytes(Path.Combine(dir, "oss", url.Host.Split('.')[0], url.AbsolutePath.TrimStart('/'))));
                        var records = Path.Combine(dir, "config", "ElleTia", "MicroLecturer", "LikeLiveUploadTemp");
                        // A finished upload leaves its record folder either absent or empty.
                        Assert.False(Directory.Exists(records) && Directory.EnumerateFileSystemEntries(records).Any());

                        // the live file list answers the request's seq
                        client.PushMessage(new JObject { ["key"] = "list", ["seq"] = 2, ["paramType"] = 0 }.ToString());
                        JObject listed = null;
                        for (var i = 0; i < 100 && listed == null; i++, await Task.Delay(100))
                            listed = messages.FirstOrDefault(m => (long)m["seq"] == 2);
                        Assert.NotNull(listed);
                        var listedFile = Assert.Single(JObject.Parse((string)listed["notifyStr"])["data"]);
                        Assert.Equal("live.mp3", (string)listedFile["fileName"]);
                    }
                    finally
                    {
                        client.Stop();
                        // The helper is killed by its own id, and the terminal wrapper then gets
                        // up to 5 s to exit.
                        process.Kill();
                        terminal.WaitForExit(5000);
                    }
                }
            }
            Directory.Delete(dir, true);
        }
    }
}
