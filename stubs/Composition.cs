// Stand-in for the host application: one MEF composition host per project.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using NationalInstruments.SourceModel;

namespace NationalInstruments.Composition;

// The composition hosts, one per project, of the running host application.
public interface ICompositionHostManager
{
    List<CompositionHost> Hosts { get; }
}

internal sealed class CompositionHostManager : ICompositionHostManager
{
    public List<CompositionHost> Hosts { get; } = new List<CompositionHost>();
}

// The parts of the host and of each *.Plugin.dll in the program's folder, with the manager exported.
public sealed class CompositionHost
{
    public CompositionHost(ICompositionHostManager manager)
    {
        Container = new CompositionContainer(new AggregateCatalog(
            new AssemblyCatalog(typeof(CompositionHost).Assembly),
            new DirectoryCatalog(AppDomain.CurrentDomain.BaseDirectory, "*.Plugin.dll")));
        Container.ComposeExportedValue(manager);
    }

    public CompositionContainer Container { get; }

    public T GetSharedExportedValue<T>() => Container.GetExportedValue<T>();
}

public sealed class ExportProjectInitializationAttribute : ExportAttribute
{
    public ExportProjectInitializationAttribute(float version)
        : base(typeof(IProjectInitialization))
    {
    }
}
