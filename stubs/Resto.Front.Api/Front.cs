// Stand-in for iikoFront, the host program: an in-memory front that keeps orders, publishes each new
// or changed one, runs edit sessions, shows messages and prints documents (written out and kept), writes its log
// and loads a plug-in the way the front does, through a licence check that always refuses.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reflection;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;
using Resto.Front.Api.Exceptions;

namespace Resto.Front.Api
{
    public class Order : IOrder
    {
        public Guid Id { get; } = Guid.NewGuid();
        public int Number { get; internal set; }
        public Dictionary<string, string> ExternalData { get; } = new Dictionary<string, string>();
    }

    public sealed class DeliveryOrder : Order, IDeliveryOrder
    {
        public string Comment { get; set; }
        public string OriginName { get; set; }
        public TimeSpan Duration { get; set; }
        public bool IsProblem { get; set; }
        public string ProblemComment { get; set; }
    }

    public sealed class FrontLog : ILog
    {
        public List<string> Lines { get; } = new List<string>();

        public void Info(string message) => Write("INFO", message);

        public void Warn(string message) => Write("WARN", message);

        public void Error(string message) => Write("ERROR", message);

        public void Error(string message, Exception exception) => Write("ERROR", message + Environment.NewLine + exception);

        private void Write(string level, string message)
        {
            lock (Lines) Lines.Add(level + " " + message);
            Console.WriteLine(level + " " + message);
        }
    }

    /// <summary>The licence stand-in: no plug-in module is licensed on this front.</summary>
    public static class LicenseServer
    {
        public static bool IsLicensed(int moduleId) => false;
    }

    public sealed class Front : IOperationService, INotificationService, IPluginIntegrationService, IServiceProvider
    {
        private readonly List<Order> _orders = new List<Order>();
        private readonly Subject<EntityChangedEventArgs<IOrder>> _orderChanged = new Subject<EntityChangedEventArgs<IOrder>>();
        private bool _editing;

        public Front()
        {
            PluginContext.Log = Log;
            PluginContext.Operations = this;
            PluginContext.Notifications = this;
            PluginContext.Services = this;
            PluginContext.Integration = this;
        }

        public FrontLog Log { get; } = new FrontLog();

        /// <summary>The order open in the front's order editor, or null.</summary>
        public Order EditorOrder { get; set; }

        public Printer ReceiptPrinter { get; set; } = new Printer { Name = "Receipt printer" };

        public List<(string Kind, string Message, string Sender, TimeSpan? Timeout)> Messages { get; } = new List<(string, string, string, TimeSpan?)>();

        public List<Document> Printed { get; } = new List<Document>();

        public Terminal Terminal { get; } = new Terminal { Id = Guid.NewGuid(), Name = "Terminal 1" };

        public TerminalsGroup TerminalsGroup { get; } = new TerminalsGroup { Id = Guid.NewGuid(), Name = "Group 1" };

        public Restaurant Restaurant { get; } = new Restaurant { Name = "Restaurant", DepartmentCode = "1", CompanyName = "Company", DepartmentId = Guid.NewGuid() };

        // As on the front, a change made while a notification is handled is published after it.
        public IObservable<EntityChangedEventArgs<IOrder>> OrderChanged => _orderChanged.ObserveOn(Scheduler.CurrentThread);

        /// <summary>Loads a plug-in class as the front does: only when its licence module is licensed.</summary>
        public IFrontPlugin LoadPlugin(Type pluginType)
        {
            var moduleId = pluginType.GetCustomAttribute<PluginLicenseModuleIdAttribute>()?.ModuleId ?? 0;
            if (!LicenseServer.IsLicensed(moduleId))
            {
                Log.Error($"Plugin {pluginType.FullName} is not licensed (module {moduleId}): it is not started.");
                return null;
            }

            return (IFrontPlugin)Activator.CreateInstance(pluginType);
        }

        /// <summary>Takes a new order at the front and publishes it.</summary>
        public T TakeOrder<T>(T order) where T : Order
        {
            order.Number = _orders.Count + 1;
            _orders.Add(order);
            Publish(order);
            return order;
        }

        /// <summary>
        /// Any PIN gives credentials here, unlike iikoFront, which authenticates only a known
        /// user's PIN.
        /// </summary>
        public ICredentials AuthenticateByPin(string pin) => new Credentials();

