/*
 * Runs one acquisition cycle driven by an external configuration: the constructor reads patient
 * data from `_sidiinConfig`, finds or creates and opens that patient, creates and saves an order,
 * and checks that the output directories are writable, ending the application with code 1 if any
 * step fails. `Initialize` subscribes to device-availability and order-state events and publishes
 * a request for devices that match the order's take type. When devices arrive, `TryToAcquire`
 * writes a no-device result, starts a scan directly, or shows the exposure view for a choice. An
 * acquisition controller reports back through `FinishAction`, which picks the acquired volume or
 * raster image; `OnAcquisitionCompleted` then exports an image file and writes SIDIIN.out with an
 * error number. Afterwards the window is hidden and the model blocks on two named wait handles:
 * one reloads the configuration and starts a new cycle, the other shuts the application down.
 */
using OwsCore.Business.DeviceManagement.Contracts;
using OwsCore.Business.MediaManagement.Contracts;
using OwsCore.Business.MediaManagement.Contracts.Extensions;
using OwsCore.Business.MediaManagement.Contracts.ImportExport;
using OwsCore.Business.MediaManagement.Contracts.MediaBase;
using OwsCore.Business.MediaManagement.Contracts.MediaFrame.Base;
using OwsCore.Business.MediaManagement.Rendering;
using OwsCore.Business.Model.Contracts.MediaBaseDescriptor;
using OwsCore.Business.OrderManagement.Contracts;
using OwsCore.Business.PatientManagement.Contracts;
using OwsCore.Tools.Exceptions;
using OwsCore.Tools.Extensions;
using OwsCore.Tools.Extensions.Events.Contracts;
using OwsCore.Tools.Extensions.Logging.Contracts;
using OwsCore.Tools.Extensions.Media;
using OwsCore.Tools.Extensions.Media.Contracts;
using OwsCore.Tools.Extensions.Patient;
using OwsCore.Tools.Extensions.Threading;
using OwsCore.Tools.Order;
using OwsCore.Tools.Types;
using OwsCore.Business.MediaManagement.Contracts.Filters;
using OwsCore.Business.MediaManagement.Filters;
using OwsCore.Tools.TextRendering;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Evvovik.Sidexis.Business.Common.Contracts.Events.AcquisitionEvents;
using SIDIIN.License;
using Evvovik.Sidexis.Business.Common.Contracts.Import;
using SIDIIN.Presentation;

namespace SIDIIN.Business
{
    /// <summary>
    /// A model that implements the central logic for SIDIIN.
    /// </summary>
    public class SidiinModel : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Embedded image exported in place of a volume acquisition. The constructor checks that it
        /// is present, so a missing resource fails at startup rather than when a volume acquisition
        /// finishes.
        /// </summary>
        private const string VolumeAcquisitionInfoImageResourceName = "SIDIIN.Resources.SIDIIN.Sidiin_VolumeAcquisitionInfo.png";

        private readonly IDeviceManager _deviceManager;
        private readonly IOwsEventAggregator _eventAggregator;
        private readonly IImportFinishedRegistrar _importFinishedRegistrar;
        private readonly IOrderManager _orderManager;
        private readonly IMediaSummaryGateway _mediaSummaryGateway;
        private readonly IMediaManager _mediaManager;
        private readonly IPatientManager _patientManager;
        private readonly IMediaBaseDescriptorManager _mediaBaseDescriptorManager;
        private readonly IImporterExporterLocator _importerExporterLocator;
        private readonly IViewConductor _viewConductor;
        /// <summary>
        /// Called each time automatic post-processing runs with a frame configuration, to get the
        /// locator that turns stored view filter parameters into filter instances.
        /// </summary>
        private readonly Func<IFilterLocator> _filterLocatorFactory;

        private readonly ILogger _logger;

        private readonly SidiinConfig _sidiinConfig;
        private readonly SidiinOutput _sidiinOutput;

        /// <summary>
        /// When `CheckClientKey` returns false, exported raster images get a "DEMO" overlay.
        /// </summary>
        private readonly IRegNoLicenseController _regNoLicenseController;
        private readonly SidiinPipeServer _sidiinPipeServer;
        
        /// <summary>
        /// Holds only the devices whose `CheckAvailability` accepts the current order. It is
        /// cleared and refilled on each availability event. Its count decides whether a scan starts
        /// without UI and whether a finished order hides the window.
        /// </summary>
        private readonly List<IDeviceModel> _existingDeviceModels;
        private readonly SidiinInfo _sidiinInfo;

        /// <summary>
        /// Take type of the order when the device list was last built. `ShowSidiinApplication`
        /// compares the new order against it to decide whether the device list must be requested
        /// again.
        /// </summary>
        private string _lastTakeType;
        /// <summary>
        /// Set by `SetupPatientAndOrder` after the order is saved, and replaced with a freshly
        /// loaded model whenever its state changes.
        /// </summary>
        private IOrderModel _currentOrder;
        /// <summary>
        /// State seen at the previous change event for the current order. Only a step from
        /// `Processing` to `Finished` stops the running controller.
        /// </summary>
        private OrderState _lastOrderState;

