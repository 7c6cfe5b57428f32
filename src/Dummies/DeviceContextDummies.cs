/*
 * Provides do-nothing implementations of host interfaces, so that components which require them
 * can be built without the real services. Methods return default values, false, empty sequences or
 * nothing, with two exceptions: every workflow manager method throws NotSupportedException, and
 * the HIPAA configuration allows every patient field.
 */
using System;
using System.Collections.Generic;
using OwsCore.Shell.Contracts.UserInput;
using Evvovik.Sidexis.Business.Common.Contracts.Configuration.PatientManagement;
using Evvovik.Sidexis.Business.Common.Contracts.Import;
using Evvovik.Sidexis.Business.Common.Contracts.MediaFrame;
using Evvovik.Sidexis.Business.Common.Contracts.Reporting;
using Evvovik.Sidexis.Business.Common.Contracts.Workflow;
using OwsCore.Business.MediaManagement.Contracts.Viewset;
using OwsCore.Shell.Widgets.Contracts;

namespace SIDIIN.Dummies
{
    public class WidgetCatalogRegistrationDummy : IWidgetCatalogRegistration
    {
        /// <summary>
        /// Ignores every argument, so no widget becomes available.
        /// </summary>
        public void RegisterWidget<TWidget>(string widgetName, WidgetCategories category, 
            IEnumerable<IRegistrationCategory> registrationCategories) where TWidget : IWidgetModel
        {}
    }

    public class WorkflowManagerDummy : IWorkflowManager
    {
        /// <summary>
        /// Every member below throws NotSupportedException, so any code path that reaches the
        /// workflow manager fails rather than doing nothing.
        /// </summary>
        public TWorkflowStep RetrieveWorkflowStep<TWorkflowStep>()
            where TWorkflowStep : IWorkflowStep
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Throws as well, so even the Try form gives no result.
        /// </summary>
        public TWorkflowStep TryRetrieveWorkflowStep<TWorkflowStep>()
            where TWorkflowStep : IWorkflowStep
        {
            throw new NotSupportedException();
        }

        public bool CanPerformWorkflowStep<TStep, TPayload>(TPayload input) 
            where TStep : IWorkflowStep<TPayload>
        {
            throw new NotSupportedException();
        }

        public bool CanPerformWorkflowStep<TStep>()
            where TStep : IWorkflowStep
        {
            throw new NotSupportedException();
        }

        public void PerformWorkflowStep<TStep, TPayload>(TPayload input) 
            where TStep : IWorkflowStep<TPayload>
        {
            throw new NotSupportedException();
        }

        public void PerformWorkflowStep<TStep>()
            where TStep : IWorkflowStep
        {
            throw new NotSupportedException();
        }

        public void EnableWorkflow()
        {
            throw new NotSupportedException();
        }

        public void DisableWorkflow()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// These are not assigned in this class, so they read null and false.
        /// </summary>
        public IWorkflowStep ActiveWorkflowStep { get; private set; }
        public bool IsWorkflowEnabled { get; private set; }
        public event Action<bool> EnableWorkflowChanged;
        public event Action<ActiveWorkflowChangedEvent> ActiveWorkflowChanged;
    }

   
    internal class HipaaConfigDummy : IHipaaConfiguration
    {
        /// <summary>
        /// All five flags return true, so birth date, card id, first and last name and patient
        /// image are shown.
        /// </summary>
        public bool ShowBirthDate { get { return true; } }
        public bool ShowCardId { get { return true; } }
        public bool ShowFirstName { get { return true; } }
        public bool ShowLastName { get { return true; } }
        public bool ShowPatientImage { get { return true; } }
    }

    public class ViewsetRepositoryDummy : IViewsetRepository
    {
        /// <summary>
        /// The create, load and get methods return the default of their result type and store
        /// nothing; the save, attach, detach and delete methods discard their arguments.
        /// </summary>
        public OwsCore.Business.MediaManagement.Contracts.MediaBase.IScanModel CreateViewsetScanModel(OwsCore.Business.PatientManagement.Contracts.IPatientModel patient, OwsCore.Business.OrderManagement.Contracts.IOrderModel order, string name, System.Windows.Media.Imaging.BitmapSource preview)
        {
            return default(OwsCore.Business.MediaManagement.Contracts.MediaBase.IScanModel);
        }

