/*
 * Holds the plug-in's Ninject controller and resolves a service from its kernel on each property
 * read. Initialize must therefore run before any property is used, or Controller is null and the
 * read throws. Main.Stop disposes the controller made here.
 */
namespace Plugin.Quademex
{
    using LazyCache;
    using Ninject;
    using Plugin.Quademex.App.DependencyInjection.Modules;
    using Resto.Front.Api;
    using Resto.Front.Api.Data.Security;

    public static class PluginContext
    {
        internal static NinjectController Controller { get; private set; }

        public static IAppCache AppCache => Controller.Kernel.Get<IAppCache>();

        public static IOperationService Operations => Controller.Kernel.Get<IOperationService>();

        public static INotificationService Notifications => Controller.Kernel.Get<INotificationService>();

        public static ICredentials Credentials => Controller.Kernel.Get<ICredentials>();

        public static void Initialize()
        {
            Controller = new NinjectController(new PluginContextModule());
        }
    }
}
