// STAND-IN for WMI (System.Management), which neither Mono nor .NET offers outside Windows. It
// answers the WQL queries that the suite makes, "SELECT * | p1, p2 FROM Win32_Class [WHERE p = v
// [AND ...]]", from this machine (/etc, /proc, /sys). A property the machine does not have is
// null; a property that was not selected, or an unknown class, throws ManagementException.
using System.Collections;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace System.Management;

public class ManagementException : Exception {
    public ManagementException(string sMessage) : base(sMessage) { }
}

public class ManagementBaseObject {
    private readonly IDictionary<string, object> m_cProperties;

    internal ManagementBaseObject(IDictionary<string, object> cProperties) {
        m_cProperties = cProperties;
    }

    public object this[string sPropertyName] => GetPropertyValue(sPropertyName);

    public object GetPropertyValue(string sPropertyName) {
        if (!m_cProperties.TryGetValue(sPropertyName, out object oValue)) { throw new ManagementException("Not found"); }
        return oValue;
    }
}

public class ManagementObject : ManagementBaseObject {
    internal ManagementObject(IDictionary<string, object> cProperties) : base(cProperties) { }
}

public class ManagementObjectCollection : IEnumerable<ManagementBaseObject>, IDisposable {
    private readonly List<ManagementBaseObject> m_cObjects;

    internal ManagementObjectCollection(List<ManagementBaseObject> cObjects) {
        m_cObjects = cObjects;
    }

    public IEnumerator<ManagementBaseObject> GetEnumerator() => m_cObjects.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    public void Dispose() { }
}

public class ManagementObjectSearcher : IDisposable {
    private readonly string m_sQuery;

    public ManagementObjectSearcher(string sQuery) : this(@"root\CIMV2", sQuery) { }

    /// <summary>
    /// The scope is ignored here, unlike System.Management, which connects to the WMI namespace it
    /// names; every query is answered from Machine whatever scope is passed.
    /// </summary>
    public ManagementObjectSearcher(string sScope, string sQuery) {
        m_sQuery = sQuery;
    }

    public ManagementObjectCollection Get() {
        Match oQuery = Regex.Match(m_sQuery, @"^\s*SELECT\s+(.+?)\s+FROM\s+(\w+)(?:\s+WHERE\s+(.+?))?\s*$", RegexOptions.IgnoreCase);
        if (!oQuery.Success) { throw new ManagementException("Invalid query"); }
        if (!Machine.Classes.TryGetValue(oQuery.Groups[2].Value, out Func<IEnumerable<Dictionary<string, object>>> fRows)) {
            throw new ManagementException("Invalid class");
        }

        string[] aSelected = oQuery.Groups[1].Value.Trim() == "*" ? null : oQuery.Groups[1].Value.Split(',').Select(s => s.Trim()).ToArray();
        // Only "p = v" conditions joined by AND are understood; a condition in any other form
        // fails its match, so the query returns no rows instead of being evaluated as real WQL
        // would be.
        var cConditions = oQuery.Groups[3].Success
            ? Regex.Split(oQuery.Groups[3].Value, @"\s+AND\s+", RegexOptions.IgnoreCase).Select(s => Regex.Match(s, @"^\s*(\w+)\s*=\s*'?([^']*?)'?\s*$")).ToList()
            : new List<Match>();

        var cObjects = new List<ManagementBaseObject>();
        foreach (var cRow in fRows()) {
            if (cConditions.All(o => o.Success && cRow.TryGetValue(o.Groups[1].Value, out object oValue) && string.Equals(Convert.ToString(oValue, CultureInfo.InvariantCulture), o.Groups[2].Value, StringComparison.OrdinalIgnoreCase))) {
                var cProperties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                foreach (var oPair in cRow.Where(o => aSelected == null || aSelected.Contains(o.Key, StringComparer.OrdinalIgnoreCase))) {
                    cProperties[oPair.Key] = oPair.Value;
                }
                cObjects.Add(new ManagementObject(cProperties));
            }
        }
        return new ManagementObjectCollection(cObjects);
    }

    public void Dispose() { }
}

/// <summary>
/// The WMI classes that the suite queries, each read from this machine when queried.
/// </summary>
internal static class Machine {

