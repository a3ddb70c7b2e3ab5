namespace NGenBeam.Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using Xunit;

    // Starts the built NGenBeam.exe under mono in a fresh folder, as a user does; ngen there is the
    // stand-in from stubs/, whose list of images is machine-wide, so these tests run one at a time.
    public class ProgramTests
    {
        private const string Banner = "ngen stand-in: records native images, compiles nothing";

        [Theory]
        [InlineData()]
        [InlineData("-x")]
        public void RemovesInstallsAndDisplaysInOrder(params string[] args)
        {
            string folder = NewToolFolder();
            File.WriteAllText(Path.Combine(folder, "NGenBeam.log"), "stale text\n");

            string[] log = Run(folder, args);

            Assert.DoesNotContain("stale text", log);
            Assert.StartsWith("NGenBeam - ", log[0]);
            Assert.Equal(
                new[] { ">> Uninstall ESBeamTool3.exe", ">> Uninstall ESGraphics3.dll", ">> Install ESBeamTool3.exe",
                        ">> Display ESBeamTool3", ">> Display ESGraphics3", ">> Display iccControls", ">> Display iccLibrary" },
                log.Where(line => line.StartsWith(">> ")));
            // Each step is followed by the stand-in's banner and the one line it prints.
            for (int i = 1; i < log.Length; i += 3)
            {
                Assert.StartsWith(">> ", log[i]);
                Assert.Equal(Banner, log[i + 1]);
            }
            Assert.Equal("Installed native image: ESBeamTool3", After(log, ">> Install ESBeamTool3.exe"));
            Assert.Equal("Native image: ESBeamTool3", After(log, ">> Display ESBeamTool3"));
            Assert.Equal("Error: ESGraphics3 is not installed", After(log, ">> Display ESGraphics3"));
        }

        [Fact]
        public void UpperCaseUSkipsTheInstall()
        {
            string folder = NewToolFolder();
            Run(folder);

            string[] log = Run(folder, "-U");

            Assert.DoesNotContain(">> Install ESBeamTool3.exe", log);
            Assert.Equal("Uninstalled native image: ESBeamTool3", After(log, ">> Uninstall ESBeamTool3.exe"));
            Assert.Equal("Error: ESBeamTool3 is not installed", After(log, ">> Display ESBeamTool3"));
        }

        private static string NewToolFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "ESBeamTool3.exe"), "");
            File.WriteAllText(Path.Combine(folder, "ESGraphics3.dll"), "");
            return folder;
        }

        // Runs the program and returns the non-empty lines of its log.
        private static string[] Run(string folder, params string[] args)
        {
            string output = AppContext.BaseDirectory;
            string configuration = new DirectoryInfo(output).Parent.Name;
            ProcessStartInfo start = new ProcessStartInfo("mono") { WorkingDirectory = folder, RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.GetFullPath(Path.Combine(output, "../../../../src/bin", configuration, "net48/NGenBeam.exe")));
            foreach (string arg in args)
            {
                start.ArgumentList.Add(arg);
            }
            using (Process program = Process.Start(start))
            {
                program.StandardOutput.ReadToEnd();
                program.WaitForExit();
                Assert.Equal(0, program.ExitCode);
            }
            return File.ReadAllLines(Path.Combine(folder, "NGenBeam.log")).Where(line => line.Trim().Length > 0).ToArray();
        }

        // The line that the stand-in printed for a step, after its banner.
        private static string After(string[] log, string step)
        {
            return log[Array.IndexOf(log, step) + 2];
        }
    }
}
