// Stand-in for the host application: its start. The arguments are the first launch; when standard
// input is redirected, each of its lines is a later launch handed to the running instance.
using System;
using System.Linq;
using System.Threading;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.Restricted.Shell;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel;

namespace NationalInstruments.Host;

public static class Program
{
    public static ICompositionHostManager HostManager { get; } = new CompositionHostManager();

    public static void Main(string[] args)
    {
        Launch(args);
        while (Console.IsInputRedirected && Console.ReadLine() is string line)
        {
            Launch(line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
        }
    }

    // One launch: a new project, initialized from the command line and shown in its editor; the
    // dispatcher runs until idle, then every project of the run is printed. Returns the new project's documents.
    public static DocumentManager Launch(params string[] arguments)
    {
        var host = new CompositionHost(HostManager);
        HostManager.Hosts.Add(host);
        var project = new Project(host);
        SynchronizationContext.SetSynchronizationContext(Dispatcher.Instance);
        foreach (var initialization in host.Container.GetExportedValues<IProjectInitialization>())
        {
            initialization.InitializeFromCommandLine(project, new CommandLineArguments(arguments));
        }

        var documentManager = (DocumentManager)host.GetSharedExportedValue<IDocumentManager>();
        documentManager.ActiveAde = new object();
        Dispatcher.Instance.Run();
        Console.Write(string.Concat(HostManager.Hosts.Select((each, index) =>
            $"Project {index + 1}: {each.GetSharedExportedValue<IDocumentManager>()}")));
        return documentManager;
    }
}
