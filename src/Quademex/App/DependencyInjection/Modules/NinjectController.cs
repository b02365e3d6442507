/*
 * Holds a Ninject kernel built from one module. Callers can rebuild the kernel from that module or
 * swap in a kernel built from another module. Disposing the controller disposes the module passed
 * to the constructor.
 */
using Ninject;
using Ninject.Modules;
using System;

namespace Plugin.Quademex.App.DependencyInjection.Modules
{
    public class NinjectController : IDisposable
    {
        public IKernel Kernel { get; private set; }

        private readonly NinjectModule Module;

        public NinjectController(NinjectModule module)
        {
            this.Module = module;
            // The kernel is built during construction, so Kernel is set as soon as the constructor
            // returns.
            this.ResetModule();
        }

        public void ResetModule()
        {
            this.Kernel = new StandardKernel(new NinjectModule[] { this.Module });
        }

        public void SetModule(NinjectModule ninjectModule)
        {
            this.Kernel = new StandardKernel(new NinjectModule[] { ninjectModule });
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.Module?.Dispose();
            }
        }

        ~NinjectController()
        {
            this.Dispose(false);
        }
    }
}
