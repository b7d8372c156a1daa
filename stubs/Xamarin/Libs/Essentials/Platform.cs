// Stand-in for Xamarin.Essentials (Platform, FileSystem, DeviceInfo, AppInfo, MainThread): the device's
// identity and folders, answered from this machine, fixed by the start's settings through Platform.Init.
using System;
using System.IO;
using System.Reflection;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    /// <summary>
    /// What the Android head's MainActivity hands to Essentials. Here: the app's data folder and the phone's identity,
    /// taken from the start's settings; whatever is not given comes from this machine.
    /// </summary>
    public static class Platform
    {
        internal static string DataFolder;
        internal static string Package;
        internal static string DeviceName;
        internal static string DeviceManufacturer;

        /// <summary>
        /// Unlike the Android Platform.Init(Activity, Bundle) of Xamarin.Essentials, this takes
        /// folder and identity as strings, and a null argument keeps the earlier value.
        /// </summary>
        public static void Init(string dataFolder = null, string packageName = null, string deviceName = null, string manufacturer = null)
        {
            DataFolder = dataFolder ?? DataFolder;
            Package = packageName ?? Package;
            DeviceName = deviceName ?? DeviceName;
            DeviceManufacturer = manufacturer ?? DeviceManufacturer;
        }

        internal static Assembly AppAssembly => Assembly.GetEntryAssembly() ?? typeof(Platform).Assembly;

        internal static string Root
        {
            get
            {
                var root = DataFolder;
                if (string.IsNullOrEmpty(root))
                    root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
                        AppInfo.PackageName);
                Directory.CreateDirectory(root);
                return root;
            }
        }
    }

    public static class FileSystem
    {
        /// <summary>The app's cache folder (Android: /data/data/&lt;package&gt;/cache).</summary>
        public static string CacheDirectory => Folder("cache");

        static string Folder(string name)
        {
            var path = Path.Combine(Platform.Root, name);
            Directory.CreateDirectory(path);
            return path;
        }
    }

    public static class AppInfo
    {
        public static string PackageName => Platform.Package ?? Platform.AppAssembly.GetName().Name;
    }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string _name;
        DevicePlatform(string name) { _name = name; }

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public static DevicePlatform Create(string devicePlatform) => new DevicePlatform(devicePlatform);
        public bool Equals(DevicePlatform other) => string.Equals(_name, other._name);
        public override bool Equals(object obj) => obj is DevicePlatform p && Equals(p);
        public override int GetHashCode() => _name?.GetHashCode() ?? 0;
        public override string ToString() => _name ?? string.Empty;
        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);
        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }

    public static class DeviceInfo
    {
        /// <summary>The phone plays Android, as Device.RuntimePlatform says.</summary>
        public static DevicePlatform Platform => DevicePlatform.Create(Device.RuntimePlatform);
        public static string Name => Essentials.Platform.DeviceName ?? Environment.MachineName;
        /// <summary>
        /// Without a manufacturer from Init, this reads the host's DMI vendor, or "unknown", not
        /// the phone's build manufacturer.
        /// </summary>
        public static string Manufacturer => Essentials.Platform.DeviceManufacturer ?? MachineVendor();
        /// <summary>
        /// Gives the host operating system's version, not the Android version that
        /// Xamarin.Essentials reports.
        /// </summary>
        public static string VersionString => Environment.OSVersion.Version.ToString();

        static string MachineVendor()
        {
            try
            {
                var vendor = File.Exists("/sys/class/dmi/id/sys_vendor") ? File.ReadAllText("/sys/class/dmi/id/sys_vendor").Trim() : null;
                return string.IsNullOrEmpty(vendor) ? "unknown" : vendor;
            }
            catch (Exception) { return "unknown"; }
        }
    }

    public static class MainThread
    {
        public static bool IsMainThread => !Device.IsInvokeRequired;
    }
}