    public static readonly Dictionary<string, Func<IEnumerable<Dictionary<string, object>>>> Classes = new Dictionary<string, Func<IEnumerable<Dictionary<string, object>>>>(StringComparer.OrdinalIgnoreCase) {
        ["Win32_OperatingSystem"] = OperatingSystem,
        ["Win32_BIOS"] = () => new[] { Row("SerialNumber", Read("/sys/class/dmi/id/product_serial")) },
        ["Win32_ComputerSystem"] = () => new[] { Row("Manufacturer", Read("/sys/class/dmi/id/sys_vendor"), "Model", Read("/sys/class/dmi/id/product_name")) },
        ["Win32_UserAccount"] = UserAccounts,
        ["Win32_LogicalDisk"] = LogicalDisks,
        ["Win32_NetworkAdapter"] = NetworkAdapters,
        ["Win32_PnPEntity"] = PnpEntities,
        ["Win32_VideoController"] = VideoControllers,
        ["Win32_SoundDevice"] = SoundDevices,
    };

    private static Dictionary<string, object> Row(params object[] aNameValues) {
        var cRow = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        for (int i = 0; i < aNameValues.Length; i += 2) { cRow[(string)aNameValues[i]] = aNameValues[i + 1]; }
        return cRow;
    }

    private static string Read(string sPath) {
        try {
            string sValue = File.ReadAllText(sPath).Trim();
            return sValue.Length > 0 ? sValue : null;
        } catch (Exception) {
            return null;
        }
    }

    private static IEnumerable<string> Entries(string sFolder) {
        return Directory.Exists(sFolder) ? Directory.GetFileSystemEntries(sFolder).OrderBy(s => s, StringComparer.Ordinal) : Enumerable.Empty<string>();
    }

    /// <summary>"0x1af4" becomes "1AF4".</summary>
    private static string Hex(string sValue) => sValue?.Replace("0x", "").ToUpperInvariant();

    private static IEnumerable<Dictionary<string, object>> OperatingSystem() {
        Match oName = Regex.Match(Read("/etc/os-release") ?? "", "^PRETTY_NAME=\"?([^\"\n]*)", RegexOptions.Multiline);
        Match oMemory = Regex.Match(Read("/proc/meminfo") ?? "", @"^MemTotal:\s+(\d+) kB", RegexOptions.Multiline);
        // SystemDrive is "/" here, where Windows gives a drive letter such as "C:".
        yield return Row(
            "Caption", oName.Success ? oName.Groups[1].Value : null,
            "Version", Read("/proc/sys/kernel/osrelease"),
            "OSArchitecture", Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit",
            "TotalVisibleMemorySize", oMemory.Success ? ulong.Parse(oMemory.Groups[1].Value) : (ulong?)null,
            "SystemDrive", "/");
    }

    /// <summary>
    /// Local accounts of /etc/passwd. The machine part of their SIDs comes from /etc/machine-id,
    /// the account part from the user id.
    /// </summary>
    private static IEnumerable<Dictionary<string, object>> UserAccounts() {
        string sMachineId = Read("/etc/machine-id");
        if (sMachineId == null || sMachineId.Length < 24) { yield break; }
        string sMachineSid = "S-1-5-21-" + string.Join("-", new[] { 0, 8, 16 }.Select(n => uint.Parse(sMachineId.Substring(n, 8), NumberStyles.HexNumber)));
        foreach (string sLine in (Read("/etc/passwd") ?? "").Split('\n')) {
            string[] aFields = sLine.Split(':');
            if (aFields.Length > 2 && uint.TryParse(aFields[2], out uint nUid)) {
                yield return Row("Name", aFields[0], "LocalAccount", true, "SID", sMachineSid + "-" + (1000 + (ulong)nUid));
            }
        }
    }

    /// <summary>
    /// Mounted block devices; the volume serial number is the file system id that statvfs gives
    /// for the mount point (for ext4, derived from the file system's UUID).
    /// </summary>
    private static IEnumerable<Dictionary<string, object>> LogicalDisks() {
        foreach (string sLine in (Read("/proc/mounts") ?? "").Split('\n')) {
            string[] aFields = sLine.Split(' ');
            if (aFields.Length > 1 && aFields[0].StartsWith("/dev/")) {
                // DeviceID is the mount point, where Windows gives a drive letter such as "C:".
                yield return Row("DeviceID", aFields[1], "VolumeSerialNumber", FileSystemId(aFields[1]));
            }
        }
    }

    [DllImport("libc", SetLastError = true)]
    private static extern int statvfs(string sPath, byte[] aStatvfs);

    /// <summary>f_fsid, the ninth 64-bit field of struct statvfs (x86_64 and arm64).</summary>
    private static string FileSystemId(string sMountPoint) {
        byte[] aStatvfs = new byte[256];
        // Offset 64 is eight 8-byte fields in; the serial comes out as 16 hex digits, where
        // Windows gives a volume serial of 8.
        return statvfs(sMountPoint, aStatvfs) == 0 ? BitConverter.ToUInt64(aStatvfs, 64).ToString("X16") : null;
    }

