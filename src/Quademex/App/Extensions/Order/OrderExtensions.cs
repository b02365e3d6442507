/*
 * Helpers that reload an order from the Front API and mark it as a problem delivery, retrying
 * while the order is locked.
 */
namespace Plugin.Quademex.App.Extensions.Order
{
    using Awesome.Iiko;
    using Awesome.Iiko.ViewSession.Enums;
    using Resto.Front.Api.Data.Orders;
    using Resto.Front.Api.Editors;
    using System;
    using Resto.Front.Api;
    using Polly;
    using Resto.Front.Api.Exceptions;
    using Resto.Front.Api.Data.Common;

    public static class OrderExtensions
    {
        public static IOrder GetCurrentVersion(this IOrder order)
        {
            // A null order is looked up by Guid.Empty instead of throwing here.
            return Plugin.Quademex.PluginContext.Operations.GetOrderById(order?.Id ?? Guid.Empty);
        }

        public static IOrder SetDeliveryProblem(this IOrder order, IOperationService operationService, string comment)
        {
            // Retries while the delegate returns false, up to 120 more times two seconds apart, so
            // a locked order is waited on for about four minutes. The final outcome is not
            // checked.
            Policy
            .HandleResult<bool>(item => !item)
            .WaitAndRetry(120,
                x => TimeSpan.FromSeconds(2),
                onRetry: (outcome, timeSpan, retryNumber, context) =>
                {
                })
            .Execute(() =>
            {
                try
                {

                    // The order is reloaded on each attempt, so the change applies to its latest
                    // version, and that version is what the method returns.
                    order = order.GetCurrentVersion();
                    operationService.SetDeliveryProblem(comment, order);
                    return true;
                }
                catch (EntityAlreadyInUseException)
                {
                    Plugin.Quademex.PluginContext.Operations.AddWarningMessage("Заказ был помечен как проблемный, пожалуйста закройте окно редактора, для завершения операции."
                        , TimeSpan.FromSeconds(2));
                    return false;
                }
                catch (Exception ex)
                {
                    Serilog.Log.Error(ex, ex.Message);
                    // Any other error is logged and counts as success, which ends the retries.
                    return true;
                }
            });

            return order;
        }
    }
}
