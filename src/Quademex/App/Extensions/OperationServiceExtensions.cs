namespace Plugin.Quademex.App.Extensions
{
    using System;
    using System.Xml.Linq;
    using Resto.Front.Api;
    using Resto.Front.Api.Data.Orders;
    using Resto.Front.Api.Data.Print;
    using Resto.Front.Api.Editors.Stubs;
    using Serilog;

    public static class OperationServiceExtensions
    {
        /// <summary>
        /// Метод добавляет всплывающее сообщение в верхней части экрана кассового модуля.
        /// </summary>
        /// <param name="operationService">Объект операционного сервиса.</param>
        /// <param name="message">Текст всплывающего сообщения.</param>
        /// <param name="timeout">Время жизни сообщения.</param>
        public static void AddErrorMessage(this IOperationService operationService, string message, TimeSpan? timeout = null)
        {
            // Default lifetime is 8 s. A null service or a blank message shows and logs nothing.
            // Errors are logged and never rethrown.
            try
            {
                // The three-argument call below binds to the interface method, not to this
                // extension, so it does not recurse.
                timeout ??= TimeSpan.FromSeconds(8);

                if (operationService == null) return;

                if (string.IsNullOrWhiteSpace(message)) return;

                operationService.AddErrorMessage(message, "Quademex", timeout);

                Log.Information("Notification [ERROR] {Sender} {Timeout}: {Message}", "Quademex", timeout, message);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to display message {Message} on screen due to error: {ErrorMessage}", message, ex.Message);
            }
        }

        /// <summary>
        /// Метод добавляет всплывающее сообщение в верхней части экрана кассового модуля.
        /// </summary>
        /// <param name="operationService">Объект операционного сервиса.</param>
        /// <param name="message">Текст всплывающего сообщения.</param>
        /// <param name="timeout">Время жизни сообщения.</param>
        public static void AddNotificationMessage(this IOperationService operationService, string message, TimeSpan? timeout = null)
        {
            // Default lifetime is 2 s. A null service or a blank message shows and logs nothing.
            // Errors are logged and never rethrown.
            try
            {
                timeout ??= TimeSpan.FromSeconds(2);

                if (operationService == null) return;

                if (string.IsNullOrWhiteSpace(message)) return;

                operationService.AddNotificationMessage(message, "Quademex", timeout);

                Log.Information("Notification [INFO] {Sender} {Timeout}: {Message}", "Quademex", timeout, message);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to display message {Message} on screen due to error: {ErrorMessage}", message, ex.Message);
            }
        }

        /// <summary>
        /// Метод добавляет всплывающее сообщение в верхней части экрана кассового модуля.
        /// </summary>
        /// <param name="operationService">Объект операционного сервиса.</param>
        /// <param name="message">Текст всплывающего сообщения.</param>
        /// <param name="timeout">Время жизни сообщения.</param>
        public static void AddWarningMessage(this IOperationService operationService, string message, TimeSpan? timeout = null)
        {
            // Default lifetime is 4 s. A null service or a blank message shows and logs nothing.
            // Errors are logged and never rethrown.
            try
            {
                timeout ??= TimeSpan.FromSeconds(4);

                if (operationService == null) return;

                if (string.IsNullOrWhiteSpace(message)) return;

                operationService.AddWarningMessage(message, "Quademex", timeout);

                Log.Information("Notification [WARN] {Sender} {Timeout}: {Message}", "Quademex", timeout, message);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to display message {Message} on screen due to error: {ErrorMessage}", message, ex.Message);
            }
        }

        /// <summary>
        /// Печатает документ на принтере чеков.
        /// </summary>
        /// <param name="operationService">Объект операционного сервиса.</param>
        /// <param name="element">Разметка печатаемого документа.</param>
        public static void Print(this IOperationService operationService, XElement element)
        {
            // A null service throws at once. The printer lookup is outside the try, so its errors
            // reach the caller.
            if (operationService == null)
                throw new ArgumentNullException(nameof(operationService));

            var printer = operationService.TryGetDocumentPrinter();
            try
            {
                var document = new Document
                {
                    Markup = element
                };

                operationService.Print(printer, document);

                Log.Information("Document print: {Document}", document.Markup);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                // This two-argument call goes to the extension above, so a failure to show the
                // message is only logged.
                operationService.AddErrorMessage("Печать чека не доступна из-за ошибки: " + ex.Message, TimeSpan.FromSeconds(10));
            }
        }

        /// <summary>
        /// Печатает текст на принтере чеков.
        /// </summary>
        /// <param name="operationService">Объект операционного сервиса.</param>
        /// <param name="text">Печатаемый текст.</param>
        public static void Print(this IOperationService operationService, string text)
        {
            // For example, "Hi" prints as the markup <left><left>Hi</left></left>.
            if (operationService == null)
                throw new ArgumentNullException(nameof(operationService));

            var element = new XElement("left",
                new XElement("left", text));

            operationService.Print(element);
        }

        /// <summary>
        /// Метод выставляет статус проблемной доставки.
        /// </summary>
        /// <param name="operationService">Объект операционного сервиса.</param>
        public static void SetDeliveryProblem(this IOperationService operationService, string comment, IOrder order)
        {
            // Both edits go into one session and are submitted together with the Quademex
            // context's credentials.
            if (operationService == null)
                throw new ArgumentNullException(nameof(operationService));

            var editSession = operationService.CreateEditSession();
            // An order that is not an IDeliveryOrderStub reaches both edits as null.
            editSession.ChangeDeliveryProblemComment(comment, order as IDeliveryOrderStub);
            editSession.ChangeDeliveryProblemStatus(true, order as IDeliveryOrderStub);

            operationService.SubmitChanges(Plugin.Quademex.PluginContext.Credentials, editSession);
        }
    }
}
