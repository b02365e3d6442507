// Stand-in for iikoFront's API (Resto.Front.Api), which no registry here serves: the types and
// members that QuademexPlugin calls, written from those calls. The in-memory front is in Front.cs.
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;

namespace Resto.Front.Api
{
    public static class PluginContext
    {
        public static ILog Log { get; internal set; }
        public static IOperationService Operations { get; internal set; }
        public static INotificationService Notifications { get; internal set; }
        public static IServiceProvider Services { get; internal set; }
        public static IPluginIntegrationService Integration { get; internal set; }
    }

    public interface IFrontPlugin : IDisposable { }

    public interface IPluginIntegrationService { }

    public interface ILog
    {
        void Info(string message);
        void Warn(string message);
        void Error(string message);
        void Error(string message, Exception exception);
    }

    public interface INotificationService
    {
        IObservable<EntityChangedEventArgs<IOrder>> OrderChanged { get; }
    }

    public interface IOperationService
    {
        ICredentials AuthenticateByPin(string pin);
        IReadOnlyList<IOrder> GetOrders(bool includeDeleted);
        IOrder GetOrderById(Guid orderId);
        IDeliveryOrder GetDeliveryOrderById(Guid orderId);
        void ChangeDeliveryDuration(TimeSpan duration, IDeliveryOrder order, ICredentials credentials);
        void ChangeDeliveryComment(string comment, IDeliveryOrder order, ICredentials credentials);
        IEditSession CreateEditSession();
        ISubmittedEntities SubmitChanges(ICredentials credentials, IEditSession editSession);
        string TryGetOrderExternalDataByKey(IOrder order, string key);
        void TryEditCurrentOrder(Action<(IOrder order, IOperationService operationService)> edit);
        void AddErrorMessage(string message, string sender, TimeSpan? timeout);
        void AddNotificationMessage(string message, string sender, TimeSpan? timeout);
        void AddWarningMessage(string message, string sender, TimeSpan? timeout);
        Printer TryGetDocumentPrinter();
        void Print(Printer printer, Document document);
        Terminal GetHostTerminal();
        TerminalsGroup GetHostTerminalsGroup();
        Restaurant GetHostRestaurant();
    }
}

namespace Resto.Front.Api.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(int moduleId) => ModuleId = moduleId;

        public int ModuleId { get; }
    }
}

namespace Resto.Front.Api.Data.Common
{
    public sealed class EntityChangedEventArgs<T>
    {
        public EntityChangedEventArgs(T entity) => Entity = entity;

        public T Entity { get; }
    }
}

namespace Resto.Front.Api.Data.Orders
{
    /// <summary>
    /// Only Id and Number are declared here; iikoFront's IOrder has many more members, such as the
    /// order's items and status.
    /// </summary>
    public interface IOrder
    {
        Guid Id { get; }
        int Number { get; }
    }

    public interface IDeliveryOrder : IOrder, IDeliveryOrderStub
    {
        string Comment { get; }
        string OriginName { get; }
    }
}

namespace Resto.Front.Api.Data.Print
{
    public sealed class Printer
    {
        public string Name { get; set; }
    }

    public sealed class Document
    {
        public XElement Markup { get; set; }
    }
}

namespace Resto.Front.Api.Data.Organization
{
    public sealed class Terminal
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    public sealed class TerminalsGroup
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    public sealed class Restaurant
    {
        public string Name { get; set; }
        public string DepartmentCode { get; set; }
        public string CompanyName { get; set; }
        public Guid DepartmentId { get; set; }
    }
}

namespace Resto.Front.Api.Data.Security
{
    public interface ICredentials { }
}

namespace Resto.Front.Api.Editors
{
    public interface ISubmittedEntities { }

    public interface IEditSession
    {
        void ChangeDeliveryProblemComment(string comment, IDeliveryOrderStub order);
        void ChangeDeliveryProblemStatus(bool isProblem, IDeliveryOrderStub order);
        void AddOrderExternalData(string key, string value, bool isPublic, IOrder order);
    }
}

namespace Resto.Front.Api.Editors.Stubs
{
    public interface IDeliveryOrderStub { }
}

namespace Resto.Front.Api.Exceptions
{
    public sealed class EntityAlreadyInUseException : Exception
    {
        public EntityAlreadyInUseException(string message) : base(message) { }
    }
}
