// Stand-in for DeviceKit (the device's secure key store): not available here, so the game's scripts run on this plain version.
// The keys are kept in a file under the data root, one file per key name.
using System.IO;
using System.Text;
using UnityEngine;

namespace DeviceKit
{
    public static class App
    {
        private static string PathOf(string keyName)
        {
            var sb = new StringBuilder();
            foreach (char c in keyName ?? "")
            {
                sb.Append(char.IsLetterOrDigit(c) || c == '-' || c == '_' ? c : '_');
            }
            string dir = Path.Combine(Engine.DataRoot, "devicekit");
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, sb.ToString() + ".keys");
        }

        /// <summary>Reads the secret key and device ID kept under keyName; both null when none are kept.</summary>
        public static void GetAuthKeys(out string secretKey, out string deviceId, string keyName)
        {
            secretKey = null;
            deviceId = null;
            string path = PathOf(keyName);
            if (!File.Exists(path))
            {
                return;
            }
            string[] lines = File.ReadAllLines(path, Encoding.UTF8);
            if (lines.Length >= 2)
            {
                secretKey = lines[0];
                deviceId = lines[1];
            }
        }

        public static void SetAuthKeys(string secretKey, string deviceId, string keyName)
        {
            File.WriteAllLines(PathOf(keyName), new[] { secretKey ?? "", deviceId ?? "" }, Encoding.UTF8);
        }

        public static void DeleteAuthKeys(string keyName)
        {
            string path = PathOf(keyName);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
    }
}
