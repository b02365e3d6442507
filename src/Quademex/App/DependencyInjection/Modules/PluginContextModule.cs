/*
 * Registers the plugin's services with Ninject: a shared cache and view session, pass-through
 * bindings to the Front API plugin context, and a config binding that reads through the cache.
 */
using Ninject.Modules;
using Resto.Front.Api;

namespace Plugin.Quademex.App.DependencyInjection.Modules
{
    using Awesome.Iiko.ViewSession;
    using Awesome.Iiko.ViewSession.Enums;
    using LazyCache;
    using Plugin.Quademex.App.Helpers.Config;
    using Plugin.Quademex.App.Interfaces;
    using Plugin.Quademex.App.Models;
    using Resto.Front.Api.Data.Security;
    using System;

    public class PluginContextModule : NinjectModule
    {
        public override void Load()
        {
            this.Bind<IAppCache>()
                .ToMethod(context => new CachingService())
                .InSingletonScope();

            // Bindings without a scope are transient in Ninject, so each resolve reads the
            // plugin-context property again.
            this.Bind<ILog>().ToMethod(context => Resto.Front.Api.PluginContext.Log);
            // PIN authentication runs again on every resolve of ICredentials, because this binding
            // has no scope.
            this.Bind<ICredentials>().ToMethod(context => Resto.Front.Api.PluginContext.Operations.AuthenticateByPin("<OPERATOR_PIN>"));
            this.Bind<IServiceProvider>().ToMethod(context => Resto.Front.Api.PluginContext.Services);
            this.Bind<IOperationService>().ToMethod(context => Resto.Front.Api.PluginContext.Operations);
            this.Bind<INotificationService>().ToMethod(context => Resto.Front.Api.PluginContext.Notifications);
            this.Bind<IPluginIntegrationService>().ToMethod(context => Resto.Front.Api.PluginContext.Integration);

            this.Kernel.Bind<IViewSession>()
                .ToMethod(context => new ViewSession(ProcessAttachingType.Default))
                .InSingletonScope();

            // The config is cached under the class name with an absolute expiry one minute after
            // it is added. While the entry exists the loader is not called, so config file changes
            // appear only after expiry.
            this.Kernel.Bind<IQuademexPluginConfig>().ToMethod(context => PluginContext.AppCache.GetOrAdd(nameof(QuademexPluginConfig), new QuademexPluginConfigLoader().Load, DateTimeOffset.Now.AddMinutes(1)));
        }
    }
}
