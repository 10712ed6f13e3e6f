/*
 * Turns command-line arguments into instrument documents when a project opens.
 * InitializeFromCommandLine first stores any pinMap argument as pin-site-aware preferences. It
 * then takes the device from the device argument, or else from the legacy preferredDevice one, and
 * queues work for when the project's transaction manager is idle. That work waits for the first
 * hardware discovery on localhost and then opens either one document per usable pin-map device or
 * a single document for the chosen device. Each new document is opened for editing only once an
 * editor is active, checked by a timer that polls for that condition.
 */
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.InstrumentFramework;
using NationalInstruments.InstrumentFramework.RFSigAn;
using NationalInstruments.Restricted.Shell;
using NationalInstruments.Semiconductor.Specifications;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.SystemManagement;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using IAttributableElement = NationalInstruments.SourceModel.Envoys.IAttributableElement;
using InstrumentFactory = NationalInstruments.InstrumentFramework.RFSigAn.InstrumentFactory;

namespace NationalInstruments.InteractivePXI.ProductDefinition
{
    [ExportProjectInitializationAttribute(1.0f)]
    [Export(typeof(ProjectInitialization))]
    public class ProjectInitialization : IProjectInitialization
    {
        /// <summary>
        /// Holds the most recently scheduled poller; that poller's Completion sets this field back
        /// to null.
        /// </summary>
        private HackDelayedActionUntilCondition _hackCommandLineDelayedAction;
        /// <summary>
        /// The document type passed to CreateNewDocumentAsync, so every document created here is of
        /// this instrument kind.
        /// </summary>
        private const string InstrumentName = "NationalInstruments.InstrumentFramework.RFSigAn";

        /// <summary>
        /// Older spelling of the device option, read only when the device option is absent.
        /// </summary>
        private const string LegacyDeviceCommandLine = "preferredDevice";
        private const string DeviceCommandLine = "device";
        private const string PinMapCommandLine = "pinMap";
        /// <summary>
        /// Preference keys on PinSiteAwarePreferences written by CheckForPinMapCommandLine.
        /// </summary>
        private const string EnablePinSiteAwareViewKey = "Enable Pin Site Aware View";
        private const string FullFilePathKey = "Full File Path";

        [Import]
        private ICompositionHostManager CompositionHostManager { get; set; }

        #region IProjectInitialization Members

        /// <summary>
        /// Called by the project system with the parsed arguments; all the work is passed on to
        /// InitializeInstrumentFromCommandLine.
        /// </summary>
        public void InitializeFromCommandLine(Project project, CommandLineArguments arguments)
        {
            InitializeInstrumentFromCommandLine(project, arguments);
        }

        /// <summary>
        /// This member and the ones below do nothing: background load completes at once, no default
        /// target is made, and new or parsed projects get no extra setup.
        /// </summary>
        public Task OnSourceFileBackgroundLoadCompleteAsync(Project project)
        {
            return AsyncHelpers.CompletedTask;
        }

        public ITargetScopeService CreateDefaultTarget(Project project)
        {
            return null;
        }

        public void InitializeNewProject(Project project, ProjectCreateInfo projectCreateInfo)
        {
        }

        void IProjectInitialization.OnProjectParsed(Project project, DynamicProperties.IParsableVersionInformation parsedVersionInfo)
        {
        }

        #endregion

        #region Non-Public Members

        private void InitializeInstrumentFromCommandLine(Project project, CommandLineArguments arguments)
        {
            string preferredDevice;

            // This runs before the idle callback, so a pinMap argument has already enabled the
            // pin-site-aware preference by the time the callback reads it.
            CheckForPinMapCommandLine(arguments);

            // The device option wins over preferredDevice; if neither is given, preferredDevice
            // stays null and the document is created without startup content.
            if (!arguments.TryGetArgument(DeviceCommandLine, out preferredDevice))
            {
                // Only look for the --preferredDevice option if --device is not present
                arguments.TryGetArgument(LegacyDeviceCommandLine, out preferredDevice);
            }

            // The queued work runs later, so this method returns before any document exists.
            AsyncHelpers.IgnoreAwait(project.TransactionManager.ExecuteWhenIdleAsync(
                async () =>
                    {
                        var documentManager = project.Host.GetSharedExportedValue<IDocumentManager>();

                        // Awaited before the catalog is read, so the device lists below are taken
                        // after the first discovery pass on the local machine.
                        await project.Host.GetSharedExportedValue<IDiscoveryManager>().EnsureFirstDiscoveryAsync("localhost");
                        var discoveryCatalog = project.Host.GetSharedExportedValue<IDiscoveryCatalog>();

                        // This preference can come from the pinMap argument or from earlier saved
                        // preferences; when it is on, any device argument is ignored.
                        if (PinSiteAwarePreferences.IsPinSiteAwareViewEnabled)
                        {
                            CreateDocumentsForPinMapDevices(documentManager, discoveryCatalog);
                        }
                        else
                        {
                            CreateDocument(documentManager, preferredDevice);
                        }
                    }), "InitializeInstrumentFromCommandLine");
        }

