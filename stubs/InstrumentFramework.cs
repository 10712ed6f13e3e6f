// Stand-in for the host application: instrument documents and the devices they are bound to.
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Composition;
using NationalInstruments.InstrumentFramework.Document.SourceModel;
using NationalInstruments.Restricted.Shell;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel;
using NationalInstruments.SystemManagement;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    public sealed class TaskDocument
    {
        private readonly IDiscoveryCatalog _discoveryCatalog;

        public TaskDocument(IDiscoveryCatalog discoveryCatalog) => _discoveryCatalog = discoveryCatalog;

        public InstrumentTask Task { get; } = new InstrumentTask();

        // Bound to the first startup device that discovery found, else null.
        public string Instrument => Task.StartupContent.FirstOrDefault(
            device => _discoveryCatalog.Hardware.Any(hardware => hardware.GetUserAlias() == device));
    }

    public sealed class InstrumentTask
    {
        public TransactionManager TransactionManager { get; } = new TransactionManager();

        public IEnumerable<string> StartupContent { get; set; } = Enumerable.Empty<string>();
    }
}

namespace NationalInstruments.InstrumentFramework.RFSigAn
{
    public static class InstrumentFactory
    {
        // The devices bound to the documents of every open project.
        public static IEnumerable<string> GetDevicesInUse(ICompositionHostManager manager) =>
            Documents(manager).Select(pair => pair.Document.Instrument).Where(instrument => instrument != null).ToList();

        // Shows the document bound to the device in its project's editor.
        public static void ActivateDevice(string device, ICompositionHostManager manager)
        {
            var (documentManager, document) = Documents(manager).First(pair => pair.Document.Instrument == device);
            documentManager.EditDocument(document, true);
        }

        private static IEnumerable<(DocumentManager Manager, TaskDocument Document)> Documents(ICompositionHostManager manager) =>
            from host in manager.Hosts
            let documentManager = (DocumentManager)host.GetSharedExportedValue<IDocumentManager>()
            from document in documentManager.Documents
            select (documentManager, document);
    }
}
