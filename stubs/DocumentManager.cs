// Stand-in for the host application: the document manager of a project.
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.InstrumentFramework.Document.SourceModel;
using NationalInstruments.Shell;
using NationalInstruments.SystemManagement;

namespace NationalInstruments.Restricted.Shell;

[Export(typeof(IDocumentManager))]
public sealed class DocumentManager : IDocumentManager
{
    [Import]
    private IDiscoveryCatalog DiscoveryCatalog { get; set; }

    // The project's editor window, null until the host shows it.
    public object ActiveAde { get; set; }

    public List<TaskDocument> Documents { get; } = new List<TaskDocument>();

    public TaskDocument EditedDocument { get; private set; }

    public bool IsClosed { get; private set; }

    public Task<TaskDocument> CreateNewDocumentAsync(string documentType, object creationArgument, CreateNewDocumentOptions options)
    {
        Documents.Add(new TaskDocument(DiscoveryCatalog));
        return Task.FromResult(Documents.Last());
    }

    public void EditDocument(TaskDocument document, bool activate) => EditedDocument = document;

    public void CloseProject(bool save)
    {
        IsClosed = true;
        Documents.Clear();
    }

    // What the host prints of the project: open or closed, then a line per document.
    public override string ToString() => IsClosed ? "closed\n" : "open\n" + string.Concat(Documents.Select(document =>
        $"  {(document.Task.StartupContent.Any() ? string.Join(",", document.Task.StartupContent) : "(none)")} -> " +
        $"{document.Instrument ?? "(none)"}{(document == EditedDocument ? " (edited)" : string.Empty)}\n"));
}
