using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ObsaRio.Droid
{
    /// <summary>
    /// What the phone would know by itself, taken from the command line:
    /// <c>ObsaRio.Droid &lt;data folder&gt; [--device-id ID]</c> (the id may also be the second argument).
    /// Without an id, one is derived from the data folder, so the same folder is always the same phone.
    /// </summary>
    public class Settings
    {
        public const string Uso = "Uso: ObsaRio.Droid <pasta de dados> [--device-id ID]";

        /// <summary>The phone's storage: databases and app files live under it.</summary>
        public string DataFolder { get; }

        /// <summary>The phone's unique id (ISpecificPlatform.GetUniqueID).</summary>
        public string DeviceId { get; }

        public Settings(string pDataFolder, string pDeviceId = null)
        {
            if (string.IsNullOrWhiteSpace(pDataFolder))
                throw new ArgumentException(Uso, nameof(pDataFolder));

            DataFolder = Path.GetFullPath(pDataFolder);
            DeviceId = string.IsNullOrWhiteSpace(pDeviceId) ? DeriveDeviceId(DataFolder) : pDeviceId.Trim();
        }

        public static Settings FromArgs(string[] pArgs)
        {
            string dataFolder = null;
            string deviceId = null;

            for (int i = 0; i < pArgs.Length; i++)
            {
                string arg = pArgs[i];
                if (arg.StartsWith("--device-id=", StringComparison.Ordinal))
                    deviceId = arg.Substring("--device-id=".Length);
                else if (arg == "--device-id" && i + 1 < pArgs.Length)
                    deviceId = pArgs[++i];
                else if (arg.StartsWith("--", StringComparison.Ordinal))
                    throw new ArgumentException($"Opção desconhecida: {arg}. {Uso}");
                else if (dataFolder == null)
                    dataFolder = arg;
                else if (deviceId == null)
                    deviceId = arg;
                else
                    throw new ArgumentException($"Argumento a mais: {arg}. {Uso}");
            }

            return new Settings(dataFolder, deviceId);
        }

        private static string DeriveDeviceId(string pDataFolder)
        {
            using var sha = SHA256.Create();
            byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(pDataFolder));
            return Convert.ToHexString(hash, 0, 8).ToLowerInvariant();
        }
    }
}
