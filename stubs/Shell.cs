// Stand-in for the host application: documents and preferences.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NationalInstruments.InstrumentFramework.Document.SourceModel;

namespace NationalInstruments.Shell;

// The documents of one project.
public interface IDocumentManager
{
    Task<TaskDocument> CreateNewDocumentAsync(string documentType, object creationArgument, CreateNewDocumentOptions options);

    void EditDocument(TaskDocument document, bool activate);

    void CloseProject(bool save);
}

public sealed class CreateNewDocumentOptions
{
    public bool PromptForTargetSelection { get; set; }

    public bool RenameDocumentWhenCreated { get; set; }
}

// Preferences, kept for the life of the process.
public static class PreferencesHelper
{
    internal static Dictionary<(Type, string), object> Preferences { get; } = new Dictionary<(Type, string), object>();

    public static void SetPreference(Type owner, string key, object value) => Preferences[(owner, key)] = value;
}
