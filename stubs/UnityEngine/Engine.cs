// Stand-in of the Unity engine's Time, Random, SystemInfo and PlayerPrefs for this project: only
// what the game's scripts call, answered from this machine and this process.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        static readonly Stopwatch levelClock = Stopwatch.StartNew();

        /// <summary>
        /// Real seconds since the level (the player) started.
        /// </summary>
        public static float timeSinceLevelLoad
        {
            get { return (float)levelClock.Elapsed.TotalSeconds; }
        }
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();

        /// <summary>
        /// A float from min to max, both included.
        /// </summary>
        public static float Range(float min, float max)
        {
            lock (random)
            {
                return min + (float)random.NextDouble() * (max - min);
            }
        }
    }

    /// <summary>
    /// This machine's system; there is no graphics device.
    /// </summary>
    public static class SystemInfo
    {
        public static string graphicsDeviceName
        {
            get { return string.Empty; }
        }

        public static int graphicsMemorySize
        {
            get { return 0; }
        }

        public static int supportedRenderTargetCount
        {
            get { return 0; }
        }

        public static string operatingSystem
        {
            get { return Environment.OSVersion.ToString(); }
        }

        public static int processorCount
        {
            get { return Environment.ProcessorCount; }
        }

        public static string processorType
        {
            get { return ReadProcValue("/proc/cpuinfo", "model name") ?? System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString(); }
        }

        /// <summary>
        /// Memory in MB, from the kernel's "MemTotal: N kB".
        /// </summary>
        public static int systemMemorySize
        {
            get
            {
                string total = ReadProcValue("/proc/meminfo", "MemTotal");
                return (total == null) ? 0 : (int)(long.Parse(total.Split(' ')[0]) / 1024);
            }
        }

        static string ReadProcValue(string path, string name)
        {
            if (!File.Exists(path))
            {
                return null;
            }
            string line = File.ReadLines(path).FirstOrDefault(l => l.StartsWith(name));
            return (line == null) ? null : line.Substring(line.IndexOf(':') + 1).Trim();
        }
    }

    /// <summary>
    /// Player preferences, kept in memory for the process.
    /// </summary>
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public static string GetString(string key)
        {
            string value;
            lock (values)
            {
                return values.TryGetValue(key, out value) ? value : string.Empty;
            }
        }

        public static void SetString(string key, string value)
        {
            lock (values)
            {
                values[key] = value;
            }
        }

        public static void DeleteKey(string key)
        {
            lock (values)
            {
                values.Remove(key);
            }
        }
    }
}
