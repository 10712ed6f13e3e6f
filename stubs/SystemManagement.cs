// Stand-in for the host application: hardware discovery. The hardware of this machine is the
// setting DISCOVERED_DEVICES, device aliases separated by commas.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Core;

namespace NationalInstruments.SystemManagement;

public interface IDiscoveryManager
{
    Task EnsureFirstDiscoveryAsync(string machineName);
}

public interface IDiscoveryCatalog
{
    IEnumerable<HardwareDevice> Hardware { get; }
}

public sealed class HardwareDevice
{
    private readonly string _userAlias;

    public HardwareDevice(string userAlias) => _userAlias = userAlias;

    public string GetUserAlias() => _userAlias;
}

[Export(typeof(IDiscoveryManager))]
[Export(typeof(IDiscoveryCatalog))]
public sealed class Discovery : IDiscoveryManager, IDiscoveryCatalog
{
    private List<HardwareDevice> _hardware;

    public IEnumerable<HardwareDevice> Hardware => _hardware ?? Enumerable.Empty<HardwareDevice>();

    public Task EnsureFirstDiscoveryAsync(string machineName)
    {
        _hardware = _hardware ?? (Environment.GetEnvironmentVariable("DISCOVERED_DEVICES") ?? string.Empty)
            .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(alias => new HardwareDevice(alias.Trim()))
            .ToList();
        return AsyncHelpers.CompletedTask;
    }
}
