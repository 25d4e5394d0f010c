using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace RadioXoverNav.Tests
{
    /// <summary>
    /// Runs the driver's start, as the shell starts it, in a folder of its own with the car file the
    /// README ships (changed as a test asks), types the commands and keeps what it printed.
    /// </summary>
    internal sealed class Start
    {
        static readonly string Built = Path.GetDirectoryName(typeof(Start).Assembly.Location) + Path.DirectorySeparatorChar;

        internal readonly string Folder = global::RadioXoverNav.Tests.Car.Folder + "start-" + Guid.NewGuid().ToString("N") + Path.DirectorySeparatorChar;
        internal string[] Car = File.ReadAllLines(Built + "car.txt");
        internal string[] Output = new string[0];
        internal string Log = string.Empty;

        internal Start()
        {
            Directory.CreateDirectory(Folder);
            foreach (string file in Directory.GetFiles(Built))
                File.Copy(file, Folder + Path.GetFileName(file));
        }

        /// <summary>Replaces the car file's line that starts with the same key, or adds it.</summary>
        internal Start With(string line)
        {
            string key = line.Split(' ')[0];
            Car = Car.Where(l => l.Split(' ')[0] != key).Concat(new[] { line }).ToArray();
            return this;
        }

        internal Start Run(params string[] commands)
        {
            File.WriteAllLines(Folder + "car.txt", Car);
            ProcessStartInfo info = new ProcessStartInfo("mono", "RadioXoverNavStart.exe")
            {
                WorkingDirectory = Folder,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            info.EnvironmentVariables["AUTOMOTIVE_CAR_FILE"] = Folder + "car.txt";
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(info))
            {
                var output = process.StandardOutput.ReadToEndAsync();
                var log = process.StandardError.ReadToEndAsync();
                foreach (string command in commands)
                    process.StandardInput.WriteLine(command);
                process.StandardInput.Close();
                bool exited = process.WaitForExit(60000);
                if (!exited)
                    process.Kill();
                Output = output.Result.Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
                Log = log.Result;
                Assert.True(exited, "the start did not end:\n" + output.Result);
            }
            return this;
        }

        /// <summary>The lines printed after the line that echoes the command, up to the next command.</summary>
        internal string[] After(string command)
        {
            int at = Array.IndexOf(Output, "> " + command);
            Assert.True(at >= 0, "no command " + command + " in:\n" + string.Join("\n", Output));
            return Output.Skip(at + 1).TakeWhile(l => !l.StartsWith("> ")).Where(l => l.Length > 0).ToArray();
        }

        /// <summary>
        /// What the car's threads printed for the command before this one (a wait, most often):
        /// the lines after both, less the bus's echo of a typed CAN write.
        /// </summary>
        internal string[] Around(string command)
        {
            int at = Array.IndexOf(Output, "> " + command);
            Assert.True(at > 0, "no command " + command + " in:\n" + string.Join("\n", Output));
            int previous = Array.FindLastIndex(Output, at - 1, l => l.StartsWith("> "));
            string echo = Output[previous].StartsWith("> can ") ? "[can] " + Output[previous].Substring(6) : null;
            return Output.Skip(previous + 1).Take(at - previous - 1).Where(l => l.Length > 0 && l != echo).Concat(After(command)).ToArray();
        }

        /// <summary>Saves a phone's settings file as the driver would have left it.</summary>
        internal Start Saved(string address, string settings = "<cUserSettingsValue><bPrivacyIsEnalbed>true</bPrivacyIsEnalbed></cUserSettingsValue>")
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile(address)));
            File.WriteAllText(SettingsFile(address), settings);
            return this;
        }

        internal string SettingsFile(string address)
        {
            return Folder + "RXN_userSettings" + Path.DirectorySeparatorChar + address + ".xml";
        }
    }
}
