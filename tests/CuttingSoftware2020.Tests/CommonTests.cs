/*
 * xUnit tests for the static helpers in Common: settings lookups and tool paths, the local IP
 * address, ffmpeg runs, a push to the streaming server, and ending processes by name. Each test
 * that writes files does so in its own temp folder. The process tests need /bin/sleep, ffmpeg and
 * ffprobe on the machine. The push test starts the server, retries pushes until one exits with
 * code 0, waits for the server to exit, and then probes its recording.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using CuttingSoftware2020.Class;
using Xunit;

namespace CuttingSoftware2020.Tests
{
    public class CommonTests
    {
        /// <summary>
        /// The GUID in "N" format gives each call a separate folder, so tests don't collide.
        /// Folders are never deleted.
        /// </summary>
        static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        static Process StartCopyOfSleep(string name)
        {
            string exe = Path.Combine(NewFolder(), name);
            // Copying sleep under a new file name lets the test find and end this process by a
            // name no other process uses.
            File.Copy("/bin/sleep", exe);
            Process process = Process.Start(exe, "60");
            // Polls up to 100 times, 50 ms apart (about 5 seconds), until the process is visible
            // by name. It returns even if the process never shows up.
            for (int i = 0; i < 100 && Process.GetProcessesByName(name).Length == 0; i++)
            {
                Thread.Sleep(50);
            }
            return process;
        }

        [Fact]
        public void SettingsGiveTheValueOrNullAndToolPathsUnderTheExeFolder()
        {
            Assert.Equal("/ffmpeg", Common.getConfig("FFMPEGPATH"));
            Assert.Null(Common.getConfig("NOSUCHKEY"));
            Assert.True(File.Exists(Common.getAbPath("FFMPEGPATH")));
            Assert.True(File.Exists(Common.getAbPath("DARWIN")));
        }

        [Fact]
        public void IpAddressIsAnIpAddress()
        {
            Assert.True(IPAddress.TryParse(Common.GetIpAddress(), out _));
        }

        [Fact]
        public void TranscodeWritesTheFileBeforeReturning()
        {
            string output = Path.Combine(NewFolder(), "out.mp4");
            Common.RunFFMPEGTask("-nostdin -f lavfi -i testsrc=duration=1 " + output);
            Assert.True(new FileInfo(output).Length > 0);
        }

        [Fact]
        public void GpuCheckReusesTheSharedProcessAndWaits()
        {
            string output = Path.Combine(NewFolder(), "frame.png");
            // Two calls in a row exercise reuse of the shared process. The output file existing
            // right after the second call returns shows that the call waits for ffmpeg.
            Common.RunCheckGpuTask("-nostdin -hwaccels");
            Common.RunCheckGpuTask("-nostdin -f lavfi -i testsrc -frames:v 1 " + output);
            Assert.True(File.Exists(output));
        }

        [Fact]
        public void ScreenPushIsRecordedByTheServer()
        {
            string recording = Path.Combine(Path.GetTempPath(), "EasyDarwin.mkv");
            File.Delete(recording);
            Common.RunEasyDArwin();
            // Up to 50 tries, 200 ms apart, give the server time to start listening. The loop
            // stops at the first push that exits with code 0.
            for (int tries = 0; tries < 50; tries++)
            {
                Thread.Sleep(200);
                Common.RunDarwinPushTask("-nostdin -re -f lavfi -i testsrc=duration=1 -f rtsp rtsp://127.0.0.1:554/live");
                Common.EasyDArwinPush.WaitForExit();
                if (Common.EasyDArwinPush.ExitCode == 0)
                {
                    break;
                }
            }
            // The server must exit by itself within 10 seconds, after which its recording is read.
            Assert.True(Common.EasyDArwin.WaitForExit(10000));
            Process probe = Process.Start(new ProcessStartInfo("ffprobe", "-v error -show_entries stream=codec_type -of csv=p=0 " + recording)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // ffprobe prints one codec type per stream, so exactly "video" means a single video
            // stream was recorded.
            Assert.Equal("video", probe.StandardOutput.ReadToEnd().Trim());
        }

        [Fact]
        public void KillJobsEndProcessesByName()
        {
            Process closed = StartCopyOfSleep("cs2020close");
            Process killed = StartCopyOfSleep("cs2020kill");
            // Each helper gets its own process, and each process must end within 5 seconds.
            Common.KillProcess("cs2020close");
            Common.killProcessByName("cs2020kill");
            Assert.True(closed.WaitForExit(5000));
            Assert.True(killed.WaitForExit(5000));
        }
    }
}