        /// <summary>
        /// Controller of the acquisition in progress, or null when none runs. `OnClosing` uses the
        /// null case to decide between handing over to the controller and simply hiding.
        /// </summary>
        private IAcquisitionController _currentAcquisitionController;

        /// <summary>
        /// Creates a new Sidiin
        /// </summary>
        public SidiinModel(IDeviceManager deviceManager, 
            IOwsEventAggregator eventAggregator, 
            IImportFinishedRegistrar importFinishedRegistrar,
            IMediaSummaryGateway mediaSummaryGateway, 
            IMediaManager mediaManager, 
            IPatientManager patientManager, 
            IMediaBaseDescriptorManager mediaBaseDescriptorManager,
            IImporterExporterLocator importerExporterLocator,
            IViewConductor viewConductor,
            Func<IFilterLocator> filterLocatorFactory,
            IOrderManager orderManager, 
            ILoggerService loggerService, 
            IRegNoLicenseController regNoLicenseController, 
            SidiinConfig sidiinConfig,
            SidiinOutput sidiinOutput,
            SidiinInfo sidiinInfo)
        {
            _orderManager = orderManager;
            _logger = loggerService.GetLogger(GetType());
            _deviceManager = deviceManager;
            _eventAggregator = eventAggregator;
            _importFinishedRegistrar = importFinishedRegistrar;
            _mediaSummaryGateway = mediaSummaryGateway;
            _mediaManager = mediaManager;
            _patientManager = patientManager;
            _mediaBaseDescriptorManager = mediaBaseDescriptorManager;
            _importerExporterLocator = importerExporterLocator;
            _viewConductor = viewConductor;
            _filterLocatorFactory = filterLocatorFactory;
            _regNoLicenseController = regNoLicenseController;
            _sidiinConfig = sidiinConfig;
            _sidiinOutput = sidiinOutput;
            _sidiinInfo = sidiinInfo;

            // Fails construction with an exception if the placeholder image is not embedded,
            // before any patient or order is created.
            if (!Assembly.GetExecutingAssembly().GetManifestResourceNames().Contains(VolumeAcquisitionInfoImageResourceName))
                throw new Exception("Could not find resource stream: " + VolumeAcquisitionInfoImageResourceName);

            // Created before `SetupPatientAndOrder`, so the collection exists even when the
            // constructor leaves early.
            _existingDeviceModels = new List<IDeviceModel>();

            // On failure the application is ended with exit code 1 and the constructor returns, so
            // nothing after this block runs.
            if (!SetupPatientAndOrder())
            {
                _logger.Error("[SidiinModel] SetupPatientAndOrder returned with an error.");
                App.EndSidiinApplication(1);
                return;
            }

            // Writes and deletes a test file in the configuration directory and, when it differs,
            // in the image data directory.
            if (!CanWriteToOutputDirectories())
            {
                App.EndSidiinApplication(1);
                return;
            }

            // Created only after both checks pass; `Initialize` and every hide step use it.
            _sidiinPipeServer = new SidiinPipeServer();
        }


        /// <summary>
        /// Exposes the same list that `OnDirectDentalDevicesAvailable` clears and refills. The
        /// property change is raised after each refill so bound views reload it.
        /// </summary>
        public IReadOnlyCollection<IDeviceModel> ExistingDeviceModels
        {
            get
            {
                return _existingDeviceModels;
            }
        }

        public SidiinPipeServer PipeServer
        {
            get
            {
                return _sidiinPipeServer;
            }
        }

        /// <summary>
        /// Initializes this model.
        /// </summary>
        public void Initialize()
        {
            // Subscribes to the availability event before `RefreshXgDeviceModels` publishes the
            // device request, so the handler is registered whenever the answer arrives.
            _sidiinPipeServer.Initialize();
            _eventAggregator.GetEvent<DirectDentalDevicesAvailableEvent>().Subscribe(OnDirectDentalDevicesAvailable, OwsThreadOption.UiThread);
            RefreshXgDeviceModels();
            _eventAggregator.GetEvent<OrderStateChangedEvent>().Subscribe(OnOrderStateChanged, OwsThreadOption.UiThread, true);
            _logger.Info("[SidiinModel] Event 'DirectDentalIntegrateAvailableDevicesEvent' published.");
            // The exit handler only logs termination.
            Application.Current.Exit += delegate{
                _logger.Info("SIDIIN is terminating.");
            };
        }

        /// <summary>
        /// Notifies the pipe client first, then hides the window and blocks until one of the named
        /// wait handles is signaled, so the call returns only after a restart or a shutdown
        /// request.
        /// </summary>
        public void CloseProxyAndMinimizeWindow()
        {
            _sidiinPipeServer.WriteMessageToClient();
            MinimizeSidiinApplication();
        }

