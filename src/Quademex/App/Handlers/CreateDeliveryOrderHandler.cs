/*
 * Watches order changes and picks out each delivery order seen for the first time. In its comment
 * it looks for a single duration token, applies it as the delivery duration and removes it from
 * the comment. Orders that exist at construction are recorded up front, so only later ones are
 * processed. The subscription stays active until Dispose.
 */
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Threading;
using Resto.Front.Api.Data.Common;
using Polly;
using Resto.Front.Api.Exceptions;
using Serilog;

namespace Plugin.Quademex.App.Handlers
{
    public sealed class CreateDeliveryOrderHandler : IDisposable
    {
        /// <summary>
        /// Ids of orders that existed at start-up or have already been handled. The list only
        /// grows, and every change event checks it with Contains.
        /// </summary>
        private readonly List<Guid> _createdOrderIds;

        private readonly IDisposable _subscriptions;

        internal CreateDeliveryOrderHandler()
        {
            // Seeding with current orders keeps the first change event of an existing order from
            // being taken as a creation.
            _createdOrderIds = PluginContext.Operations.GetOrders(false).Select(item => item.Id).ToList();

            _subscriptions = new System.Reactive.Disposables.CompositeDisposable(
                PluginContext.Notifications.OrderChanged.Subscribe(OnOrderCreated));
        }

        private void OnOrderCreated(EntityChangedEventArgs<IOrder> arg)
        {
            try
            {
                // OrderChanged fires for every edit, so an order is handled only on its first
                // event.
                if (_createdOrderIds.Contains(arg.Entity.Id))
                {
                    return;
                }

                try
                {
                    if (arg.Entity is IDeliveryOrder order)
                    {
                        OnDeliveryOrderCreated(order);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, ex.Message);
                }
                finally
                {
                    // The id is recorded even when handling failed or the order was not a
                    // delivery, so no order is handled twice.
                    _createdOrderIds.Add(arg.Entity.Id);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
            }
        }

        private void OnDeliveryOrderCreated(IDeliveryOrder deliveryOrder)
        {
            try
            {
                Log.Information("Принят заказ доставки {OrderNumber}:{OrderId}. Origin name:{OriginName}. Comment: {Comment}.", deliveryOrder.Number, deliveryOrder.Id, deliveryOrder.OriginName, deliveryOrder.Comment);

                string comment = deliveryOrder.Comment ?? "";
                // For the comment 'Call at door %duration:45%', the one match is %duration:45%,
                // the parsed number is 45 and the new comment is 'Call at door '.
                Regex regex = new Regex("(%(duration):\\d*%)");
                MatchCollection matches = regex.Matches(comment);
                // Zero tokens and several tokens both go to the not-found branch. A token with no
                // digits, such as %duration:%, fails the parse and changes nothing.
                if (matches.Count == 1)
                {
                    var newComment = comment.Replace(matches[0].Value, "");
                    if (int.TryParse(matches[0].Value.Replace("%", "").Replace("duration:", ""), out int duration))
                    {
                        // While the order is locked, the block is retried up to 20 more times five
                        // seconds apart. The last failure reaches the outer catch and is logged.
                        Policy.Handle<EntityAlreadyInUseException>()
                        .WaitAndRetry(20,
                          x => TimeSpan.FromSeconds(5),
                          onRetry: (exception, timeSpan, retryNumber, context) =>
                          {
                              Log.Information("Change delivery duration failed. ErrorType={ErrorType}. ErrorMessage={ErrorMessage}. Waiting {TimeSpan} before retrying. Attempt number {RetryNumber}.", exception.GetType(), exception.Message, timeSpan, retryNumber);
                          }
                          ).Execute(() =>
                          {
                              var newDuration = TimeSpan.FromMinutes(duration);
                              // Each change creates a new order version, so the order is fetched
                              // again before each call.
                              deliveryOrder = PluginContext.Operations.GetDeliveryOrderById(deliveryOrder.Id);
                              PluginContext.Operations.ChangeDeliveryDuration(newDuration, deliveryOrder, PluginContext.Credentials);

                              deliveryOrder = PluginContext.Operations.GetDeliveryOrderById(deliveryOrder.Id);
                              PluginContext.Operations.ChangeDeliveryComment(newComment, deliveryOrder, PluginContext.Credentials);

                              Log.Information("В коментарии заказа {OrderNumber}:{OrderId} найдена нужная строка и применен новый duration. Duration: {Duration}", deliveryOrder.Number, deliveryOrder.Id, newDuration);
                          });
                    }
                }
                else
                {
                    Log.Information("В коментарии заказа {OrderNumber}:{OrderId} не найдена нужная строка.", deliveryOrder.Number, deliveryOrder.Id);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "В коментарии заказа {OrderNumber}:{OrderId} не найдена нужная строка. Ошибка: {ErrorMessage}", deliveryOrder.Number, deliveryOrder.Id, ex.Message);
            }
        }

        public void Dispose()
        {
            _subscriptions.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
