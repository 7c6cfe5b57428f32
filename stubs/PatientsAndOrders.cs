// Plain stand-in for the host platform's patient and order management. Patients and orders live
// in memory for as long as the process runs.
using System;
using System.Collections.Generic;
using System.Linq;
using OwsCore.Business.Model.Contracts.MediaBaseDescriptor;
using OwsCore.Business.OrderManagement.Contracts;
using OwsCore.Business.PatientManagement.Contracts;
using OwsCore.Tools.Extensions.Events.Contracts;
using OwsCore.Tools.Extensions.Patient;
using OwsCore.Tools.Order;

namespace OwsCore.Tools.Extensions.Patient
{
    public class PatientInfo
    {
        public PatientInfo(string firstName, string lastName, DateTime? birthDate, string patientId, string cardId)
        {
            FirstName = firstName;
            LastName = lastName;
            BirthDate = birthDate;
            PatientId = patientId;
            CardId = cardId;
        }

        public string FirstName { get; private set; }
        public string LastName { get; private set; }
        public DateTime? BirthDate { get; private set; }
        public string PatientId { get; private set; }
        public string CardId { get; private set; }

        public override string ToString()
        {
            return $"ID '{PatientId}', name '{LastName}', first name '{FirstName}', birthdate '{BirthDate:yyyyMMdd}', card ID '{CardId}'";
        }
    }

    public static class AnatomicRegionsHelper
    {
        /// <summary>
        /// Two-digit FDI numbers: quadrants 1 to 4 hold permanent teeth 1 to 8, quadrants 5 to 8
        /// deciduous teeth 1 to 5. For example "48" and "85" are valid, "49" and "86" are not.
        /// </summary>
        public static bool IsValidToothNumber(string regio)
        {
            if (regio == null || regio.Length != 2 || !char.IsDigit(regio[0]) || !char.IsDigit(regio[1]))
            {
                return false;
            }
            int quadrant = regio[0] - '0';
            int tooth = regio[1] - '0';
            return quadrant >= 1 && tooth >= 1 && (quadrant <= 4 ? tooth <= 8 : quadrant <= 8 && tooth <= 5);
        }
    }
}

namespace OwsCore.Business.PatientManagement.Contracts
{
    public interface IPatientClosable
    {
    }

    public interface IPatientModel
    {
        Guid Guid { get; }
        string LastName { get; }
        string FirstName { get; }
        DateTime? BirthDate { get; }
    }

    public interface IPatientManager
    {
        IPatientModel CurrentPatientModel { get; }
        IPatientModel FindExistingPatient(PatientInfo info);
        IPatientModel CreatePatientModel(PatientInfo info);
        void SavePatientModel(IPatientModel patient);
        IPatientModel OpenPatientModel(Guid patientGuid);
    }
}

namespace OwsCore.Business.PatientManagement
{
    public class PatientManager : IPatientManager
    {
        private readonly List<PatientModel> _patients = new List<PatientModel>();

        public IPatientModel CurrentPatientModel { get; private set; }

        /// <summary>
        /// With a patient ID, the saved patient with that ID; without one, the saved patient with
        /// the same names and birthdate; otherwise null.
        /// </summary>
        public IPatientModel FindExistingPatient(PatientInfo info)
        {
            return _patients.FirstOrDefault(p => string.IsNullOrEmpty(info.PatientId)
                ? p.FirstName == info.FirstName && p.LastName == info.LastName && p.BirthDate == info.BirthDate
                : p.Info.PatientId == info.PatientId);
        }

        public IPatientModel CreatePatientModel(PatientInfo info)
        {
            return new PatientModel(Guid.NewGuid(), info);
        }

        public void SavePatientModel(IPatientModel patient)
        {
            if (!_patients.Contains(patient))
            {
                _patients.Add((PatientModel)patient);
            }
        }

        /// <summary>
        /// Makes the saved patient the current one. An unknown guid throws.
        /// </summary>
        public IPatientModel OpenPatientModel(Guid patientGuid)
        {
            CurrentPatientModel = _patients.Single(p => p.Guid == patientGuid);
            return CurrentPatientModel;
        }

        private class PatientModel : IPatientModel
        {
            public PatientModel(Guid guid, PatientInfo info)
            {
                Guid = guid;
                Info = info;
            }

            public Guid Guid { get; private set; }
            public PatientInfo Info { get; private set; }
            public string LastName { get { return Info.LastName; } }
            public string FirstName { get { return Info.FirstName; } }
            public DateTime? BirthDate { get { return Info.BirthDate; } }
        }
    }
}

namespace OwsCore.Tools.Order
{
    public enum OrderState
    {
        Planned,
        Dispatched,
        WorkInProgress,
        Processing,
        Finished
    }

    public enum OrderExecutionMode
    {
        DoctorTakeDirectly
    }
}

namespace OwsCore.Business.OrderManagement.Contracts
{
    public interface IOrderModel
    {
        Guid Guid { get; }
        OrderState State { get; }
        IMediaBaseDescriptorModel OrderMediaType { get; }
        ICollection<string> ClassicRegions { get; }
    }

    public interface IOrderManager
    {
        IOrderModel CreateOrderModel(IPatientModel patient, IMediaBaseDescriptorModel descriptor, OrderExecutionMode mode);
        void SaveOrder(IOrderModel order);
        IOrderModel GetOrderModel(Guid orderGuid);
        void SetOrderState(IOrderModel order, OrderState state);
    }

    public class OrderEventData
    {
        public OrderEventData(Guid orderGuid)
        {
            OrderGuid = orderGuid;
        }

        public Guid OrderGuid { get; private set; }
    }

    public class OrderStateChangedEvent : OwsPubSubEvent<OrderEventData>
    {
    }
}

namespace OwsCore.Business.OrderManagement
{
    public class OrderManager : IOrderManager
    {
        private readonly IOwsEventAggregator _eventAggregator;
        private readonly Dictionary<Guid, IOrderModel> _orders = new Dictionary<Guid, IOrderModel>();

        public OrderManager(IOwsEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        /// <summary>
        /// A new Planned order for the descriptor's classic take type, with an empty region list.
        /// </summary>
        public IOrderModel CreateOrderModel(IPatientModel patient, IMediaBaseDescriptorModel descriptor, OrderExecutionMode mode)
        {
            return new OrderModel { Guid = Guid.NewGuid(), State = OrderState.Planned, OrderMediaType = descriptor, ClassicRegions = new List<string>() };
        }

        public void SaveOrder(IOrderModel order)
        {
            _orders[order.Guid] = order;
        }

        public IOrderModel GetOrderModel(Guid orderGuid)
        {
            return _orders[orderGuid];
        }

        public void SetOrderState(IOrderModel order, OrderState state)
        {
            ((OrderModel)order).State = state;
            _eventAggregator.GetEvent<OrderStateChangedEvent>().Publish(new OrderEventData(order.Guid));
        }

        private class OrderModel : IOrderModel
        {
            public Guid Guid { get; set; }
            public OrderState State { get; set; }
            public IMediaBaseDescriptorModel OrderMediaType { get; set; }
            public ICollection<string> ClassicRegions { get; set; }
        }
    }
}