        /// <summary>
        /// Creates one document without prompting for a target, seeds its startup device, then
        /// defers opening it. Being async void, callers do not wait, so calls made in a loop run
        /// side by side.
        /// </summary>
        private async void CreateDocument(IDocumentManager documentManager, string preferredDevice)
        {
            var document = await documentManager.CreateNewDocumentAsync(InstrumentName, null,
                new CreateNewDocumentOptions { PromptForTargetSelection = false, RenameDocumentWhenCreated = true });

            // A null result means nothing was created, so no startup content is set and no poller
            // is scheduled.
            if (document == null)
            {
                return;
            }

            var taskDocument = document as NationalInstruments.InstrumentFramework.Document.SourceModel.TaskDocument;

            // With no device name, the task keeps its default startup content.
            if (preferredDevice != null)
            {
                var task = taskDocument.Task;

                using (var transaction = task.TransactionManager.BeginTransaction("Set the preferred device name", 
                    TransactionPurpose.UserIntended))
                {
                    task.StartupContent = new List<string> { preferredDevice };
                    transaction.Commit();
                }
            }

            // Runs once an editor is active; if the document still has no instrument after editing
            // starts, the cursor override is cleared and the project is closed.
            Action delayedAction = () =>
            {
                documentManager.EditDocument(document, true);

                if (taskDocument.Instrument == null)
                {
                    Mouse.OverrideCursor = null;
                    documentManager.CloseProject(false);
                }
            };

            // Readiness test polled on each timer tick: the concrete DocumentManager reports an
            // active editor.
            Func<bool> condition = () => (documentManager as DocumentManager).ActiveAde != null;

            _hackCommandLineDelayedAction = new HackDelayedActionUntilCondition(delayedAction, condition);
            _hackCommandLineDelayedAction.Completion = () => { _hackCommandLineDelayedAction = null; };
            _hackCommandLineDelayedAction.Schedule();
        }

        /// <summary>
        /// Any pinMap argument turns on the pin-site-aware view, even with an empty value. A
        /// non-empty value also becomes the stored file path and is parsed.
        /// </summary>
        private void CheckForPinMapCommandLine(CommandLineArguments arguments) 
        {
            var pinMapCommandLine = string.Empty;

            if (arguments.TryGetArgument(PinMapCommandLine, out pinMapCommandLine))
            {
                PreferencesHelper.SetPreference(typeof(PinSiteAwarePreferences), EnablePinSiteAwareViewKey, true);
                
                // For an empty value, the previously stored path and parse result are left as they
                // were.
                if (!pinMapCommandLine.Equals(string.Empty))
                {
                    PreferencesHelper.SetPreference(typeof(PinSiteAwarePreferences), FullFilePathKey, pinMapCommandLine);
                    GlobalPreferencesPinMapService.Instance.TryParse(pinMapCommandLine, true);
                }
            }
        }
       
