/*
 * Starts the plug-in by pushing its two handlers onto the caller's stack of subscriptions. Stops
 * it by disposing the Ninject controller, and skips that when Initialize never ran.
 */
namespace Plugin.Quademex
{
    using System;
    using System.Collections.Generic;
    using Plugin.Quademex.App.Handlers;

    public static class Main
    {
        public static void Run(Stack<IDisposable> subscriptions)
        {
            subscriptions.Push(new CreateDeliveryOrderHandler());
            subscriptions.Push(new PluginButtonsHandler());
        }

        public static void Stop()
        {
            PluginContext.Controller?.Dispose();
        }
    }
}
