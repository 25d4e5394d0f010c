using System;
using System.IO;
using System.Runtime.InteropServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RadioXoverNav.Tests
{
    /// <summary>Every test runs in this collection, one at a time; its fixture removes the tests' folder at the end.</summary>
    [CollectionDefinition("Car")]
    public class CarCollection : ICollectionFixture<CarCollection>, IDisposable
    {
        public void Dispose()
        {
            if (Directory.Exists(Car.Folder))
                Directory.Delete(Car.Folder, true);
        }
    }

    /// <summary>Writes the stand-ins' text file for one test and points AUTOMOTIVE_CAR_FILE at it.</summary>
    internal static class Car
    {
        internal static readonly string Folder = Path.Combine(Path.GetTempPath(), "rxn-tests-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;

        internal static void Holds(params string[] lines)
        {
            Directory.CreateDirectory(Folder);
            string path = Folder + "car.txt";
            File.WriteAllLines(path, lines);
            Environment.SetEnvironmentVariable("AUTOMOTIVE_CAR_FILE", path);
            setenv("AUTOMOTIVE_CAR_FILE", path, 1);
        }

        /// <summary>The native stand-ins read the process environment, which Mono's own copy does not reach.</summary>
        [DllImport("libc")]
        static extern int setenv(string name, string value, int overwrite);

        internal static readonly string[] TwoPhones =
        {
            "device 00112233AABB 1 2025-03-14T09:26:53 00112233445566778899AABBCCDDEEFF Anna Phone",
            "device 0022446688CC 0 2024-11-02T18:05:00 0F1E2D3C4B5A69788796A5B4C3D2E1F0 Marco Tablet",
            "profile 00112233AABB 111F 3 1 5",
            "profile 00112233AABB 1105 9 0 0",
            "profile 0022446688CC 111F 2 0 4",
            "profile 0022446688CC 110B 1 1 0",
            "profile 0022446688CC 1112 7 0 0",
            "contact 3331234567 mobile Giulia Rossi",
            "contact 0612345678 home Luca Bianchi",
            "contact 0298765432 work Studio Verdi",
            "caps 1 1 1 0 1 0 2 1",
        };
    }
}