        /// <summary>
        /// Remembers the take type the list was built for, so `ShowSidiinApplication` can later
        /// tell whether a new order needs a new device request.
        /// </summary>
        private void OnDirectDentalDevicesAvailable(object obj)
        {
            _logger.Info("[OnDirectDentalDevicesAvailable] Event 'DirectDentalDevicesAvailableEvent' received.");
            _lastTakeType = _currentOrder.OrderMediaType.ClassicTakeType;
            _existingDeviceModels.Clear();
            // Keeps only devices that report themselves available for the current order; devices
            // that fail the check are dropped from the list.
            _existingDeviceModels.AddRange(_deviceManager.ExistingDeviceModels.Where(deviceModel => deviceModel.CheckAvailability(_currentOrder)));
            RaisePropertyChanged(() => ExistingDeviceModels);

            // Every refill of the device list immediately leads to an acquisition decision.
            TryToAcquire();
        }

        /// <summary>
        /// Chooses the controller by device kind. An `IDeviceModelWithView` device gets an
        /// `Eo2AcquisitionController`; an X-ray device implementing `IDeviceModelEx` gets an
        /// `XgAcquisitionController`. Any other device starts nothing.
        /// </summary>
        public void DoScan(IDeviceModel deviceModel)
        {
            if (deviceModel is IDeviceModelWithView)
            {
                // The EO2 controller receives the device count and an extra callback that clears
                // the current controller and returns to the exposure view without going through
                // `FinishAction`.
                StartController(() => _currentAcquisitionController = new Eo2AcquisitionController(_importFinishedRegistrar, _mediaSummaryGateway, _mediaManager, deviceModel, _currentOrder, _patientManager.CurrentPatientModel, _viewConductor, FinishAction, ExistingDeviceModels.Count, CloseProxyAndMinimizeWindow, () =>
                {
                    _currentAcquisitionController = null;
                    _viewConductor.ShowViewForModelType<ExposureViewModel>();
                }));
            }
            else if (deviceModel.IsXRayDevice && deviceModel is IDeviceModelEx)
            {
                StartController(() => _currentAcquisitionController = new XgAcquisitionController((IDeviceModelEx) deviceModel, _orderManager, _currentOrder, _patientManager.CurrentPatientModel, FinishAction, _viewConductor, CloseProxyAndMinimizeWindow));
            }
        }

        /// <summary>
        /// Creates and starts a controller. On any exception it shows a message box, logs the
        /// error, tries to stop the controller if one was assigned, logs a failed stop without
        /// rethrowing, clears the field and returns to the exposure view.
        /// </summary>
        private void StartController(Func<IAcquisitionController> controllerFactory)
        {
            try
            {
                _currentAcquisitionController = controllerFactory.Invoke();
                _currentAcquisitionController.Start();
            }
            catch (Exception exception)
            {
                MessageBox.Show("Could not start the acquisition on the selected device.");
                _logger.Error("Error calling DoScan on an EO2 device", exception);
                try
                {
                    if (_currentAcquisitionController != null)
                    {
                        _currentAcquisitionController.Stop();
                    }
                }
                catch (Exception stopException)
                {
                    _logger.Error("Could not stop the acquisition controller in the error case.", stopException);
                }
                _currentAcquisitionController = null;
                _viewConductor.ShowViewForModelType<ExposureViewModel>();
            }
        }

        /// <summary>
        /// Called by a controller with the acquired media and their Guids. The controller is
        /// stopped and cleared synchronously; the rest runs later on the UI dispatcher.
        /// </summary>
        private void FinishAction(IList<Tuple<IMediaBaseModel, Guid>> media, string proposedWorkspaceType)
        {
            _currentAcquisitionController.Stop();
            _currentAcquisitionController = null;

            new UIDispatcherContext().BeginInvoke(()=>
            {
                _viewConductor.ShowViewForModelType<ExposureViewModel>();
                // All media must share exactly one root node. `Single` throws if the list is empty
                // or spans several roots, and that exception is not covered by
                // `OnAcquisitionCompleted`'s handlers.
                var rootModel = media.Select(it => it.Item1.RootNode).Distinct().Single();
                // A volume anywhere under the root takes precedence. Only when none exists is a
                // plain raster image looked for. A null result reaches `OnAcquisitionCompleted`,
                // which then writes error 99.
                var acquisition = rootModel.GetSelfAndAllChildrenModels().FirstOrDefault(it => it is IVolumeModel);

                if (acquisition == null)
                {
                    acquisition = TryFindXRayRasterImageAcquisition(rootModel);
                }

                OnAcquisitionCompleted(acquisition);
            });
        }

