/*
 * Empty PluginContext.Initialize and Main.Run/Stop with the same signatures as the Quademex ones,
 * so this plug-in subscribes to nothing and does nothing when stopped.
 */
namespace Plugin.State
{
    using System;
    using System.Collections.Generic;

    public static class PluginContext
    {
        public static void Initialize()
        {
        }
    }

    public static class Main
    {
        public static void Run(Stack<IDisposable> subscriptions)
        {
        }

        public static void Stop()
        {
        }
    }
}
