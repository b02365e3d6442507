/*
 * Holds an empty subscription container that is released on Dispose; no button handlers are added
 * to it.
 */
using System;
using System.Windows.Threading;

namespace Plugin.Quademex.App.Handlers
{
    public sealed class PluginButtonsHandler : IDisposable
    {
        private readonly IDisposable _subscription;

        internal PluginButtonsHandler()
        {
            _subscription = new System.Reactive.Disposables.CompositeDisposable();
        }

        public void Dispose()
        {
            _subscription.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