        public OwsCore.Data.Dto.Viewsets.ViewsetDto Load(OwsCore.Business.MediaManagement.Contracts.MediaBase.IScanModel model)
        {
            return default(OwsCore.Data.Dto.Viewsets.ViewsetDto);
        }

        public void Save(OwsCore.Business.MediaManagement.Contracts.MediaBase.IScanModel model, OwsCore.Data.Dto.Viewsets.ViewsetDto metaData)
        {}

        public OwsCore.Data.Dto.Viewsets.ViewsetDto LoadMetadata(OwsCore.Business.MediaManagement.Contracts.MediaBase.IScanModel model)
        {
            return default(OwsCore.Data.Dto.Viewsets.ViewsetDto);
        }

        public void SaveMetadata(OwsCore.Business.MediaManagement.Contracts.MediaBase.IScanModel model, OwsCore.Data.Dto.Viewsets.ViewsetDto metaData)
        {}

        /// <summary>
        /// yield break gives an empty sequence rather than null, so callers can enumerate it
        /// directly.
        /// </summary>
        public IEnumerable<OwsCore.Business.MediaManagement.Contracts.MediaBase.MediaSummaryExtensions.MediaSummaryContainer.Types.IMediaSummaryContainer> GetContainedMediaSummaries(OwsCore.Data.Dto.Viewsets.ViewsetDto viewsetDto)
        {
            yield break;
        }

        public void AttachViewBoxDtoAsMetadata(OwsCore.Business.OrderManagement.Contracts.IOrderModel orderModel, OwsCore.Data.Dto.Viewsets.ViewBoxDto viewBoxDto)
        {}

        public void DetachViewBoxDtoAsMetadata(OwsCore.Business.OrderManagement.Contracts.IOrderModel orderModel, OwsCore.Data.Dto.Viewsets.ViewBoxDto viewBoxDto)
        {}

        public OwsCore.Data.Dto.Viewsets.ViewBoxDto TryGetViewBoxDtoFromOrderMetaData(OwsCore.Business.OrderManagement.Contracts.IOrderModel orderModel)
        {
            return default(OwsCore.Data.Dto.Viewsets.ViewBoxDto);
        }

        public OwsCore.Data.Dto.Viewsets.ViewBoxDto GetViewBoxDtoFromOrderMetaData(OwsCore.Business.OrderManagement.Contracts.IOrderModel orderModel)
        {
            return default(OwsCore.Data.Dto.Viewsets.ViewBoxDto);
        }


        /// <summary>
        /// Reports no metadata for any model, in line with the loads above that return defaults.
        /// </summary>
        public bool HasMetadata(OwsCore.Business.MediaManagement.Contracts.MediaBase.IScanModel model)
        {
            return false;
        }

        public void DeleteMetadata(OwsCore.Business.MediaManagement.Contracts.MediaBase.IScanModel model)
        {}
    }
}

namespace SIDIIN.Dummies
{
    public class UserInputControllerDummy : IUserInputController
    {
        /// <summary>
        /// All three locks return null. A using block on the result still works because C# skips
        /// Dispose for null, but calling Dispose directly throws NullReferenceException.
        /// </summary>
        public IDisposable Lock(Func<IDisposable, object> viewFactory = null, bool deactivateMainWindow = false, bool isAppClosable = false)
        {
            return default(IDisposable);
        }

        public IDisposable LockWithProgress()
        {
            return default(IDisposable);
        }

        public IDisposable LockWithNotActivatableMainWindow()
        {
            return default(IDisposable);
        }
    }

    internal class PrintWorkflowDummy : IPrintWorkflow
    {
        /// <summary>
        /// Ignores the object, so nothing is printed.
        /// </summary>
        public void Start(object printObject)
        { }
    }
}
