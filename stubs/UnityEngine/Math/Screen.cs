// Stand-in for Unity's UnityEngine.Screen, SleepTimeout, SystemInfo and RuntimePlatform: the display size the host sets and the real machine's details.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    /// <summary>The game's screen: 1280x720 until the host sets another size.</summary>
    public static class Screen
    {
        private static int screenWidth = 1280;
        private static int screenHeight = 720;

        /// <summary>Width in pixels; the host may set it (Unity's own is read-only).</summary>
        public static int width
        {
            get { return screenWidth; }
            set { screenWidth = value; }
        }

        /// <summary>Height in pixels; the host may set it (Unity's own is read-only).</summary>
        public static int height
        {
            get { return screenHeight; }
            set { screenHeight = value; }
        }

        public static float dpi { get; set; } = 96f;

        /// <summary>SleepTimeout.NeverSleep, SleepTimeout.SystemSetting or a number of seconds; kept, nothing sleeps.</summary>
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            screenWidth = width;
            screenHeight = height;
        }
    }

    /// <summary>The machine the program runs on.</summary>
    public static class SystemInfo
    {
        /// <summary>The hardware model where the system tells it (Linux DMI), else the machine name.</summary>
        public static string deviceModel
        {
            get
            {
                string product = ReadFirstLine("/sys/class/dmi/id/product_name");
                return string.IsNullOrEmpty(product) ? Environment.MachineName : product;
            }
        }

        public static string deviceName { get { return Environment.MachineName; } }

        /// <summary>The operating system's description, e.g. "Linux 6.1.0 ..." or "Microsoft Windows 10.0.19045".</summary>
        public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }

        /// <summary>A stable id for this machine and user: a hash of the machine id (or name) and the user name.</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                string machine = ReadFirstLine("/etc/machine-id");
                string source = (string.IsNullOrEmpty(machine) ? Environment.MachineName : machine) + "/" + Environment.UserName;
                using (SHA1 sha = SHA1.Create())
                {
                    byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(source));
                    StringBuilder text = new StringBuilder(hash.Length * 2);
                    foreach (byte b in hash)
                    {
                        text.Append(b.ToString("x2"));
                    }
                    return text.ToString();
                }
            }
        }

        private static string ReadFirstLine(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    string[] lines = File.ReadAllLines(path);
                    return lines.Length > 0 ? lines[0].Trim() : null;
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            return null;
        }
    }
}
