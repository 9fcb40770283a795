/*
 * Checks the licensing library's machine description, its hardware-id hash, its system summary and
 * its device lookup against what the Linux host exposes under /sys and /proc. The XML from
 * GetMachineIdentification feeds the same element and attribute names that GenerateUdid.Generate
 * reads. Expected values come either from the host or from fixed inputs traced by hand.
 */
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Dev.Base;
using telneno.Licensing;
using Xunit;

public class LicensingTests {

    [Fact]
    public void GetMachineIdentification_DescribesThisMachine() {
        XElement oIdentification = XElement.Parse(MachineIdentification.GetMachineIdentification());

        Assert.Matches(@"^S-1-5-21-\d+-\d+-\d+$", oIdentification.Element("Windows").Attribute("Sid").Value);
        Assert.NotEmpty(oIdentification.Element("HardDisk").Attribute("Serial").Value);
        // Only interfaces with a "device" subdirectory count, so loopback and other virtual
        // interfaces are left out; addresses are upper-cased to match the library's form.
        var cMacs = Directory.GetDirectories("/sys/class/net").Where(s => Directory.Exists(Path.Combine(s, "device")))
            .Select(s => File.ReadAllText(Path.Combine(s, "address")).Trim().ToUpperInvariant()).ToList();
        Assert.Equal(cMacs.OrderBy(s => s), oIdentification.Element("Network").Elements("Adapter").Select(o => o.Attribute("MacAddress").Value).OrderBy(s => s));
        // Without a given log file the TELNENO element is left out entirely.
        Assert.Null(oIdentification.Element("TELNENO"));

        string sLog = Path.GetTempFileName();
        var cGiven = new List<HardwareIdentifier.NetworkAdapterHardware> { new HardwareIdentifier.NetworkAdapterHardware { m_sVendorId = "8086", m_sDeviceId = "15B8", m_sMacAddress = "AA-BB-CC-DD-EE-FF" } };
        // Passing adapters replaces the host's network list, and passing a log file adds the
        // TELNENO element.
        oIdentification = XElement.Parse(MachineIdentification.GetMachineIdentification(cGiven, sLog));
        Assert.Equal("AA-BB-CC-DD-EE-FF", oIdentification.Element("Network").Element("Adapter").Attribute("MacAddress").Value);
        // The install date is the log file's creation time in UTC, to the second, with a trailing
        // Z.
        Assert.Equal(File.GetCreationTimeUtc(sLog).ToString("yyyy-MM-ddTHH:mm:ssZ"), oIdentification.Element("TELNENO").Attribute("InstallDate").Value);
    }

    [Fact]
    public void Generate_HashesTheFieldsInTheirFixedOrder() {
        const string XML =
            "<Identification><Windows Sid=\"S-1-5-21-1-2-3\" /><HardDisk Serial=\"AB-12\" />" +
            "<Network><Adapter VendorId=\"8086\" ProductId=\"15B8\" MacAddress=\"00:1A:2B:3C:4D:5E\" />" +
            "<Adapter VendorId=\"10EC\" ProductId=\"8168\" MacAddress=\"AA-BB-CC-DD-EE-FF\" /></Network>" +
            "<TELNENO InstallDate=\"2020-01-01T00:00:00Z\" /></Identification>";
        // Software id, disk serial, then the adapters sorted by vendor: all vendors, all products,
        // all MAC addresses, with every '-' and ':' removed.
        string sExpected = Sha1("S1521123" + "AB12" + "10EC8086" + "816815B8" + "AABBCCDDEEFF001A2B3C4D5E");

        string sId = GenerateUdid.Generate(XML);

        Assert.Matches("^[0-9A-F]{40}$", sId);
        Assert.Equal(sExpected, sId);
        // Moves the 8086 adapter after the 10EC one and drops the TELNENO element, so the same
        // hash at 46 shows that input adapter order and install date leave the id unchanged.
        string sReordered = XML.Replace("<Adapter VendorId=\"8086\" ProductId=\"15B8\" MacAddress=\"00:1A:2B:3C:4D:5E\" />", "")
            .Replace("</Network>", "<Adapter VendorId=\"8086\" ProductId=\"15B8\" MacAddress=\"00:1A:2B:3C:4D:5E\" /></Network>").Replace("<TELNENO InstallDate=\"2020-01-01T00:00:00Z\" />", "");
        Assert.Equal(sExpected, GenerateUdid.Generate(sReordered));
        // A Windows element missing from the identification surfaces as a NullReferenceException,
        // not a handled error.
        Assert.Throws<NullReferenceException>(() => GenerateUdid.Generate("<Identification><HardDisk /></Identification>"));
    }

    private static string Sha1(string sText) {
        using (var oSha1 = SHA1.Create()) {
            // BitConverter yields uppercase pairs joined by '-', and stripping them leaves 40 hex
            // digits, the form asserted at 42.
            return BitConverter.ToString(oSha1.ComputeHash(Encoding.UTF8.GetBytes(sText.Replace("-", "").Replace(":", "")))).Replace("-", "");
        }
    }

    [Fact]
    public void GetAdditionalData_DescribesTheSystemAndItsHardware() {
        XElement oData = XElement.Parse(MachineIdentification.GetAdditionalData());

        XElement oWindows = oData.Element("Windows");
        Assert.Equal(Environment.MachineName, oWindows.Attribute("ComputerName").Value);
        // The version is the kernel release string, trimmed of its newline.
        Assert.Equal(File.ReadAllText("/proc/sys/kernel/osrelease").Trim(), oWindows.Attribute("Version").Value);
        Assert.Equal("64-bit", oWindows.Attribute("Architecture").Value);
        // Memory is whole or decimal gigabytes, e.g. "15.5 GB".
        Assert.Matches(@"^\d+(\.\d+)? GB$", oData.Element("Hardware").Attribute("Memory").Value);
        Assert.NotNull(oData.Element("GraphicsAdapters"));
        Assert.NotNull(oData.Element("SoundsAdapters"));
    }

    [Fact]
    public void GetConnectedDevices_ListsTheDevicesWhoseIdStartsWithTheGivenOne() {
        // When the PCI directory is absent the expected count is 0, matching an empty result.
        int nPciDevices = Directory.Exists("/sys/bus/pci/devices") ? Directory.GetDirectories("/sys/bus/pci/devices").Length : 0;

        Assert.Equal(nPciDevices, DeviceEnumeration.GetConnectedDevices(@"PCI\VEN_").Count);
        Assert.Empty(DeviceEnumeration.GetConnectedDevices(@"USB\VID_FFFF&PID_FFFF"));
        // The same prefix in lower case matches nothing, so the prefix match is case-sensitive.
        Assert.Empty(DeviceEnumeration.GetConnectedDevices(@"pci\ven_"));
    }
}