    private static IEnumerable<Dictionary<string, object>> NetworkAdapters() {
        foreach (string sInterface in Entries("/sys/class/net")) {
            string sDevice = Path.Combine(sInterface, "device");
            bool bPhysical = Directory.Exists(sDevice);
            string sMac = Read(Path.Combine(sInterface, "address"));
            yield return Row(
                "Name", Path.GetFileName(sInterface),
                "MACAddress", sMac?.ToUpperInvariant(),
                "PhysicalAdapter", bPhysical,
                "PNPDeviceID", bPhysical ? "PCI\\VEN_" + Hex(Read(Path.Combine(sDevice, "vendor"))) + "&DEV_" + Hex(Read(Path.Combine(sDevice, "device"))) + "\\" + Path.GetFileName(sInterface).ToUpperInvariant() : null);
        }
    }

    /// <summary>
    /// USB devices as USB\VID_v&amp;PID_p\serial and PCI devices as PCI\VEN_v&amp;DEV_d&amp;SUBSYS_sd\slot;
    /// the name is the device's product string, else its driver, else its slot.
    /// </summary>
    private static IEnumerable<Dictionary<string, object>> PnpEntities() {
        foreach (string sDevice in Entries("/sys/bus/usb/devices").Where(s => File.Exists(Path.Combine(s, "idVendor")))) {
            yield return Row(
                "DeviceID", "USB\\VID_" + Hex(Read(Path.Combine(sDevice, "idVendor"))) + "&PID_" + Hex(Read(Path.Combine(sDevice, "idProduct"))) + "\\" + (Read(Path.Combine(sDevice, "serial")) ?? Path.GetFileName(sDevice)),
                "Name", Read(Path.Combine(sDevice, "product")) ?? Driver(sDevice) ?? Path.GetFileName(sDevice));
        }
        foreach (string sDevice in Entries("/sys/bus/pci/devices")) {
            // Windows PCI ids also carry a revision (&REV_xx) and a longer instance path; here the
            // instance part is just the slot name.
            yield return Row(
                "DeviceID", "PCI\\VEN_" + Hex(Read(Path.Combine(sDevice, "vendor"))) + "&DEV_" + Hex(Read(Path.Combine(sDevice, "device"))) + "&SUBSYS_" + Hex(Read(Path.Combine(sDevice, "subsystem_device"))) + Hex(Read(Path.Combine(sDevice, "subsystem_vendor"))) + "\\" + Path.GetFileName(sDevice),
                "Name", Driver(sDevice) ?? Path.GetFileName(sDevice));
        }
    }

    private static string Driver(string sDevice) {
        Match oDriver = Regex.Match(Read(Path.Combine(sDevice, "uevent")) ?? "", "^DRIVER=(.+)$", RegexOptions.Multiline);
        return oDriver.Success ? oDriver.Groups[1].Value : null;
    }

    private static IEnumerable<Dictionary<string, object>> VideoControllers() {
        foreach (string sCard in Entries("/sys/class/drm").Where(s => Regex.IsMatch(Path.GetFileName(s), @"^card\d+$"))) {
            string sDevice = Path.Combine(sCard, "device");
            string sMode = Entries("/sys/class/drm").Where(s => Path.GetFileName(s).StartsWith(Path.GetFileName(sCard) + "-"))
                .Select(s => Read(Path.Combine(s, "modes"))?.Split('\n')[0]).FirstOrDefault(s => s != null);
            // VideoProcessor holds the PCI vendor and device ids joined by a colon, where Windows
            // gives the name of the graphics processor.
            yield return Row(
                "Name", Driver(sDevice) ?? Path.GetFileName(sCard),
                "VideoProcessor", Hex(Read(Path.Combine(sDevice, "vendor"))) + ":" + Hex(Read(Path.Combine(sDevice, "device"))),
                "VideoModeDescription", sMode);
        }
    }

    /// <summary>
    /// Sound cards of /proc/asound/cards: " 0 [PCH ]: HDA-Intel - HDA Intel PCH" gives the name
    /// "HDA Intel PCH" and the manufacturer "HDA-Intel" (its driver).
    /// </summary>
    private static IEnumerable<Dictionary<string, object>> SoundDevices() {
        foreach (Match oCard in Regex.Matches(Read("/proc/asound/cards") ?? "", @"^\s*\d+\s+\[[^\]]*\]:\s*(.+?)\s+-\s+(.+)$", RegexOptions.Multiline)) {
            yield return Row("Name", oCard.Groups[2].Value.Trim(), "Manufacturer", oCard.Groups[1].Value.Trim());
        }
    }
}
