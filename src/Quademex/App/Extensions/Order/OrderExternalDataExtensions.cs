/*
 * Stores and reads typed values in an order's external data as JSON wrapped in
 * OrderExternalData<T>. TrySetExternalData runs SetExternalData under a retry policy for locked
 * orders. If a remoting call fails, it retries with the plugin context's operation service. As a
 * last resort it writes through the order editor that is currently open. GetExternalData reads the
 * stored string back and unwraps it.
 */
namespace Plugin.Quademex.App.Extensions.Order
{
    using System;
    using System.Xml.Linq;
    using Awesome.Iiko;
    using Awesome.Iiko.ViewSession.Enums;
    using Models;
    using Newtonsoft.Json;
    using Resto.Front.Api;
    using Resto.Front.Api.Data.Orders;
    using Resto.Front.Api.Editors;
    using Serilog;
    using Polly;
    using Resto.Front.Api.Exceptions;
    using System.Runtime.Remoting;
    public static class OrderExternalDataExtensions
    {
        public static IOrder TrySetExternalData<T>(this IOrder order, string key, T data, IOperationService operationService)
        {            
            // A null order is returned unchanged, with no write attempted.
            if (order == null)
                return order;

            OrderExternalData<T> externalData = null;
            // Only EntityAlreadyInUseException is retried, up to 20 more times five seconds apart.
            // After that the last exception goes to the catches below.
            var retryPolicyWaitAndRetry = Policy
              .Handle<EntityAlreadyInUseException>()
              .WaitAndRetry(20,
                      x =>TimeSpan.FromSeconds(5),
                      onRetry: (exception, timeSpan, retryNumber, context) => {
                          Log.Information("Set external data failed. ErrorType={ErrorType}. ErrorMessage={ErrorMessage}. Waiting {TimeSpan} before retrying. Attempt number {RetryNumber}.", exception.GetType(), exception.Message, timeSpan, retryNumber);
              }
          );

            try
            {
                retryPolicyWaitAndRetry.Execute(() => 
                {
                     externalData = order.SetExternalData(key, data, operationService);
                });

            }
            catch (RemotingException) {
                // The policy does not retry a RemotingException from the given service, so the
                // same write runs again with the plugin context's own operation service.
                try
                {
                    retryPolicyWaitAndRetry.Execute(() =>
                    {
                        externalData = order.SetExternalData(key, data, Plugin.Quademex.PluginContext.Operations);
                    });
                }
                catch (EntityAlreadyInUseException)
                {
                    // If the order is still locked after this second run, the editor path is used.
                    // Any other exception from this run leaves the method.
                    SetExternalDataInEditor();
                }
            }
            catch (EntityAlreadyInUseException)
            {
                SetExternalDataInEditor();
            }
            catch (Exception ex) {
                // Errors other than the two handled types are logged and rethrown.
                Log.Error(ex, "External data not set to order {OrderNum}:{OrderId} key:{Key} data:{@Data}: {ErrorMessage}", order.Number, order.Id, key, externalData, ex.Message);
                throw;
            }

            // Writes through the order editor currently open, using the operation service that
            // TryEditCurrentOrder passes in as Item2.
            void SetExternalDataInEditor()
            {                
                    try
                    {
                        Plugin.Quademex.PluginContext.Operations.TryEditCurrentOrder(arg =>
                        {
                            externalData = order.SetExternalData(key, data, arg.Item2);
                        });
                    }
                    catch (NotSupportedException ex)
                    {
                        // NotSupportedException is logged at information level and swallowed, so
                        // the method still returns normally.
                        Log.Information("External data not set to order {OrderNum}:{OrderId} key:{Key} data:{@Data}: {ErrorMessage}", order.Number, order.Id, key, externalData, ex.Message);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "External data not set to order {OrderNum}:{OrderId} key:{Key} data:{@Data}: {ErrorMessage}", order.Number, order.Id, key, externalData, ex.Message);
                        throw;
                    }                
            }

            // The order returned is the one passed in, not the reloaded version.
            return order;
        }
       
        public static OrderExternalData<T> SetExternalData<T>(this IOrder order, string key, T data, IOperationService operationService)
        {
            if (order == null)
                return null;

            // Reloads the order so the edit session targets its current version.
            order = order.GetCurrentVersion();

            var jsonData = new OrderExternalData<T> { Data = data };
            // Compact formatting keeps the stored string on a single line.
            var jsonString = jsonData.ToJson(Newtonsoft.Json.Formatting.None);

            var editSession = operationService.CreateEditSession();
            editSession.AddOrderExternalData(key, jsonString, true, order);
            // This goes through the EditSessionExtensions overload, which submits with the plugin
            // context's credentials.
            editSession.SubmitChanges(operationService);

            Log.Information("Set external data to order {OrderNum}:{OrderId} key:{Key} data:{@Data}", order.Number, order.Id, key, jsonData);

            return jsonData;
        }

        public static T GetExternalData<T>(this IOrder order, string key)
        {
            // A missing key yields the string {}, which deserializes to a wrapper with nothing
            // read into Data.
            var externalString = Plugin.Quademex.PluginContext.Operations.TryGetOrderExternalDataByKey(order, key) ?? "{}";
            return externalString.FromJson<OrderExternalData<T>>().Data;
        }
    }
}