        /// <summary>
        /// Ignores events before an order exists and events for other orders. The order is then
        /// reloaded, so the state compared below is the stored one.
        /// </summary>
        private void OnOrderStateChanged(OrderEventData orderEventData)
        {
            if (_currentOrder == null || _currentOrder.Guid != orderEventData.OrderGuid)
            {
                return;
            }

            _currentOrder = _orderManager.GetOrderModel(_currentOrder.Guid);

            // Finishing an order that was processing ends the acquisition. With exactly one device
            // the window hides and waits for the next signal; with several, the exposure view is
            // shown again for another choice.
            if (_currentOrder.State == OrderState.Finished && _lastOrderState == OrderState.Processing)
            {
                _currentAcquisitionController.Stop();
                _currentAcquisitionController = null;
           
                if (_existingDeviceModels.Count == 1)
                {
                    CloseProxyAndMinimizeWindow();
                }
                else
                {
                    _viewConductor.ShowViewForModelType<ExposureViewModel>();
                }
            }

            // Updated on every event for the current order, including those that do not stop the
            // controller.
            _lastOrderState = _currentOrder.State;
        }

        /// <summary>
        /// Flattens the root and its descendants. A single model must be a raster image, otherwise
        /// `Single` throws. A scan followed by a raster image returns the second model. Any other
        /// shape, such as three models or a raster image before a scan, gives null.
        /// </summary>
        private static IRasterImageModel TryFindXRayRasterImageAcquisition(IMediaBaseModelRoot media)
        {
            var models = media.MeAndDescendants().ToList();
            if (models.Count() == 1)
            {
                return models.OfType<IRasterImageModel>().Single();
            }
            if (models.Count() == 2 && models[0] is IScanModel && models[1] is IRasterImageModel)
            {
                return (IRasterImageModel)models[1];
            }
                    
            return null;

            
        }

