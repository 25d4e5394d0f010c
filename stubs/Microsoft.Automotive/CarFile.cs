// Part of the stand-ins: reads what the car's devices hold from the plain text file named by the
// AUTOMOTIVE_CAR_FILE environment variable, afresh on every question, so that a run can change it.
// One entry a line: a key, then its values; '#' starts a comment; a value may be quoted.
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Automotive
{
    internal static class CarFile
    {
        internal const string Variable = "AUTOMOTIVE_CAR_FILE";

        /// <summary>The values of the first line with this key, or null when there is none.</summary>
        internal static string Value(string key)
        {
            string path = Environment.GetEnvironmentVariable(Variable);
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return null;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line[0] == '#')
                    continue;
                int space = line.IndexOf(' ');
                string name = space < 0 ? line : line.Substring(0, space);
                if (name != key)
                    continue;
                string value = space < 0 ? string.Empty : line.Substring(space + 1).Trim();
                if (value.Length >= 2 && value[0] == '"' && value[value.Length - 1] == '"')
                    value = value.Substring(1, value.Length - 2);
                return value;
            }
            return null;
        }
    }
}
