/*
 * Base view model for the main window. It owns the status bar, target list and workspace manager,
 * and runs start-up and shutdown inside a loading operation. OnStart and OnExit are the virtual
 * hooks that subclasses extend. ExitAsync broadcasts an exiting message, calls OnExit, and closes
 * the view only when OnExit returns true. A window close request is cancelled and sent down that
 * same exit path, and workspace messages can also start an exit or a restart.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Components.Commands;
using ObvaVex.Components.Input;
using ObvaVex.Components.Resources;
using ObvaVex.Components.Services;
using ObvaVex.Components.ViewModels;
using ObvaVex.Utils;

namespace ObvaVex.Commissioning.ViewModels
{
    public class BaseCommissioningViewModel : BaseNavigableViewModel
    {
        #region Fields

        /// <summary>
        /// isClosed is set once OnExit succeeds and lets the next Closing through. isExiting blocks
        /// a second exit while one started by Closing is still running.
        /// </summary>
        private bool isClosed;
        private bool isExiting;

        #endregion

        #region Properties

        public bool IsMenuOpen
        {
            get { return isMenuOpen; }
            set { SetProperty(ref isMenuOpen, value); }
        }
        private bool isMenuOpen;

        /// <summary>
        /// A fixed prefix followed by the platform service's assembly name and version, rebuilt on
        /// each get.
        /// </summary>
        public string ProductName
        {
            get { return "PRIBERO " + this.PlatformService.AssemblyName + " v" + this.PlatformService.AssemblyVersion; }
        }

        public StatusBarViewModel StatusBar { get; }

        public TargetsViewModel Targets { get; }

        public WorkspaceManagerViewModel WorkspaceManager { get; }

        /// <summary>
        /// Command to close the application.
        /// </summary>
        public ICommand CmdClose
        {
            get { return cmdClose ?? (cmdClose = new DelegateCommand(Close)); }
        }
        private ICommand cmdClose;

        public ICommand CmdClosing
        {
            get { return cmdClosing ?? (cmdClosing = new DelegateCommand<CancelEventArgs>(Closing)); }
        }
        private ICommand cmdClosing;

        public ICommand CmdInitialize
        {
            get { return cmdInitialize ?? (cmdInitialize = new DelegateCommand(Initialize)); }
        }
        private ICommand cmdInitialize;

        #endregion

        public BaseCommissioningViewModel() : base()
        {
            this.StatusBar = new StatusBarViewModel();
            this.Targets = new TargetsViewModel();
            // The Ctrl+S binding below uses the workspace manager, so it has to be registered
            // first.
            this.WorkspaceManager = Navigator.Instance.Register<WorkspaceManagerViewModel>("WorkspaceManagerViewModel");

            Messenger.Instance.Register<WorkspaceMessage>(this, ProcessWorkspaceMessage);

            AddKeyboardAction(InputKey.S, ModifierKey.Control, WorkspaceManager.SaveWorkspace);
        }

        #region Protected Methods

        /// <summary>
        /// force skips CloseWorkspace, but targets are deinitialized and the layout is saved either
        /// way. Returning false makes ExitAsync leave the application open.
        /// </summary>
        protected virtual bool OnExit(LoadingOperation operation, bool force)
        {
            if (force == false)
                this.WorkspaceManager.CloseWorkspace();

            this.Targets.Deinitialize();
            this.PlatformService.SaveViewsLayout(this);
            return true;
        }

        protected virtual void OnStart(LoadingOperation operation)
        {
            // On first run, the user targets file is seeded by copying DefaultTargets.xml from the
            // Data folder under the application's base directory. An existing file is left as it
            // is.
            var userTargetsFilePath = PathUtils.Combine(PlatformService.ApplicationDataDirectory, "UserTargets.xml");
            if (!File.Exists(userTargetsFilePath))
                FileUtils.CopySafe(PathUtils.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "DefaultTargets.xml"), userTargetsFilePath, false);

            this.Targets.Initialize(userTargetsFilePath);
        }

        #endregion

        #region Private Methods

        private void Close()
        {
            ExitAsync();
        }

        /// <summary>
        /// While isClosed is false, every close request is cancelled. A repeated request during a
        /// running exit is ignored. isExiting is reset when the task ends, so an exit that OnExit
        /// refused can be retried.
        /// </summary>
        private void Closing(CancelEventArgs e)
        {
            if (isClosed == false)
            {
                e.Cancel = true;
                if (isExiting)
                    return;

                isExiting = true;
                ExitAsync().ContinueWith(t => { isExiting = false; });
            }
        }

        private void ProcessWorkspaceMessage(WorkspaceMessage message)
        {
            switch (message.Action)
            {
                case WorkspaceAction.ExitApplication:
                    ExitAsync(message.ForceOperation);
                    break;

                case WorkspaceAction.RestartApplication:
                    ExitAsync(message.ForceOperation, restart: true);
                    break;
            }
        }

        /// <summary>
        /// The exiting message is sent before OnExit runs, whether or not OnExit then lets the exit
        /// go ahead. isClosed is set before Disappear, so the close that follows is not cancelled
        /// again.
        /// </summary>
        private Task ExitAsync(bool force = false, bool restart = false)
        {
            var operation = new LoadingOperation(ComponentsStrings.LoadingPleaseWait, ComponentsStrings.LoadingPleaseWait, 1000, -1);
            return LoadingService.ExecuteOperationAsync(operation, () =>
            {
                Messenger.Instance.Send(new WorkspaceMessage(WorkspaceAction.OnExitingApplication));
                if (OnExit(operation, force))
                {
                    isClosed = true;
                    LoadingService.EndOperation(operation);

                    Disappear();

                    if (restart)
                        PlatformService.StartApplication(null);
                }
            });
        }

        /// <summary>
        /// The returned task is not awaited, so the command returns before OnStart finishes.
        /// </summary>
        private void Initialize()
        {
            var operation = new LoadingOperation(ComponentsStrings.LoadingPleaseWait, ComponentsStrings.LoadingPleaseWait, 1000, -1);
            LoadingService.ExecuteOperationAsync(operation, () =>
            {
                OnStart(operation);
            });
        }

        #endregion
    }
}
