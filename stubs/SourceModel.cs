// Stand-in for the host application: projects, their initialization and transactions.
using System;
using System.Threading.Tasks;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.DynamicProperties;

namespace NationalInstruments.SourceModel
{
    public interface IProjectInitialization
    {
        void InitializeFromCommandLine(Project project, CommandLineArguments arguments);

        Task OnSourceFileBackgroundLoadCompleteAsync(Project project);

        ITargetScopeService CreateDefaultTarget(Project project);

        void InitializeNewProject(Project project, ProjectCreateInfo projectCreateInfo);

        void OnProjectParsed(Project project, IParsableVersionInformation parsedVersionInfo);
    }

    public sealed class Project
    {
        public Project(CompositionHost host) => Host = host;

        public CompositionHost Host { get; }

        public TransactionManager TransactionManager { get; } = new TransactionManager();
    }

    public sealed class TransactionManager
    {
        // Posts the function to the dispatcher; the returned task ends when the function's task ends.
        public Task ExecuteWhenIdleAsync(Func<Task> function)
        {
            var started = new TaskCompletionSource<Task>();
            Dispatcher.Instance.Post(state => started.SetResult(function()), null);
            return started.Task.Unwrap();
        }

        public Transaction BeginTransaction(string name, TransactionPurpose purpose) => new Transaction();
    }

    public sealed class Transaction : IDisposable
    {
        public void Commit()
        {
        }

        public void Dispose()
        {
        }
    }

    public enum TransactionPurpose
    {
        UserIntended
    }

    public sealed class ProjectCreateInfo
    {
    }

    public interface ITargetScopeService
    {
    }
}

namespace NationalInstruments.SourceModel.Envoys
{
    public interface IAttributableElement
    {
    }
}

namespace NationalInstruments.DynamicProperties
{
    public interface IParsableVersionInformation
    {
    }
}
