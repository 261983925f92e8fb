/*
 * Applies a configuration's parameter values to a device, and decides whether the device's
 * binaries match a configuration. ApplyConfig filters the parameters (only modified ones when
 * SmartApply is on), checks each value and writes the valid ones through each parameter's Watch.
 * When Verify is on, it then waits VerifyDelay seconds and reads every value back to compare it as
 * text. The clone path first downloads a binary pack, then rebuilds the configuration against the
 * pack's workspace and attaches watchers before running the same apply. Stages are reported
 * through OnProcess, counts through the onProgress callback, and all messages and errors go to
 * Diagnostics, which is cleared at the start of each apply.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using ObvaVex.Components.Services;
using ObvaVex.Targeting;
using ObvaVex.Targeting.Messages;
using ObvaVex.Targeting.BusinessModels;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Resources;
using ObvaVex.Collections;
using CommMasterTypes = ObvaVex.Communication.CommMasterTypes;
using ObvaVex.Communication;
using ObvaVex.Utils;

namespace ObvaVex.Commissioning.BusinessModels
{
    public class ConfigurationManager
    {
        #region Constants

        /// <summary>
        /// VerifyParametersToDevice passes VerifyDelay * 1000 to TaskUtils.Delay, so this default
        /// of 5 becomes a delay of 5000.
        /// </summary>
        public const int DefaultParameterVerifyDelay = 5;

        #endregion
        #region Inner types
        
        /// <summary>
        /// Sent to OnProcess handlers at each stage; Abort is checked only after the
        /// BeginApplyingConfig notification, so setting it on any other stage has no effect.
        /// </summary>
        public class ProcessInfo
        {
            public string Message { get; set; }
            public ProcessStatus Status { get; set; }
            /// <summary>
            /// Must be set synchronously by the handler during the Invoke, because ApplyConfig
            /// reads it right after the event returns.
            /// </summary>
            public bool Abort { get; set; }
            public ProcessInfo(ProcessStatus Status)
            {
                this.Status = Status;
            }
        }
        /// <summary>
        /// Raised once for each parameter whose Watch.Write succeeds, carrying the exact value that
        /// was written.
        /// </summary>
        public class ApplyingValueEventArgs : EventArgs
        {
            public Parameter Parameter { get; }
            public ValueUnion ValueUnion { get; }
            public ApplyingValueEventArgs(Parameter parameter, ValueUnion valueUnion)
            {
                this.Parameter = parameter;
                ValueUnion = valueUnion;
            }
        }
        /// <summary>
        /// Full clone-path order is BeginApplyingCloneConfig, DownloadingPack, DownloadedPack,
        /// BeginApplyingConfig, WritingParameters, VerifyingParameters (only when Verify), then one
        /// of the three result states; an early return before writing raises no result state at
        /// all.
        /// </summary>
        public enum ProcessStatus
        {
            BeginApplyingConfig,
            WritingParameters,
            VerifyingParameters,
            ConfigurationAppliedWithWarning,
            ConfigurationAppliedSuccessfully,
            ConfigurationNotAppliedSuccessfully,
            BeginApplyingCloneConfig,
            DownloadingPack,
            DownloadedPack,

        }
        /// <summary>
        /// Each kind is checked separately by the NeedBinaryDownload overloads, always in the order
        /// App, Fw, Boot.
        /// </summary>
        public enum BinTypes
        {
            App,
            Fw,
            Boot
        }
        #endregion
        #region Properties and events

        /// <summary>
        /// Evento que se lanza cada vez que se completa la escritura de un valor
        /// </summary>
        public event EventHandler<ApplyingValueEventArgs> ApplyingValue;
        /// <summary>
        /// Diagnósticos generados por el componente
        /// </summary>
        public DiagnosticsContainer Diagnostics { get; private set; }
        /// <summary>
        /// Evento que se lanza en cada etapa del proceso de aplicación
        /// </summary>
        public event EventHandler<ProcessInfo> OnProcess;
        /// <summary>
        /// Obtiene o establece si una vez escritos los valores se debe verificar que estos valores se pueden leer.
        /// </summary>
        public bool Verify { get; private set; }
        /// <summary>
        /// Obtiene o establece el tiempo de espera previo a la verificación
        /// </summary>
        public int VerifyDelay { get; private set; }
        /// <summary>
        /// Obtiene o establece si el proceso de escritura de valores se debe detener cuando se produzca un error
        /// </summary>
        public bool StopOnError { get; private set; }
        /// <summary>
        /// Obtiene o establece si la aplicación solo debe transferir aquellos parámetros modificados
        /// </summary>
        public bool SmartApply { get; private set; }

        #endregion
        #region Constructors

        /// <summary>
        /// Defaults give a run that does not verify and stops on the first error; SmartApply keeps
        /// the bool default false, so every parameter is written.
        /// </summary>
        public ConfigurationManager()
        {
            // masterSessionId is static, so creating any manager resets the session id that
            // GetSegmentAddress compares against for all instances.
            masterSessionId = 0;
            Verify = false;
            VerifyDelay = DefaultParameterVerifyDelay;
            StopOnError = true;
            Diagnostics = new DiagnosticsContainer();
        }



        #endregion
        #region Methods
        /// <summary>
        /// Permite configurar el administrador de configuraciones
        /// </summary>
        public void Init(bool verify, int verifyDelay, bool stopOnError, bool smartApply)
        {
            // Copiar propiedades
            Verify = verify;
            // Not range-checked; the value is used as-is for the delay before verification.
            VerifyDelay = verifyDelay;
            StopOnError = stopOnError;
            SmartApply = smartApply;
            // A fresh container replaces the old one, so code still holding the previous
            // Diagnostics instance no longer sees new messages.
            Diagnostics = new DiagnosticsContainer();
        }
        /// <summary>
        /// Aplica la configuración a un dispositivo.
        /// </summary>
        /// <param name="configuration">Archivo de configuración que desea transferir al dispositivo</param>
        /// <returns>Devuelve true en caso de que la configuración se haya aplicado correctamente.</returns>
        public bool ApplyConfiguration(Configuration configuration, Action<int, int> onProgress = null)
        {
            // Limpiar el listado de errores
            ClearDiagnostics();

            // Llamar al método overload
            return ApplyConfig(configuration, onProgress);
        }
        /// <summary>
        /// Aplica un archivo clon de configuración a un dispositivo
        /// </summary>
        /// <param name="configuration">Archivo de configuración que desea transferir al dispositivo</param>
        /// <param name="operation">Administrador de TASKs</param>
        /// <param name="onProgress">Función de evento de evolución</param>
        /// <returns></returns>
        public bool ApplyCloneConfiguration(Configuration configuration, RuntimeTarget target, SmartPacket packet, LoadingOperation operation = null, Action<int, int> onProgress = null)
        {
            // Stays the caller's configuration unless a pack is downloaded and the configuration
            // is rebuilt against it.
            Configuration fixConfiguration = configuration;

            ClearDiagnostics();
            OnProcess?.Invoke(this, new ProcessInfo(ProcessStatus.BeginApplyingCloneConfig));

            // A null packet, or one that is not IsOk, skips the download entirely and applies the
            // configuration as given.
            if (packet != null && packet.IsOk)
            {
                OnProcess?.Invoke(this, new ProcessInfo(ProcessStatus.DownloadingPack));
                // The bool result of TryGetBytes is not checked; packBytes is passed to the
                // download whatever its content.
                packet.TryGetBytes(out byte[] packBytes);
                // A failed download returns before any parameter is written, with the error
                // already in Diagnostics.
                if (!DownloadBinaryPack(packBytes, target, operation, onProgress))
                    return false;

                // Actualizar configuración
                fixConfiguration = GetUpdatedConfiguration(configuration, target, packet);

                // Continuar
                OnProcess?.Invoke(this, new ProcessInfo(ProcessStatus.DownloadedPack));
            }

            // Cambiar mensaje de operación
            if (operation != null)
                operation.Message = CommissioningStrings.ApplyingCloneCfg;

            // Diagnostics is not cleared here, so download warnings added earlier stay alongside
            // the apply messages.
            return ApplyConfig(fixConfiguration, onProgress);
        }
        /// <summary>
        /// Indica si es necesario descargar algún binario al dispositivo
        /// </summary>
        /// <returns>Devuelve true si la aplicación, el firmware o el bootloader no coinciden</returns>
        public static bool NeedBinaryDownload(ApplicationInfo configInfo, ApplicationInfo applicationInfo, DeviceInfoData deviceInfo)
        {
            // Stops at the first mismatch, so a differing App means the Fw and Boot comparisons
            // are never run.
            if (NeedBinaryDownload(BinTypes.App, configInfo, applicationInfo, deviceInfo))
                return true;
            if (NeedBinaryDownload(BinTypes.Fw, configInfo, applicationInfo, deviceInfo))
                return true;
            if (NeedBinaryDownload(BinTypes.Boot, configInfo, applicationInfo, deviceInfo))
                return true;

            return false;
        }

        /// <summary>
        /// Same App, Fw, Boot order, but firmware and bootloader versions come from the device's
        /// DevVer record.
        /// </summary>
        public static bool NeedBinaryDownload(ApplicationInfo configInfo, ApplicationInfo deviceInfo, CommMasterTypes.DevVer deviceVer)
        {
            if (NeedBinaryDownload(BinTypes.App, configInfo, deviceInfo, deviceVer))
                return true;
            if (NeedBinaryDownload(BinTypes.Fw, configInfo, deviceInfo, deviceVer))
                return true;
            if (NeedBinaryDownload(BinTypes.Boot, configInfo, deviceInfo, deviceVer))
                return true;

            return false;
        }

        /// <summary>
        /// Compares the configuration against the contents of a pack rather than against a
        /// connected device.
        /// </summary>
        public static bool NeedBinaryDownload(ApplicationInfo configInfo, ApplicationInfo deviceInfo, BinaryFileInfo packFwInfo, BinaryFileInfo packBootInfo)
        {
            if (NeedBinaryDownload(BinTypes.App, configInfo, deviceInfo, packFwInfo, packBootInfo))
                return true;
            if (NeedBinaryDownload(BinTypes.Fw, configInfo, deviceInfo, packFwInfo, packBootInfo))
                return true;
            if (NeedBinaryDownload(BinTypes.Boot, configInfo, deviceInfo, packFwInfo, packBootInfo))
                return true;

            return false;
        }

        /// <summary>
        /// A type outside the three cases reports that no download is needed.
        /// </summary>
        public static bool NeedBinaryDownload(BinTypes type, ApplicationInfo configInfo, ApplicationInfo packInfo, BinaryFileInfo packFwInfo, BinaryFileInfo packBootInfo)
        {
            switch (type)
            {
                case BinTypes.App:
                    return !MatchApp(configInfo, packInfo);
                case BinTypes.Fw:
                    // The pack's raw version is first formatted into a version string so that
                    // MatchFwVer can parse it.
                    return !MatchFwVer(configInfo, BinaryFileInfo.FormatVersion(packFwInfo.Version));
                case BinTypes.Boot:
                    // packBootInfo is dereferenced only for Boot, so a null packFwInfo with type
                    // Boot does not matter here.
                    return !MatchBootVer(configInfo, BinaryFileInfo.FormatVersion(packBootInfo.Version));
            }
            return false;
        }

        /// <summary>
        /// Firmware and bootloader version strings are taken directly from the device info without
        /// reformatting.
        /// </summary>
        public static bool NeedBinaryDownload(BinTypes type, ApplicationInfo configInfo, ApplicationInfo applicationInfo, DeviceInfoData deviceInfo)
        {
            switch (type)
            {
                case BinTypes.App:
                    return !MatchApp(configInfo, applicationInfo);
                case BinTypes.Fw:
                    return !MatchFwVer(configInfo, deviceInfo.FirmwareVersion);
                case BinTypes.Boot:
                    return !MatchBootVer(configInfo, deviceInfo.BootloaderVersion);
            }
            return false;
        }

        public static bool NeedBinaryDownload(BinTypes type, ApplicationInfo configInfo, ApplicationInfo deviceInfo, CommMasterTypes.DevVer deviceVer)
        {
            switch (type)
            {
                case BinTypes.App:
                    return !MatchApp(configInfo, deviceInfo);
                case BinTypes.Fw:
                    // Passes the whole DevVer record; the overload picks out and formats its
                    // Firmware field.
                    return !MatchFwVer(configInfo, deviceVer);
                case BinTypes.Boot:
                    return !MatchBootVer(configInfo, deviceVer);
            }
            return false;
        }

        public static bool MatchBootVer(ApplicationInfo configInfo, CommMasterTypes.DevVer deviceVer)
        {
            // Formats the Bootloader field of DevVer into a string and reuses the string
            // comparison.
            return MatchBootVer(configInfo, CommMasterTypes.DevVer.Format(deviceVer.Bootloader));
        }

        public static bool MatchBootVer(ApplicationInfo configInfo, string bootVer)
        {
            // A configuration with no bootloader version counts as a mismatch, so
            // NeedBinaryDownload then requests a download.
            if (configInfo.BootloaderVersion == null)
                return false;

            // System.Version compares numerically per component, so "1.02" equals "1.2", but "1.2"
            // does not equal "1.2.0" because the missing build component differs from 0; a
            // malformed string makes Version.Parse throw.
            return System.Version.Parse(configInfo.BootloaderVersion) == System.Version.Parse(bootVer);
        }
        public static bool MatchFwVer(ApplicationInfo configInfo, CommMasterTypes.DevVer deviceVer)
        {
            return MatchFwVer(configInfo, CommMasterTypes.DevVer.Format(deviceVer.Firmware));
        }

        public static bool MatchFwVer(ApplicationInfo configInfo, string fwVer)
        {
            // A missing firmware version in the configuration counts as a mismatch and therefore
            // requires a download.
            if (configInfo.FirmwareVersion == null)
                return false;

            return System.Version.Parse(configInfo.FirmwareVersion) == System.Version.Parse(fwVer);
        }
        public static bool MatchApp(ApplicationInfo configInfo, ApplicationInfo deviceInfo)
        {
            // All four fields must be equal; unlike firmware and bootloader, the application
            // Version is compared as-is and not parsed.
            return configInfo.Name == deviceInfo.Name &&
              configInfo.Guid == deviceInfo.Guid &&
              configInfo.Crc == deviceInfo.Crc &&
              configInfo.Version == deviceInfo.Version;
        }

        #region ApplyConfig
        /// <summary>
        /// Aplica la configuración a un dispositivo.
        /// </summary>
        /// <param name="configuration">Archivo de configuración que desea transferir al dispositivo</param>
        /// <returns>Devuelve true en caso de que la configuración se haya aplicado correctamente.</returns>
        private bool ApplyConfig(Configuration configuration, Action<int, int> onProgress = null)
        {
            // Notificar que se inicia el proceso de aplicar la configuración
            ProcessInfo processInfo = new ProcessInfo(ProcessStatus.BeginApplyingConfig);
            // Handlers run synchronously, so a handler can set processInfo.Abort before the check
            // below.
            OnProcess?.Invoke(this, processInfo);
            if (processInfo.Abort)
            {
                // An abort is reported as a message and not as an error, and no result state is
                // raised.
                Diagnostics.AddMessage(CommissioningStrings.ApplyConfigAborted);
                return false;
            }

            // Chequear si la configuración tiene parámetros
            if (configuration.Parameters == null || configuration.Parameters.Count() == 0)
            {
                // An empty or null parameter list ends the apply with a message and no OnProcess
                // result.
                Diagnostics.AddMessage(CommissioningStrings.TheConfigurationIsEmpty);
                return false;
            }

            // Crear lista de parámetros a escribir
            TupleList<Parameter, ValueUnion> parametersToWrite = new TupleList<Parameter, ValueUnion>();
            // With SmartApply false the filter passes every parameter; with it true, a
            // configuration of 10 parameters with 2 modified writes only those 2.
            foreach (ConfigurationParameter param in configuration.Parameters.Where(parameter => parameter.IsModified || !SmartApply))
            {
                // A null or empty string from the Value validation means the text parsed correctly
                // for the parameter's data kind.
                string validationError = param.GetPropertyError(nameof(ConfigurationParameter.Value));
                if (string.IsNullOrEmpty(validationError))
                {
                    // The underlying Parameter is queued together with the unwrapped parsed value,
                    // in configuration order.
                    parametersToWrite.Add(param.Parameter, param.ValueUnion.Value);
                }
                else
                {
                    // The message shows the rejected text, the parameter name and the expected
                    // data kind, followed by the validation detail.
                    string errorMessage = string.Format(CommissioningStrings.ErrorDataKindMismatch_0_1_2, new object[] { param.Value, param.Name, param.DataKind });
                    errorMessage += " " + validationError;
                    // All invalid parameters are reported in one pass before deciding whether to
                    // stop.
                    Diagnostics.AddError(errorMessage, param.Name);
                }
            }

            // Chequear si hubo errores al parsear los valores de los parámetros
            if (Diagnostics.HasErrors && StopOnError)
            {
                // With StopOnError false, invalid parameters are simply left out of the write list
                // and the rest are still written.
                Diagnostics.AddMessage(CommissioningStrings.UnableToApplyConfiguration);
                return false;
            }

            // Notificar que se inicia el proceso oficial
            OnProcess?.Invoke(this, new ProcessInfo(ProcessStatus.WritingParameters));

            // Grabar valores
            if (WriteParametersToDevice(parametersToWrite, onProgress))
            {
                // Notificar configuración oficializada
                if (Diagnostics.HasErrorsOrWarnings)
                {
                    // Reached when writing succeeded overall but errors or warnings were
                    // collected, such as skipped invalid values or failed writes that did not stop
                    // the run.
                    Diagnostics.AddMessage(CommissioningStrings.ConfigurationAppliedWithWarnings);
                    OnProcess?.Invoke(this, new ProcessInfo(ProcessStatus.ConfigurationAppliedWithWarning));
                }
                else
                {
                    Diagnostics.AddMessage(CommissioningStrings.ConfigurationApplied);
                    OnProcess?.Invoke(this, new ProcessInfo(ProcessStatus.ConfigurationAppliedSuccessfully));
                }
                return true;
            }
            else
            {
                // Reached when a write or verification failed with StopOnError on, or when a
                // verification step returned false.
                Diagnostics.AddMessage(CommissioningStrings.ConfigurationAppliedFailed);
                OnProcess?.Invoke(this, new ProcessInfo(ProcessStatus.ConfigurationNotAppliedSuccessfully));
                return false;
            }
        }
        #endregion
        #region ApplyCloneConfig

        /// <summary>
        /// Builds a copy of the configuration bound to the parameter definitions shipped in the
        /// downloaded pack, so the values are written against the new application.
        /// </summary>
        private Configuration GetUpdatedConfiguration(Configuration configuration, RuntimeTarget target, SmartPacket packet)
        {
            Configuration fixConfiguration;

            // Obtener info del paquete
            CommissioningInfo commInfo = packet.TryGetCommissioningInfo();

            // Recrear parámetros de config
            Workspace workspace = new Workspace();
            // The workspace is built only from the pack's commissioning info, not from the
            // currently loaded project.
            workspace.Load(WorkspaceConverter.ToWorkspaceData(commInfo));

            // Crear fix
            fixConfiguration = new Configuration(configuration.Save(), workspace);

            // Agregar watcher
            CommissioningLayoutInfo parametersTable = commInfo.GetLayout("Parameters");
            // Without a "Parameters" layout no watches are attached; any parameter without a Watch
            // then fails in WriteParametersToDevice.
            if (parametersTable != null)
            {
                foreach (ParameterLayoutInfo layout in parametersTable.Parameters)
                {
                    // Layout entries with no matching parameter in the rebuilt configuration are
                    // skipped.
                    ConfigurationParameter param = fixConfiguration.GetParameter(layout.Name);
                    if (param != null)
                    {
                        // The watch ties the parameter to the target using the layout's location,
                        // and it is what later performs the write.
                        param.Watch = new ParameterWatch(target, param.Data, layout);
                    }
                }
            }

            return fixConfiguration;
        }

        #endregion
        #region Helper methods

        private void ClearDiagnostics()
        {
            Diagnostics.Clear();
        }

        /// <summary>
        /// Escribe una colección de parámetros y sus valores a escribir
        /// </summary>
        /// <param name="parametersToWrite"></param>
        /// <param name="onProgress"></param>
        /// <returns></returns>
        private bool WriteParametersToDevice(TupleList<Parameter, ValueUnion> parametersToWrite, Action<int, int> onProgress = null)
        {
            // Escribir valores
            foreach (Tuple<Parameter, ValueUnion> writeInfo in parametersToWrite)
            {
                // Progress is reported after every item, whether or not its write succeeded; with
                // 3 items the callback gets (1,3), (2,3) and (3,3).
                Parameter parameter = writeInfo.Item1;
                ValueUnion value = writeInfo.Item2;
                // Escribir valor usando el watcher
                if (parameter.Watch != null && parameter.Watch.Write(value))
                {
                    // watch
                    ApplyingValue?.Invoke(this, new ApplyingValueEventArgs(parameter, value));
                }
                else
                {
                    // Comprobar que el comm no este verificandolo
                    if (!Verify)
                    {
                        // The write error is recorded only when verification is off; with Verify
                        // on, the read-back step is relied on to report the parameter instead.
                        string errorMessage = string.Format(CommissioningStrings.UnableToSetParameter_0, parameter.Name);
                        Diagnostics.AddError(errorMessage, parameter.Name, value: parameter.Value);
                    }
                    // Chequear configurción
                    if (StopOnError)
                        return false;
                }
                // Notificar evolución
                onProgress?.Invoke(parametersToWrite.IndexOf(writeInfo) + 1, parametersToWrite.Count());
            }
            // Si no estan verificandolo (el comm ya lo hace) Verificar los datos leidos
            bool ok = true;
            // The verify pass reuses the same onProgress callback, so the reported progress starts
            // again from 1.
            if (Verify)
            {
                ok = VerifyParametersToDevice(parametersToWrite, onProgress);
            }

            return ok;
        }

        private bool VerifyParametersToDevice(TupleList<Parameter, ValueUnion> parametersToVerify, Action<int, int> onProgress = null)
        {

            // Verification is a second pass over the same list, started only after every write has
            // been attempted.
            OnProcess?.Invoke(this, new ProcessInfo(ProcessStatus.VerifyingParameters));

            // The message states the wait in VerifyDelay units before the pause starts.
            Diagnostics.AddMessage(string.Format(CommissioningStrings.WaitingBeforeVerify_0, VerifyDelay));
            // With the default VerifyDelay of 5, this calls TaskUtils.Delay(5000).
            TaskUtils.Delay(VerifyDelay * 1000);

            // Verificar valores
            int current = 0, total = parametersToVerify.Count;
            // The items are checked in write order, and each must be read back from its watch.
            foreach (Tuple<Parameter, ValueUnion> writeInfo in parametersToVerify)
            {
                Parameter parameter = writeInfo.Item1;
                ValueUnion value = writeInfo.Item2;
                // The expected value is rendered as text for the parameter's data kind, so the
                // comparison is text against text and not union against union.
                string textValue = value.ToText(parameter.DataKind);
                // A failed read is an error; with StopOnError off, the loop moves on to the next
                // parameter.
                if (!parameter.ReadWatchValue(out ValueUnion? readedValue))
                {
                    Diagnostics.AddError(string.Format(CommissioningStrings.UnableToGetParameter_0, parameter.Name), parameter.Name);
                    if (StopOnError)
                        return false;
                }
                else
                {
                    // Guardar
                    parameter.SavedValue = readedValue;
                    // Comparar
                    string savedValue = readedValue?.ToText(parameter.DataKind);
                    // The read value is stored as SavedValue before the comparison, so a
                    // mismatched device value is still kept; a null read gives null text and
                    // always mismatches.
                    if (textValue != savedValue)
                    {
                        // The message includes the expected text, the wait that was used and the
                        // value actually read.
                        string errorMessage = string.Format(CommissioningStrings.ParameterNotAssumeExpected_0_1_2_3, parameter.Name, textValue, VerifyDelay, savedValue);
                        Diagnostics.AddError(errorMessage, parameter.Name, value: textValue);
                        if (StopOnError)
                            return false;
                    }
                }
                // Notificar evolución
                current++;
                // current counts every item, including failed ones that did not stop the run, so
                // it ends equal to total.
                onProgress?.Invoke(current, total);
            }

            // With StopOnError off this returns true even after read errors or mismatches, and
            // ApplyConfig then reports the result as applied with warnings.
            return true;
        }

        /// <summary>
        /// Inicia el proceso de descarga de un binario
        /// </summary>
        /// <param name="binaryPack"></param>
        /// <param name="target"></param>
        /// <param name="onProgress"></param>
        /// <returns></returns>
        private bool DownloadBinaryPack(byte[] binaryPack, RuntimeTarget target, LoadingOperation operation = null, Action<int, int> onProgress = null)
        {
            // Aplicar archivo smart
            List<string> warnings = new List<string>();
            // Captured by the progress callback; it holds the total from DownloadStarted, so any
            // progress reported before that uses a total of 0.
            int tempTotal = 0;
            // Messages are sent in this order, disconnection first and then connection, for the
            // same target.
            Messenger.Instance.Send(new TargetMessage(TargetOperation.AfterDisconnection, target));
            Messenger.Instance.Send(new TargetMessage(TargetOperation.Connection, target));
            // A null or empty returned string means success; warnings arrive through the callback
            // and are collected while the download runs.
            string error = target.FullDownloadSmart(binaryPack, operation, warning => warnings.Add(warning), info =>
            {
                switch (info.Status)
                {
                    case CommMasterTypes.DownloadStatus.DownloadStarted:
                        tempTotal = info.Amount;
                        break;
                    case CommMasterTypes.DownloadStatus.DownloadProgress:
                        onProgress?.Invoke(info.Amount, tempTotal);
                        break;
                }
                return false;
            });
            // Agregar warnings
            warnings.ForEach(w => Diagnostics.AddMessage(w));
            // Aplicado incorrecto
            if (!string.IsNullOrEmpty(error))
            {
                // The download error is recorded as an error, and the caller then returns false
                // without applying any parameters.
                Diagnostics.AddError(error);
                return false;
            }
            // Sincronizar
            target.Synchronize();
            // Synchronize runs only after a download with no error.
            return true;
        }

        /// <summary>
        /// Static, so it is shared by every manager; GetSegmentAddress compares it with the
        /// master's current session.
        /// </summary>
        private static ushort masterSessionId;
        /// <summary>
        /// Segment base plus layout offset, plus 1 for WORD and 2 for DWORD; for a base of 4096 and
        /// offset 10, a DWORD gives 4096 + 10 + 2 = 4108.
        /// </summary>
        public static uint GetAddress(ParameterInfo parInfo, ParameterLayoutInfo layoutInfo, ICommMaster master)
        {
            uint address = GetSegmentAddress(layoutInfo.Segment, master) + layoutInfo.Offset;
            if (parInfo.DataKind == DataKind.WORD)
                address += 1;
            if (parInfo.DataKind == DataKind.DWORD)
                address += 2;

            return address;
        }


        public static uint GetSegmentAddress(SegmentKind segment, ICommMaster master)
        {
            // When the master's session id differs from the stored one, memory info is requested
            // from the master before the segment base is read.
            if (master.SessionID != masterSessionId)
                master.GetMemoryInfo();

            return GetSegmentAddress(master.MemoryInfo, segment);
        }

        /// <summary>
        /// A segment kind outside the six listed returns 0, so GetAddress then yields just the
        /// offset plus any data-kind adjustment.
        /// </summary>
        public static uint GetSegmentAddress(CommMasterTypes.MemoryInfo memoryInfo, SegmentKind segment)
        {
            switch (segment)
            {
                case SegmentKind.Constant:
                    return memoryInfo.ConstantAddress;
                case SegmentKind.Global:
                    return memoryInfo.GlobalAddress;
                case SegmentKind.Input:
                    return memoryInfo.InputAddress;
                case SegmentKind.Memory:
                    return memoryInfo.MemoryAddress;
                case SegmentKind.Output:
                    return memoryInfo.OutputAddress;
                case SegmentKind.Retain:
                    return memoryInfo.RetainAddress;
            }
            return 0;
        }
        #endregion

        #endregion
    }
}
