// Stands in for the WMI classes of the framework's System.Management, which Mono does not implement
// (every call throws NotImplementedException there). Only what DALVALIA.Licensing calls:
// new ManagementClass(name).GetInstances(), enumerating the ManagementObjectCollection and
// ManagementObject[property] for Win32_BaseBoard, Win32_BIOS and Win32_Processor.
// The values are read from this machine: /sys/class/dmi/id (SMBIOS), the ACPI table headers,
// /proc/cpuinfo and /dev/cpu/N/cpuid. A property the machine does not expose reads as null, as a
// WMI property without a value does.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace System.Management
{
    /// <summary>
    /// A WMI class; its instances describe the hardware of this machine.
    /// </summary>
    public class ManagementClass
    {
        private const string DmiPath = "/sys/class/dmi/id/";

        /// <summary>
        /// Name of the WMI class, e.g. Win32_BIOS
        /// </summary>
        public string ClassName { get; private set; }

        public ManagementClass(string path)
        {
            ClassName = path;
        }

        /// <summary>
        /// Returns the instances of the class; an unknown class has none.
        /// </summary>
        /// <returns></returns>
        public ManagementObjectCollection GetInstances()
        {
            var instances = new List<ManagementObject>();
            switch (ClassName.ToLowerInvariant())
            {
                case "win32_baseboard":
                    instances.Add(new ManagementObject(new Dictionary<string, object>
                    {
                        { "Name", "Base Board" },
                        { "Manufacturer", Dmi("board_vendor") },
                        { "SerialNumber", Dmi("board_serial") },
                    }));
                    break;
                case "win32_bios":
                    instances.Add(new ManagementObject(new Dictionary<string, object>
                    {
                        { "Manufacturer", Dmi("bios_vendor") },
                        { "SMBIOSBIOSVersion", Dmi("bios_version") },
                        { "ReleaseDate", DmiDate(Dmi("bios_date")) },
                        { "SerialNumber", Dmi("product_serial") },
                        { "Version", AcpiVersion() },
                    }));
                    break;
                case "win32_processor":
                    instances.AddRange(Processors());
                    break;
            }
            return new ManagementObjectCollection(instances);
        }

        /// <summary>
        /// Reads one SMBIOS value, or null if the machine does not expose it.
        /// </summary>
        private static string Dmi(string name)
        {
            try
            {
                string value = File.ReadAllText(DmiPath + name).Trim();
                return value.Length == 0 ? null : value;
            }
            catch { return null; }
        }

        /// <summary>
        /// SMBIOS date (MM/DD/YYYY) in the WMI datetime form.
        /// </summary>
        private static string DmiDate(string date)
        {
            DateTime parsed;
            if (date == null || !DateTime.TryParseExact(date, "MM/dd/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out parsed))
                return null;
            return parsed.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + "000000.000000+000";
        }

        /// <summary>
        /// BIOS version as WMI gives it: "OEMID - OEM revision" of the ACPI tables.
        /// </summary>
        private static string AcpiVersion()
        {
            try
            {
                byte[] header = new byte[36];
                using (var table = File.OpenRead("/sys/firmware/acpi/tables/FACP"))
                    if (table.Read(header, 0, header.Length) < header.Length) return null;
                string oemId = Encoding.ASCII.GetString(header, 10, 6).TrimEnd('\0');
                return $"{oemId} - {BitConverter.ToUInt32(header, 24):X}";
            }
            catch { return null; }
        }

        /// <summary>
        /// One instance per physical processor of /proc/cpuinfo.
        /// </summary>
        private static IEnumerable<ManagementObject> Processors()
        {
            var sockets = new List<ManagementObject>();
            var seen = new HashSet<string>();
            string[] blocks;
            try { blocks = File.ReadAllText("/proc/cpuinfo").Split(new[] { "\n\n" }, StringSplitOptions.RemoveEmptyEntries); }
            catch { return sockets; }
            foreach (string block in blocks)
            {
                var info = block.Split('\n').Where(l => l.Contains(':'))
                    .GroupBy(l => l.Substring(0, l.IndexOf(':')).Trim())
                    .ToDictionary(g => g.Key, g => g.First().Substring(g.First().IndexOf(':') + 1).Trim());
                string socket;
                info.TryGetValue("physical id", out socket);
                if (!seen.Add(socket ?? "0")) continue;
                string processor, name, vendor;
                info.TryGetValue("processor", out processor);
                info.TryGetValue("model name", out name);
                info.TryGetValue("vendor_id", out vendor);
                sockets.Add(new ManagementObject(new Dictionary<string, object>
                {
                    { "ProcessorId", CpuId(processor) },
                    { "Name", name },
                    { "Manufacturer", vendor },
                    { "MaxClockSpeed", MaxClockSpeed(processor) },
                }));
            }
            return sockets;
        }

        /// <summary>
        /// ProcessorId as WMI gives it: EDX and EAX of CPUID leaf 1, read from the cpuid device.
        /// </summary>
        private static string CpuId(string processor)
        {
            try
            {
                // The file offset picks the leaf: 32 bytes from the start are leaf 0, then leaf 1.
                byte[] regs = new byte[32];
                using (var cpuid = File.OpenRead($"/dev/cpu/{processor ?? "0"}/cpuid"))
                    if (cpuid.Read(regs, 0, regs.Length) < regs.Length) return null;
                return $"{BitConverter.ToUInt32(regs, 28):X8}{BitConverter.ToUInt32(regs, 16):X8}";
            }
            catch { return null; }
        }

        /// <summary>
        /// Highest clock in MHz, or null where the kernel does not tell it.
        /// </summary>
        private static object MaxClockSpeed(string processor)
        {
            try { return (uint)(long.Parse(File.ReadAllText($"/sys/devices/system/cpu/cpu{processor ?? "0"}/cpufreq/cpuinfo_max_freq").Trim()) / 1000); }
            catch { return null; }
        }
    }

    /// <summary>
    /// Instances of a WMI class
    /// </summary>
    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> instances;

        internal ManagementObjectCollection(List<ManagementObject> _instances)
        {
            instances = _instances;
        }

        public IEnumerator GetEnumerator() { return instances.GetEnumerator(); }
    }

    /// <summary>
    /// One WMI instance with its properties
    /// </summary>
    public class ManagementObject
    {
        private readonly Dictionary<string, object> properties;

        internal ManagementObject(Dictionary<string, object> _properties)
        {
            properties = _properties;
        }

        /// <summary>
        /// Value of a property, null if it has none on this machine.
        /// </summary>
        public object this[string propertyName]
        {
            get
            {
                object value;
                return properties.TryGetValue(propertyName, out value) ? value : null;
            }
        }
    }
}