        /// <summary>
        /// Chooses between activating an in-use instrument and creating documents. Example: if the
        /// pin map lists discovered devices A and B and only A is in use, one document is created
        /// for B; if A and B are both in use, the first in-use device is activated and the project
        /// closed.
        /// </summary>
        private void CreateDocumentsForPinMapDevices(IDocumentManager documentManager, IDiscoveryCatalog discoveryCatalog)
        {
            var discoveredDevices = GetDiscoveredDevices(discoveryCatalog);
            var pinMapDiscoveredDevices = GetDiscoveredDevicesInPinMap(discoveryCatalog);
            var instrumentsInUse = InstrumentFactory.GetDevicesInUse(CompositionHostManager);

            // None of the pin-map devices were discovered, but some instrument is already in use.
            if (pinMapDiscoveredDevices.Any() == false &&
                instrumentsInUse.Any())
            {
                // device detected not matching pin map instrument
                // automatically bring up first instrument already loaded
                InstrumentFactory.ActivateDevice(
                    instrumentsInUse.First(), 
                    CompositionHostManager);
                documentManager.CloseProject(false);
            }
            else if (pinMapDiscoveredDevices.Any() == false &&
                     instrumentsInUse.Any() == false)
            {
                // When no device requested by command line but there are locally discovered devices
                // which aren't configured with Project Services yet, at least create an RFmxSFP document
                // for the first one
                CreateDocument(documentManager, discoveredDevices.FirstOrDefault());
            }
            else if (pinMapDiscoveredDevices.Except(instrumentsInUse).Any() == false)
            {
                // If all devices in the pin map are already in use 
                // (because they've already been configured with Project Services)
                // select the first instrument in use to display
                InstrumentFactory.ActivateDevice(
                    instrumentsInUse.First(),
                    CompositionHostManager);
                documentManager.CloseProject(false);
            }
            else
            {
                // Only discovered pin-map devices that are not yet in use get a document.
                foreach (var device in pinMapDiscoveredDevices.Except(instrumentsInUse))
                {
                    CreateDocument(documentManager, device);
                }
            }
        }

        /// <summary>
        /// Returns the user aliases of discovered devices that match a resource name in the pin
        /// map, or an empty list when the pin-map file is invalid. The empty case sends the caller
        /// into its first two branches.
        /// </summary>
        private IEnumerable<string> GetDiscoveredDevicesInPinMap(IDiscoveryCatalog discoveryCatalog)
        {
            if (GlobalPreferencesPinMapService.Instance.FileIsValid)
            {
                // Distinct collapses pins wired to the same instrument into one name.
                var pinMapDevices = GlobalPreferencesPinMapService.Instance.Connections.Select(connection => connection.Instrument.GetResourceName()).Distinct();
                // ToList takes a snapshot, so the repeated Any and Except calls in the caller do
                // not re-query the catalog.
                return GetDiscoveredDevices(discoveryCatalog).Intersect(pinMapDevices).ToList();
            }
            else
            {
                return Enumerable.Empty<string>();
            }
        }
  
        /// <summary>
        /// Lazily projects every discovered hardware entry to its user alias, which is the name
        /// compared against pin-map resource names.
        /// </summary>
        private IEnumerable<string> GetDiscoveredDevices(IDiscoveryCatalog discoveryCatalog)
        {
            return discoveryCatalog.Hardware.Select(device => device.GetUserAlias());
        }

        /// <summary>
        /// Polls on a dispatcher timer until a condition holds, then runs an action once.
        /// </summary>
        private sealed class HackDelayedActionUntilCondition
        {
            /// <summary>
            /// Both arguments are required. The timer is created disabled, so nothing is checked
            /// until Schedule starts it.
            /// </summary>
            public HackDelayedActionUntilCondition(Action delayedAction, Func<bool> condition)
            {
                Verifier.VerifyArgumentIsNotNull(delayedAction, nameof(delayedAction));
                Verifier.VerifyArgumentIsNotNull(condition, nameof(condition));
                DelayedAction = delayedAction;
                IsInvokeConditionSatisfied = condition;
                // 1000.0 / 30 gives an interval of about 33.3 ms, roughly 30 checks per second.
                Timer = new PlatformDispatcherTimer
                {
                    IsEnabled = false,
                    Interval = TimeSpan.FromMilliseconds(1000.0 / 30)
                };
                Timer.Tick += OnTimerTick;
            }

            /// <summary>
            /// Optional callback run after the delayed action.
            /// </summary>
            public Action Completion { get; set; }

            private Action DelayedAction { get; }

            private Func<bool> IsInvokeConditionSatisfied { get; }

            private PlatformDispatcherTimer Timer { get; }

            public void Schedule()
            {
                Timer.Start();
            }

            /// <summary>
            /// Checks the condition on every tick and does nothing while it is false. Stopping the
            /// timer and removing the handler before the action means the action runs at most once.
            /// </summary>
            private void OnTimerTick(object sender, EventArgs e)
            {
                if (IsInvokeConditionSatisfied())
                {
                    Timer.Stop();
                    Timer.Tick -= OnTimerTick;
                    DelayedAction();
                    DelegateHelpers.InvokeIfNotNull(Completion);
                }
            }
        }
        #endregion
    }
}
