// Stand-in for the host application: the pin-site-aware preference and the pin map file.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using NationalInstruments.Shell;

namespace NationalInstruments.Semiconductor.Specifications;

public static class PinSiteAwarePreferences
{
    public static bool IsPinSiteAwareViewEnabled => PreferencesHelper.Preferences.TryGetValue(
        (typeof(PinSiteAwarePreferences), "Enable Pin Site Aware View"), out var enabled) && (bool)enabled;
}

public sealed class GlobalPreferencesPinMapService
{
    public static GlobalPreferencesPinMapService Instance { get; } = new GlobalPreferencesPinMapService();

    public bool FileIsValid { get; private set; }

    public List<PinMapConnection> Connections { get; private set; }

    // A pin map is XML with root PinMap: an element per instrument, with its name, under Instruments;
    // Connection elements naming one of them under Connections. A file that can't be read, isn't such
    // XML or names an unknown instrument is not valid.
    public bool TryParse(string path, bool isGlobalPinMap)
    {
        try
        {
            var root = XDocument.Load(path).Root;
            var instruments = Named(root.Elements(), "Instruments").Elements().Select(element => (string)element.Attribute("name")).ToList();
            Connections = Named(Named(root.Elements(), "Connections").Elements(), "Connection")
                .Select(element => new PinMapConnection { Instrument = new PinMapInstrument { Name = (string)element.Attribute("instrument") } })
                .ToList();
            FileIsValid = root.Name.LocalName == "PinMap" && Connections.All(connection => instruments.Contains(connection.Instrument.Name));
        }
        catch (Exception)
        {
            FileIsValid = false;
        }

        return FileIsValid;
    }

    private static IEnumerable<XElement> Named(IEnumerable<XElement> elements, string localName) =>
        elements.Where(element => element.Name.LocalName == localName);
}

public sealed class PinMapConnection
{
    public PinMapInstrument Instrument { get; set; }
}

public sealed class PinMapInstrument
{
    public string Name { get; set; }

    public string GetResourceName() => Name;
}
