/*
 * Drives the built ytDownload program end to end as a child process, with HOME pointed at a temp
 * folder and YOUTUBE_URL at a local python3 http.server serving fixture files. xUnit builds a
 * fresh instance per test, so the constructor writes fixtures and starts the server, and Dispose
 * kills it and deletes both folders. Run pipes a scripted stdin and returns exit code and stdout,
 * which tests check along with prompt counts and saved files.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace ytDownload.Tests
{
    // Runs the built program as a child process against a python3 http.server holding the test videos.
    public class ProgramTests : IDisposable
    {
        readonly string home = Directory.CreateTempSubdirectory().FullName;
        readonly string served = Directory.CreateTempSubdirectory().FullName;
        readonly Process server;
        readonly string serverUrl;

        public ProgramTests()
        {
            // 3725 seconds is 1 h 2 min 5 s, hence the expected 01:02:05; the slash in the title
            // checks that the saved name becomes Live_Now.
            File.WriteAllText(served + "/a1.json", "{\"title\": \"Live/Now\", \"author\": \"Chan\", \"lengthSeconds\": 3725, \"resolution\": 720, \"fps\": 60}");
            File.WriteAllBytes(served + "/a1.mp4", new byte[] { 0, 1, 2 });
            // a2 has no lengthSeconds, so the expected duration is 00:00:00; a3 has no fixture at
            // all, so its request fails and the interactive test expects VIDEO NOT FOUND.
            File.WriteAllText(served + "/a2.json", "{\"title\": \"Live\"}");
            // Port 0 lets the OS choose a free port, and -u keeps the startup line from being
            // buffered, so the ReadLine below gets it at once.
            server = Process.Start(new ProcessStartInfo("python3", "-u -m http.server 0 --bind 127.0.0.1 --directory \"" + served + "\"")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            serverUrl = Regex.Match(server.StandardOutput.ReadLine(), @"\(([^)]*)\)").Groups[1].Value;
        }

        public void Dispose()
        {
            server.Kill();
            Directory.Delete(home, true);
            Directory.Delete(served, true);
        }

        (int, string) Run(string input, string args = "")
        {
            var info = new ProcessStartInfo("dotnet", "\"" + AppContext.BaseDirectory + "ytDownload.dll\" " + args)
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            info.Environment["HOME"] = home;
            info.Environment["YOUTUBE_URL"] = serverUrl;
            using var process = Process.Start(info);
            // Closing stdin ends the input, and stdout is read to the end before WaitForExit so a
            // full pipe cannot stall the child.
            process.StandardInput.Write(input);
            process.StandardInput.Close();
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return (process.ExitCode, output);
        }

        byte[] Saved(string name) => File.ReadAllBytes(home + "/Videos/YoutubeDownload/" + name);

        static int Prompts(string output) => Regex.Matches(output, "Enter video URL:").Count;

        [Fact]
        public void InteractiveSavesMp4ThenAbortsThenExits()
        {
            // a3 fails, a1 is confirmed with Y and a blank format answer, giving an mp4, and a2 is
            // declined with n; a prompt follows each, giving four.
            var (code, output) = Run("https://youtu.be/a3\nhttps://www.youtube.com/watch?v=a1\nY\n\nhttps://youtu.be/a2\nn\n-exit\n");

            Assert.Equal(0, code);
            Assert.Contains("VIDEO FOUND", output);
            Assert.Contains("VIDEO NOT FOUND", output);
            Assert.Contains("Duration: 00:00:00", output);
            Assert.Contains("Title: Live/Now\nChannel: Chan\nDuration: 01:02:05\nResolution: 720 60 FPS\nFilename: Live/Now.mp4", output);
            Assert.Equal(new byte[] { 0, 1, 2 }, Saved("Live_Now.mp4"));
            Assert.Contains("DOWNLOAD ABORTED", output);
            Assert.Single(Directory.GetFiles(home + "/Videos/YoutubeDownload"));
            Assert.Equal(4, Prompts(output));
        }

        [Fact]
        public void BatchSavesMp3AndExits()
        {
            // The URL comes as an argument, so no prompt appears, and the mp3 answer sets the
            // extension.
            var (code, output) = Run("y\nmp3\n", "https://youtu.be/a1");

            Assert.Equal(0, code);
            Assert.Equal(new byte[] { 0, 1, 2 }, Saved("Live_Now.mp3"));
            Assert.Equal(0, Prompts(output));
        }

        [Fact]
        public void HelpAndInfoAskForUrlAgain()
        {
            var (code, output) = Run("-help\n-info\n-exit\n");

            Assert.Equal(0, code);
            Assert.Contains("-exit: Exits the program", output);
            Assert.Equal(2, Regex.Matches(output, "Made by: meldatix").Count);
            // -help and -info each lead to one more prompt before -exit, giving three.
            Assert.Equal(3, Prompts(output));
            Assert.DoesNotContain("Getting video details for: -", output);
        }
    }
}