        /// <summary>
        /// Removes any SIDIIN.out from a previous run before a new one is produced, then builds
        /// patient and order from the configuration. Returns false on any exception; callers then
        /// end the application with code 1.
        /// </summary>
        private bool SetupPatientAndOrder()
        {
            _sidiinOutput.DeleteSidiinOutIfExisting();

            var result = true;

            try
            {

                var patientInfo = new PatientInfo(_sidiinConfig.Patient_FirstName, _sidiinConfig.Patient_LastName,
                    _sidiinConfig.Patient_Birthdate, _sidiinConfig.Patient_Id, null);
                _logger.Info("PatientInfo after reading in file: " + patientInfo);

                // An existing patient that matches the configured data is reused; otherwise a new
                // one is created and saved before opening.
                var patientModel = _patientManager.FindExistingPatient(patientInfo);
                if (patientModel == null)
                {
                    patientModel = _patientManager.CreatePatientModel(patientInfo);
                    _patientManager.SavePatientModel(patientModel);
                }
                var currentPatient = _patientManager.OpenPatientModel(patientModel.Guid);
                _logger.Info(string.Format("Current patient guid: {0} , name: {1} , firstname: {2} , birthdate: {3}",
                    currentPatient.Guid,
                    currentPatient.LastName,
                    currentPatient.FirstName,
                    currentPatient.BirthDate.HasValue ? currentPatient.BirthDate.ToString() : "NULL"));

                // Opening the patient must also make it the patient manager's current patient,
                // because controllers are later given `CurrentPatientModel`. A mismatch throws and
                // turns the result into false.
                if (_patientManager.CurrentPatientModel != currentPatient)
                {
                    throw new OwsInvalidOperationException("CurrentPatient not equal");
                }

                // The configured region string followed by the type string is converted into a
                // logical name, which selects the media descriptor for the new order.
                var enumDescriptorModel = _mediaBaseDescriptorManager.GetByLogicalName(DDMediaTypeConverter.GetBaseLogicalNameForClassicTakeTypeOrder(_sidiinConfig.Info_Regio + _sidiinConfig.Info_Type));
                var orderModel = _orderManager.CreateOrderModel(currentPatient, enumDescriptorModel, OrderExecutionMode.DoctorTakeDirectly);
                // A tooth number is recorded only when the order has a region collection, the type
                // is a tooth type, and the region is a valid tooth number.
                if (orderModel.ClassicRegions != null && ClassicTakeTypeHelper.IsToothType(_sidiinConfig.Info_Type) && AnatomicRegionsHelper.IsValidToothNumber(_sidiinConfig.Info_Regio))
                {
                    orderModel.ClassicRegions.Add(_sidiinConfig.Info_Regio);
                }
                _orderManager.SaveOrder(orderModel);
                // Set only after a successful save, so a failed setup never leaves a half-built
                // order current.
                this._currentOrder = orderModel;
            }
            catch (Exception exception)
            {
                _logger.Error(string.Format("[SetupPatientAndOrder] An exception was caught during initialization: '{0}'", exception));
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Decides by device count. With none, a no-device result is written and the window hides.
        /// With one, the scan starts without UI. With more, the exposure view is shown.
        /// </summary>
        private void TryToAcquire()
        {
            _logger.Info(string.Format("[LogAcquisitionTypeAndRegio] Type:  '{0}'", _sidiinConfig.Info_Type));
            _logger.Info(string.Format("[LogAcquisitionTypeAndRegio] Regio: '{0}'", _sidiinConfig.Info_Regio));
            if (!_existingDeviceModels.Any())
            {
                _logger.Warn("[TryToAcquire] Couldn't find a suitable device. SIDIIN will hide now.");
                _sidiinOutput.WriteNoDeviceAvailableToSidiinOut();
                CloseProxyAndMinimizeWindow();
                return;
            }
            if (_existingDeviceModels.Count == 1)
            {

                _logger.Info("[TryToAcquire] One suitable device was found. Acquisition will start without showing SIDIIN UI.");

                // Only reached when the count is exactly one, so `Single` cannot throw here.
                DoScan(_existingDeviceModels.Single());
                return;
            }


            _logger.Info("[TryToAcquire] More than one suitable device were found. SIDIIN UI will be shown now.");
            
            _viewConductor.ShowViewForModelType<ExposureViewModel>();
        }

        /// <summary>
        /// Is invoked when an acquisition is completed. Transfers the acquisition data to SIDIIN.out and hides the application.
        /// </summary>
        private void OnAcquisitionCompleted(IMediaBaseModel mediaBaseModel)
        {
            // Maps each outcome to an error number in SIDIIN.out: a null model gives 99 with an
            // empty image path, missing acquisition info gives 37, and an unsupported model type
            // gives 99. The `finally` block notifies the pipe client and hides the window after
            // every path, including the early returns.
            try
            {
                if (mediaBaseModel == null)
                {
                    WriteToSidiinOutFile(null, Properties.Resources.Error_99, "99");
                    _logger.Error("[OnAcquisitionCompleted] Cannot process raster image because it is null.");
                    return;
                }

                if (mediaBaseModel.AcquisitionInfo == null)
                {
                    WriteToSidiinOutFile(mediaBaseModel, Properties.Resources.Error_37, "37");
                    _logger.Error("[OnAcquisitionCompleted] Cannot process raster image because the acquisition info is not loaded.");
                    return;
                }

                ExportableImage image;
                PixelFormat sourcePixelFormat;
                BitmapPalette sourcePalette;
                if (mediaBaseModel is IRasterImageModel)
                {
                    // Demo mode applies when the license client key check fails. Pixel format and
                    // palette are taken from the first decoded frame of the exported image.
                    image = ExportRasterImage((IRasterImageModel)mediaBaseModel, _sidiinConfig.Config_FileFormat, !_regNoLicenseController.CheckClientKey(), mediaBaseModel.AcquisitionInfo.MediaFrameConfiguration);
                    var bitmapFrame = image.BitmapDecoder.Frames[0];
                    sourcePixelFormat = bitmapFrame.Format;
                    sourcePalette = bitmapFrame.Palette;
                }
                else if (mediaBaseModel is IVolumeModel)
                {
                    // A volume is not exported itself. The embedded placeholder image is written
                    // instead, treated as 8-bit gray without a palette.
                    image = new ExportableImage(Assembly.GetExecutingAssembly().GetManifestResourceStream(VolumeAcquisitionInfoImageResourceName));
                    sourcePixelFormat = PixelFormats.Gray8;
                    sourcePalette = null;
                }
                else
                {
                    WriteToSidiinOutFile(null, Properties.Resources.Error_99, "99");
                    _logger.Error("[OnAcquisitionCompleted] Cannot process media because it is not a raster image and not a volume.");
                    return;
                }
                var destinationPixelFormat = DetermineDestinationPixelFormatAndPreventUnwantedConversion(sourcePixelFormat);

                // The image file is named by the model Guid inside the configured image data
                // directory. SIDIIN.out is written with error 0 only after this succeeds.
                new ImageConverter(_logger).WriteImageFile(_sidiinConfig.Config_ImageDataPath, _sidiinConfig.Config_FileFormat, mediaBaseModel.Guid, image, destinationPixelFormat, sourcePalette);
                WriteToSidiinOutFile(mediaBaseModel, Properties.Resources.Error_0, "0");

            }
            catch (TimeoutException exception)
            {
                WriteToSidiinOutFile(mediaBaseModel, Properties.Resources.Error_14, "14");
                _logger.Error(string.Format("[OnAcquisitionCompleted] Can't export acquired media. Exception: {0}", exception));
            }
            catch (InsufficientMemoryException exception)
            {
                WriteToSidiinOutFile(mediaBaseModel, Properties.Resources.Error_11, "11");
                _logger.Error(string.Format("[OnAcquisitionCompleted] Can't export acquired media. Exception: {0}", exception));
            }
            catch (UnauthorizedAccessException accessException)
            {
                WriteToSidiinOutFile(mediaBaseModel, Properties.Resources.Error_16, "16");
                _logger.Error(string.Format("[OnAcquisitionCompleted] Can't export acquired media. Exception: {0}", accessException));
            }
            catch (IOException ioException)
            {
                WriteToSidiinOutFile(mediaBaseModel, Properties.Resources.Error_31, "31");
                _logger.Error(string.Format("[OnAcquisitionCompleted] Can't export acquired media. Exception: {0}", ioException));
            }
            catch (Exception exception)
            {
                WriteToSidiinOutFile(mediaBaseModel, Properties.Resources.Error_99, "99");
                _logger.Error(string.Format("[OnAcquisitionCompleted] Can't export acquired media. Exception: {0}", exception));
            }
            finally
            {
                _sidiinPipeServer.WriteMessageToClient();
                MinimizeSidiinApplication();
            }
        }

        /// <summary>
        /// 8-bit gray and 8-bit indexed images are always kept as they are. Any other format is
        /// converted to `Gray8` only when `Config_fAssure8Bit` is set. For example, `Gray16` stays
        /// `Gray16` when the flag is off and becomes `Gray8` when it is on.
        /// </summary>
        private PixelFormat DetermineDestinationPixelFormatAndPreventUnwantedConversion(PixelFormat pixelFormat)
        {
            if (pixelFormat == PixelFormats.Gray8 || pixelFormat == PixelFormats.Indexed8)
            {
                return pixelFormat;
            }

            if (!_sidiinConfig.Config_fAssure8Bit)
            {
                return pixelFormat;
            }

            return PixelFormats.Gray8;
        }

        /// <summary>
        /// Writes the static file 'SIDIIN.out'.
        /// </summary>
        private void WriteToSidiinOutFile(IMediaBaseModel mediaBaseModel, string errorMessage, string errorNumber)
        {
            // The path is empty when there is no model. Otherwise the configured format is
            // appended directly to the Guid with no separator added, matching the name used when
            // the image file was written.
            _sidiinOutput.Config_ImageDataPathFile = mediaBaseModel == null
                ? String.Empty
                : Path.Combine(_sidiinConfig.Config_ImageDataPath,
                    mediaBaseModel.Guid + _sidiinConfig.Config_FileFormat);
            _sidiinOutput.Config_fAutoPostProcessed = _sidiinConfig.Config_fDoAutoPostProc;
            _sidiinOutput.Patient_LastName = _sidiinConfig.Patient_LastName;
            _sidiinOutput.Patient_FirstName = _sidiinConfig.Patient_FirstName;
            // A configured birthdate of 3 March 1985 is written as "19850303"; a missing one is
            // written as an empty string.
            _sidiinOutput.Patient_Birthdate = _sidiinConfig.Patient_Birthdate.HasValue
                ? _sidiinConfig.Patient_Birthdate.Value.ToString("yyyyMMdd")
                : String.Empty;
            _sidiinOutput.Patient_Id = _sidiinConfig.Patient_Id;
            // A doctor value already present in the output object is kept; the configured one is
            // used only when it is null.
            _sidiinOutput.Info_Doc = _sidiinOutput.Info_Doc ?? _sidiinConfig.Info_Doc;
            _sidiinOutput.Info_TubeVoltage = 0;
            var general = mediaBaseModel != null && mediaBaseModel.AcquisitionInfo != null
                ? mediaBaseModel.AcquisitionInfo.General
                : null;
            var classicTakeType = mediaBaseModel != null && mediaBaseModel.MediaDescriptor != null
                ? mediaBaseModel.MediaDescriptor.ClassicTakeType
                : null;
            // Region and type come from the acquisition's general info. Failing that, they are
            // derived from the descriptor's classic take type, and they are empty when neither is
            // available.
            _sidiinOutput.Info_Regio = general?.Region
                                       ??
                                       (String.IsNullOrEmpty(classicTakeType)
                                           ? String.Empty
                                           : ClassicTakeTypeHelper.GetRegio(
                                               classicTakeType));
            _sidiinOutput.Info_Type = general?.TakeType
                                      ??
                                      (String.IsNullOrEmpty(classicTakeType)
                                          ? String.Empty
                                          : ClassicTakeTypeHelper.GetType(
                                              classicTakeType));
            // Exposure values default to 0 and the sensor serial to an empty string when no
            // general acquisition info exists.
            _sidiinOutput.Info_XRayTime = general?.ExposureTime ?? 0;
            _sidiinOutput.Info_TubeCurrent = general?.XRayTubeCurrent ?? 0;
            _sidiinOutput.Info_TubeVoltage = general?.XRayTubeVoltage ?? 0;
            _sidiinOutput.Info_SensorSerial = general?.CameraSerial ?? String.Empty;
            // A blank error number is written as "0" and a blank message as the `Error_0` text, so
            // the file never carries empty error fields.
            _sidiinOutput.Info_ErrorNr = String.IsNullOrWhiteSpace(errorNumber) ? "0" : errorNumber;
            _sidiinOutput.Info_ErrorMsg = String.IsNullOrWhiteSpace(errorMessage)
                ? Properties.Resources.Error_0 : errorMessage;
            _sidiinOutput.Info_DebugInfo = String.Empty;
            _sidiinOutput.WriteDataToSidiinOut();
        }

        /// <summary>
        /// The exporter is chosen by the configured format string and cast to the raster exporter
        /// contract. The source image is the model's default source instance.
        /// </summary>
        private ExportableImage ExportRasterImage(IRasterImageModel rasterImageModel, string formatPostfix, bool demoMode, IMediaFrameConfiguration mediaFrameConfiguration)
        {
            var exporter = _importerExporterLocator.GetExporter(formatPostfix) as IRasterImageFileExporter;
            var rasterImage = rasterImageModel.GetDefaultSourceInstance().RasterImage;

            LRMarkerProcessor lrMarkerProcessor = null;

           
            try
            {
                // Post-processing runs only when `Config_fDoAutoPostProc` is 1. View filters and
                // brightness/contrast are applied only with a frame configuration. Filter
                // parameters without a matching filter are dropped, and missing brightness or
                // contrast counts as 0. The left/right marker step and any non-zero rotation apply
                // either way.
                if (_sidiinConfig.Config_fDoAutoPostProc == 1)
                {
                    if (mediaFrameConfiguration != null)
                    {
                        var filterLocator = _filterLocatorFactory();

                        var filters = mediaFrameConfiguration.ViewFilterParameter.Select(filterLocator.TryGetViewFilterInstance).Where(it => it != null).ToList();

                        rasterImage = filters.ApplyViewFilters(rasterImage);

                        var brightness = mediaFrameConfiguration.Brightness.HasValue ? mediaFrameConfiguration.Brightness.Value : 0;
                        var contrast = mediaFrameConfiguration.Contrast.HasValue ? mediaFrameConfiguration.Contrast.Value : 0;

                        rasterImage = new BCGProcessor(rasterImage, brightness, contrast, 0).Process();
                    }

                    lrMarkerProcessor = new LRMarkerProcessor(rasterImageModel, rasterImage);
                    rasterImage = lrMarkerProcessor.RasterImage;

                    var rotation = rasterImageModel.Rotation;
                    if (rotation != 0)
                    {
                        rasterImage = rasterImage.Rotate(rotation);
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error("Error when doing the post processing, message is: " + e.Message + ", Stack Trace is: " + e.StackTrace);
            }

            // Demo mode blends a centered "DEMO" text over the image on a separate STA thread,
            // because the WPF rendering objects used need one. The caller blocks on the event
            // until the thread finishes.
            if (demoMode)
            {
                Exception threadException = null;
                var evt = new AutoResetEvent(false);

                var thread = new Thread(() =>
                {
                    try
                    {
                        var textRenderer = new TextRenderer(new TextAnnotationItem("DEMO", Alignment2D.CenterCenter, new System.Windows.Point()),
                            rasterImage.Header.Format, rasterImage.Header.PixelWidth, rasterImage.Header.PixelHeight);
                        var compositor = new RasterImageCompositor(rasterImage);
                        compositor.Blend(textRenderer.Pixels, 0, 0, textRenderer.Width, textRenderer.Height);

                        rasterImage = compositor.CreateSnapshot();
                    }
                    catch (Exception exc)
                    {
                        _logger.Error(exc.Message, exc);

                        threadException = exc;
                    }
                    finally
                    {
                        evt.Set();
                    }
                });

                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                evt.WaitOne();
                evt.Dispose();

                if (threadException != null)
                {
                    // An exception from the rendering thread is rethrown on the calling thread, so
                    // `OnAcquisitionCompleted` maps it to an error number.
                    throw threadException;
                }
            }

            // Exports the final pixel data and header in the configured format and wraps the
            // result for decoding by the caller.
            return new ExportableImage(exporter.Export(rasterImage.PixelData, rasterImage.Header, formatPostfix, rasterImageModel, false));

        }

        /// <summary>
        /// Runs when the proxy handle is signaled. It re-reads the configuration directory from the
        /// command line, reloads the configuration file, and builds a new patient and order, ending
        /// the application with code 1 on failure.
        /// </summary>
        private void ShowSidiinApplication()
        {
            _sidiinInfo.SetPathFromCmdLineParams();
            _logger.Info($"Directory for Sidiin .ini files {_sidiinInfo.ConfigFileDirectory} ");
            _sidiinConfig.InitializeFromFile();
            if (!SetupPatientAndOrder())
            {
                _logger.Error("[SidiinModel] SetupPatientAndOrder returned with an error.");
                App.EndSidiinApplication(1);
                return;
            }

            // A changed take type needs a new device request, and `TryToAcquire` then follows from
            // the availability handler. An unchanged take type reuses the current device list and
            // decides immediately.
            if (_lastTakeType != _currentOrder.OrderMediaType.ClassicTakeType)
            {
                _lastTakeType = _currentOrder.OrderMediaType.ClassicTakeType;
                RefreshXgDeviceModels();
            }            
            else
            {
                TryToAcquire();
            }
        }

        /// <summary>
        /// Hides the window, then blocks the calling thread until a named handle is signaled. When
        /// called from the dispatcher, as after `FinishAction`, the UI thread stays blocked until a
        /// restart or shutdown request arrives.
        /// </summary>
        private void MinimizeSidiinApplication()
        {
            Application.Current.MainWindow.Hide();
            WaitForProxyEventWaitHandle();
        }

        private void WaitForProxyEventWaitHandle()
        {
            // Both handles are reset before waiting, so signals from before this point do not end
            // the wait immediately.
            var proxyEvent = GetEventWaitHandleForSidiinProxy();
            proxyEvent.Reset();
            var sidexisEvent = GetEventWaitHandleForSidexis();
            sidexisEvent.Reset();
            // `WaitAny` returns the index into the array: 0 for the Sidexis handle, 1 for the
            // proxy handle.
            var handleId = WaitHandle.WaitAny(new WaitHandle[] { sidexisEvent, proxyEvent });
            if (handleId == 0)
            {
                _logger.Info("SIDIIN has been shutdown by start of SIDEXIS");
                // Signals the proxy handle before shutting down, which releases any other waiter
                // on that named handle.
                proxyEvent.Set();
                Application.Current.Dispatcher.Invoke(() =>
                {
                   Application.Current.Shutdown();
                });
            }
            else if (handleId == 1)
            { 
                ShowSidiinApplication();
            }
        }

        /// <summary>
        /// Only publishes the request with the current order's take type. The device list itself is
        /// rebuilt only when `DirectDentalDevicesAvailableEvent` arrives.
        /// </summary>
        private void RefreshXgDeviceModels()
        {
            _eventAggregator.GetEvent<DirectDentalIntegrateAvailableDevicesEvent>().Publish(_currentOrder.OrderMediaType.ClassicTakeType);
        }

        /// <summary>
        /// Tests the configuration directory and, only when its path string differs from the image
        /// data path, that directory too. `filePathToTest` is set before each attempt so the log
        /// names the directory that failed. A missing directory and any other failure are logged
        /// differently, but both return false.
        /// </summary>
        private bool CanWriteToOutputDirectories()
        {
            var filePathToTest = string.Empty;
            try
            {
                filePathToTest = _sidiinInfo.ConfigFileDirectory;
                TryToWriteToDirectory(filePathToTest);
            }
            catch (DirectoryNotFoundException)
            {
                _logger.Error("[SidiinModel] CanWriteToOutputDirectories returned with an error.");
                _logger.Error("[SidiinModel] Directory " + filePathToTest + " does not exist. Sidiin will shutdown.");
                return false;
            }
            catch (Exception)
            {
                _logger.Error("[SidiinModel] CanWriteToOutputDirectories returned with an error.");
                _logger.Error("[SidiinModel] No permission to write to directory " + filePathToTest + " Sidiin will shutdown.");
                return false;
            }

            if (_sidiinInfo.ConfigFileDirectory != _sidiinConfig.Config_ImageDataPath)
            {
                try
                {
                    filePathToTest = _sidiinConfig.Config_ImageDataPath;
                    TryToWriteToDirectory(filePathToTest);
                }
                catch (DirectoryNotFoundException)
                {
                    _logger.Error("[SidiinModel] CanWriteToOutputDirectories returned with an error.");
                    _logger.Error("[SidiinModel] Directory " + filePathToTest + " does not exist. Sidiin will shutdown.");
                    return false;
                }
                catch (Exception)
                {
                    _logger.Error("[SidiinModel] CanWriteToOutputDirectories returned with an error.");
                    _logger.Error("[SidiinModel] No permission to write to directory " + filePathToTest + " Sidiin will shutdown.");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// A blank path or a missing directory is reported as `DirectoryNotFoundException`.
        /// Otherwise writing and then deleting accesstest.txt proves write and delete access; a
        /// file of that name already present would be appended to and then removed.
        /// </summary>
        private static void TryToWriteToDirectory(string filepath)
        {
            if (String.IsNullOrWhiteSpace(filepath) || (!Directory.Exists(filepath)))
            {
                throw new DirectoryNotFoundException();
            }
            
            var testFile = Path.Combine(filepath, "accesstest.txt");
            File.AppendAllText(testFile, "access test");
            File.Delete(testFile);
        }

        /// <summary>
        /// Both handles are named, so other processes can signal them by the same name.
        /// </summary>
        private EventWaitHandle GetEventWaitHandleForSidiinProxy()
        {
            return EventWaitHandleHelper.GetEventWaitHandle("SidiinProxyEvent", this._logger);
        }

        private EventWaitHandle GetEventWaitHandleForSidexis()
        {
            return EventWaitHandleHelper.GetEventWaitHandle("SidexisEvent", this._logger);
        }

        /// <summary>
        /// While an acquisition runs, the controller supplies an action that is queued to the
        /// thread pool and from there invoked on the UI dispatcher, so it runs after this closing
        /// call returns. Without a controller, the window is hidden and waits like after a finished
        /// acquisition.
        /// </summary>
        public void OnClosing()
        {
            if (_currentAcquisitionController != null)
            {
                Action actionAfterClose = _currentAcquisitionController.ExecuteOnClosing();
                ThreadPool.QueueUserWorkItem(o =>new UIDispatcherContext().Invoke(actionAfterClose));
            }
            else
            {
                CloseProxyAndMinimizeWindow();
            }
        }
    }
}
