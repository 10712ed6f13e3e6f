/*
 * Launches the host through Program.Launch, one call per start, and checks what the returned
 * project prints: open or closed, then "startup devices -> bound instrument" for each document,
 * with "(edited)" on the one shown in the editor. Projects from earlier launches stay in
 * Program.HostManager, so their documents hold their devices in use until Reset closes them.
 */
using System;
using System.IO;
using NationalInstruments.Host;
using NationalInstruments.Restricted.Shell;
using NationalInstruments.Semiconductor.Specifications;
using NationalInstruments.Shell;
using Xunit;

namespace NationalInstruments.InteractivePXI.ProductDefinition.Tests;

/// <summary>
/// Launches of the host, which loads the plug-in. The dispatcher, preferences, pin map and
/// DISCOVERED_DEVICES belong to the process, so each test starts with every project closed and the
/// pin-site-aware view off.
/// </summary>
public class ProjectInitializationTests
{
    // Its connections name PXI1Slot4 (twice), PXI1Slot2 and PXI9Slot9.
    private static readonly string ExamplePinMap = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "example.pinmap");

    /// <summary>
    /// xUnit makes a new instance for every test, so Reset runs before each one.
    /// </summary>
    public ProjectInitializationTests() => Reset();

    [Fact]
    public void DeviceOptionOpensDocumentForThatDevice()
    {
        // When both options are given, --device is used and --preferredDevice is not; the next
        // line shows that --preferredDevice is used when it is given alone.
        Assert.Equal("open\n  PXI1Slot3 -> PXI1Slot3\n",
            Launch("PXI1Slot2,PXI1Slot3", "--preferredDevice", "PXI1Slot2", "--device", "PXI1Slot3").ToString());
        Assert.Equal("open\n  PXI1Slot2 -> PXI1Slot2\n", Launch("PXI1Slot2,PXI1Slot3", "--preferredDevice", "PXI1Slot2").ToString());
        // Nowhere1 is not among the discovered aliases, so it stays as the startup content but
        // binds to no instrument.
        Assert.Equal("open\n  Nowhere1 -> (none)\n", Launch("PXI1Slot2,PXI1Slot3", "--device", "Nowhere1").ToString());
    }

    [Fact]
    public void PinMapOpensDocumentsForItsDiscoveredDevicesNotInUse()
    {
        const string devices = "PXI1Slot2,PXI1Slot3,PXI1Slot4";
        // Of the pin map's PXI1Slot4, PXI1Slot2 and PXI9Slot9, only the first two are discovered,
        // and each gets one document. PXI1Slot4 gets only one even though the pin map names it
        // twice, and --device PXI1Slot3 is left out.
        Assert.Equal("open\n  PXI1Slot2 -> PXI1Slot2\n  PXI1Slot4 -> PXI1Slot4\n",
            Launch(devices, "--device", "PXI1Slot3", "--pinMap", ExamplePinMap).ToString());

        // Reset frees PXI1Slot4, but the next launch takes it again, so the pin-map launch after
        // it skips that device.
        Reset();
        Launch(devices, "--device", "PXI1Slot4");
        Assert.Equal("open\n  PXI1Slot2 -> PXI1Slot2\n", Launch(devices, "--pinMap", ExamplePinMap).ToString());
    }

    [Fact]
    public void InstrumentInUseIsShownAndNewProjectClosed()
    {
        // The pin map has no discovered device, while an instrument is in use.
        var inUse = Launch("PXI1Slot3", "--device", "PXI1Slot3");
        // None of the pin map's devices is discovered, so the new project ends closed, and the
        // earlier document bound to PXI1Slot3 becomes the edited one.
        Assert.Equal("closed\n", Launch("PXI1Slot3", "--pinMap", ExamplePinMap).ToString());
        Assert.Equal("open\n  PXI1Slot3 -> PXI1Slot3 (edited)\n", inUse.ToString());

        // Every discovered pin-map device is in use.
        Reset();
        // The first launch takes PXI1Slot4, the only discovered pin-map device, which leaves
        // nothing for the second launch.
        var first = Launch("PXI1Slot3,PXI1Slot4", "--pinMap", ExamplePinMap);
        Assert.Equal("closed\n", Launch("PXI1Slot3,PXI1Slot4", "--pinMap", ExamplePinMap).ToString());
        Assert.Equal("open\n  PXI1Slot4 -> PXI1Slot4 (edited)\n", first.ToString());
    }

    [Fact]
    public void InvalidPinMapOpensDocumentForFirstDiscoveredDevice()
    {
        var notXml = Path.GetTempFileName();
        File.WriteAllText(notXml, "not xml");
        // With the pin map invalid, the first alias in DISCOVERED_DEVICES order, PXI1Slot3, is
        // used rather than PXI1Slot2.
        Assert.Equal("open\n  PXI1Slot3 -> PXI1Slot3\n", Launch("PXI1Slot3,PXI1Slot2", "--pinMap", notXml).ToString());
    }

    [Fact]
    public void BarePinMapKeepsPinMapOfEarlierLaunch()
    {
        Launch("PXI1Slot3,PXI1Slot2", "--pinMap", ExamplePinMap);
        Reset();
        // A bare --pinMap gives an empty value, and Reset leaves the pin map from the earlier
        // launch in place, so only PXI1Slot2, the one of the two discovered devices that the map
        // names, is opened.
        Assert.Equal("open\n  PXI1Slot2 -> PXI1Slot2\n", Launch("PXI1Slot3,PXI1Slot2", "--pinMap").ToString());
    }

    /// <summary>
    /// The variable is set before each launch because every launch builds a new composition host,
    /// and that host's discovery runs during the launch.
    /// </summary>
    private static DocumentManager Launch(string discoveredDevices, params string[] arguments)
    {
        Environment.SetEnvironmentVariable("DISCOVERED_DEVICES", discoveredDevices);
        return Program.Launch(arguments);
    }

    /// <summary>
    /// Closing each project empties its documents, so none of them holds a device any more; the
    /// hosts themselves stay in the list.
    /// </summary>
    private static void Reset()
    {
        foreach (var host in Program.HostManager.Hosts)
        {
            host.GetSharedExportedValue<IDocumentManager>().CloseProject(false);
        }

        PreferencesHelper.SetPreference(typeof(PinSiteAwarePreferences), "Enable Pin Site Aware View", false);
    }
}