        // No order is ever deleted on this front.
        public IReadOnlyList<IOrder> GetOrders(bool includeDeleted) => _orders.ToList();

        public IOrder GetOrderById(Guid orderId) => _orders.Single(order => order.Id == orderId);

        public IDeliveryOrder GetDeliveryOrderById(Guid orderId) => (IDeliveryOrder)GetOrderById(orderId);

        public void ChangeDeliveryDuration(TimeSpan duration, IDeliveryOrder order, ICredentials credentials) =>
            Publish(Editable<DeliveryOrder>(order), current => current.Duration = duration);

        public void ChangeDeliveryComment(string comment, IDeliveryOrder order, ICredentials credentials) =>
            Publish(Editable<DeliveryOrder>(order), current => current.Comment = comment);

        public IEditSession CreateEditSession() => new EditSession();

        public ISubmittedEntities SubmitChanges(ICredentials credentials, IEditSession editSession)
        {
            var session = (EditSession)editSession;
            var orders = session.Changes.Select(change => Editable<Order>(change.Order)).ToList();
            for (var i = 0; i < orders.Count; i++)
                Publish(orders[i], session.Changes[i].Apply);
            return session;
        }

        public string TryGetOrderExternalDataByKey(IOrder order, string key) =>
            ((Order)GetOrderById(order.Id)).ExternalData.TryGetValue(key, out var value) ? value : null;

        public void TryEditCurrentOrder(Action<(IOrder order, IOperationService operationService)> edit)
        {
            if (EditorOrder == null)
                throw new NotSupportedException("No order is open in the order editor.");

            _editing = true;
            try
            {
                edit((EditorOrder, this));
            }
            finally
            {
                _editing = false;
            }
        }

        public void AddErrorMessage(string message, string sender, TimeSpan? timeout) => Show("ERROR", message, sender, timeout);

        public void AddNotificationMessage(string message, string sender, TimeSpan? timeout) => Show("INFO", message, sender, timeout);

        public void AddWarningMessage(string message, string sender, TimeSpan? timeout) => Show("WARN", message, sender, timeout);

        public Printer TryGetDocumentPrinter() => ReceiptPrinter;

        public void Print(Printer printer, Document document)
        {
            if (printer == null)
                throw new InvalidOperationException("No receipt printer.");

            Printed.Add(document);
            Console.WriteLine($"[{printer.Name}] {document.Markup}");
        }

        public Terminal GetHostTerminal() => Terminal;

        public TerminalsGroup GetHostTerminalsGroup() => TerminalsGroup;

        public Restaurant GetHostRestaurant() => Restaurant;

        public object GetService(Type serviceType) => serviceType.IsInstanceOfType(this) ? this : null;

        private void Show(string kind, string message, string sender, TimeSpan? timeout)
        {
            Messages.Add((kind, message, sender, timeout));
            Console.WriteLine($"[{kind} {sender}, {timeout}] {message}");
        }

        private void Publish<T>(T order, Action<T> change = null) where T : Order
        {
            change?.Invoke(order);
            _orderChanged.OnNext(new EntityChangedEventArgs<IOrder>(order));
        }

        // An order open in the editor can only be changed through the editor.
        private T Editable<T>(object order) where T : Order
        {
            var current = (T)GetOrderById(((IOrder)order).Id);
            if (current == EditorOrder && !_editing)
                throw new EntityAlreadyInUseException($"Order {current.Number} is open in the order editor.");
            return current;
        }

        private sealed class Credentials : ICredentials { }

        private sealed class EditSession : IEditSession, ISubmittedEntities
        {
            internal readonly List<(object Order, Action<Order> Apply)> Changes = new List<(object, Action<Order>)>();

            public void ChangeDeliveryProblemComment(string comment, IDeliveryOrderStub order) =>
                Changes.Add((order, current => ((DeliveryOrder)current).ProblemComment = comment));

            public void ChangeDeliveryProblemStatus(bool isProblem, IDeliveryOrderStub order) =>
                Changes.Add((order, current => ((DeliveryOrder)current).IsProblem = isProblem));

            public void AddOrderExternalData(string key, string value, bool isPublic, IOrder order) =>
                Changes.Add((order, current => current.ExternalData[key] = value));
        }
    }
}
