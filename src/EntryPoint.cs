/*
 * Entry point that the front host constructs and later disposes as the plugin's lifetime. The
 * constructor configures Serilog with Sentry and host sinks, initializes both plugin contexts and
 * the view session, then starts the two modules. Both modules push their disposables onto one
 * shared stack. Dispose reverses this: it stops each module, pops and disposes the stack, shuts
 * down the view session, and flushes Serilog. Each step is isolated in its own try block so that
 * one failure does not skip the rest.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Awesome.Iiko.ViewSession;
using Plugin.Extension;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Data.Organization;
using Sentry;
using Serilog;
using Serilog.Events;
using PluginMain = Plugin.Quademex.Main;
using PluginStateMain = Plugin.State.Main;
using PluginQuademexContext = Plugin.Quademex.PluginContext;
using PluginStateContext = Plugin.State.PluginContext;

namespace Plugin
{
    [PluginLicenseModuleId(21016318)]
    public sealed class EntryPoint : IFrontPlugin
    {
        /// <summary>
        /// Shared by both Run calls; as a stack it disposes subscriptions in reverse order of
        /// registration.
        /// </summary>
        private readonly Stack<IDisposable> _subscriptions;

        public EntryPoint()
        {
            _subscriptions = new Stack<IDisposable>();

            // Any startup exception is logged and swallowed, so the constructor never throws. The
            // remaining steps are skipped, though: if InitializeComponents fails, neither module
            // starts.
            try
            {
                // Serilog is configured first so that the later steps' log calls reach Sentry and
                // the host sink.
                InitializeComponents();

                ViewSession.Initialize();

                // Quademex runs before State on the same stack, so State's subscriptions are
                // popped and disposed first.
                PluginMain.Run(_subscriptions);

                PluginStateMain.Run(_subscriptions);

                ShowStartInfo();
            }
            catch (Exception e)
            {
                // The host's own log is used here because Serilog may not have been configured
                // when the failure happened.
                PluginContext.Log.Error(e.Message, e);
            }
        }

        private void ShowStartInfo()
        {
            try
            {
                // Logged at Warning rather than Information so it meets MinimumEventLevel and
                // becomes a Sentry event, not only a breadcrumb.
                Log.Warning("Start project:{ProjectName}, version:{ReleaseVersion}, env:{ReleaseType}", Consts.ProjectName,
                    Consts.ReleaseVersion, Consts.ReleaseType);
            }
            catch (Exception e)
            {
                PluginContext.Log.Error(e.Message, e);
            }
        }

        private void InitializeComponents()
        {
            // Must come before the context initializers so that their failures can already be
            // logged through Serilog.
            InitializeLogger();
            PluginQuademexContext.Initialize();
            PluginStateContext.Initialize();
        }

        private static void InitializeLogger()
        {
            Log.Logger = new LoggerConfiguration()
                .Enrich.WithProperty("ProjectName", Consts.ProjectName)
                .Enrich.WithProperty("SourceName", Consts.SourceName)
                .Enrich.WithProperty("ReleaseVersion", Consts.ReleaseVersion)
                .Enrich.WithProperty("ReleaseType", Consts.ReleaseType)
                .WriteTo
                .Sentry(options =>
                {
                    options.Dsn = "https://publickey@sentry.example/1";
                    options.SendDefaultPii = true;
                    options.StackTraceMode = StackTraceMode.Enhanced;
                    options.MaxBreadcrumbs = 300;
                    options.Environment = Consts.ReleaseType;
                    options.Release = Consts.ReleaseVersion;
                    // Information and above is kept as breadcrumbs, up to 300 of them. Only
                    // Warning and above is sent as a Sentry event.
                    options.MinimumBreadcrumbLevel = LogEventLevel.Information;
                    options.MinimumEventLevel = LogEventLevel.Warning;

                    options.DefaultTags.Add("ProjectName", Consts.ProjectName);
                    options.DefaultTags.Add("SourceName", Consts.SourceName);
                    options.DefaultTags.Add("ReleaseVersion", Consts.ReleaseVersion);
                    options.DefaultTags.Add("ReleaseType", Consts.ReleaseType);

                    // Host values are read once, when the logger is built, so these tags stay
                    // fixed for the logger's lifetime.
                    AddIikoTags(options);
                })
                .WriteTo.IikoSink()
                .CreateLogger();
        }

        private static void AddIikoTags(Sentry.Serilog.SentrySerilogOptions options)
        {
            var terminal = PluginContext.Operations.GetHostTerminal();
            // When the host returns no terminal, the null-conditional yields null and the tag is
            // added with a null value. The same applies to the group and restaurant below.
            options.DefaultTags.Add("TerminalId", terminal?.Id.ToString());
            options.DefaultTags.Add("TerminalName", terminal?.Name);
            var terminalsGroup = PluginContext.Operations.GetHostTerminalsGroup();
            options.DefaultTags.Add("TerminalsGroupId", terminalsGroup?.Id.ToString());
            options.DefaultTags.Add("TerminalsGroupName", terminalsGroup?.Name);

            var restaurant = PluginContext.Operations.GetHostRestaurant();
            options.DefaultTags.Add("RestaurantName", restaurant?.Name);
            options.DefaultTags.Add("DepartmentCode", restaurant?.DepartmentCode);
            options.DefaultTags.Add("CompanyName", restaurant?.CompanyName);
            options.DefaultTags.Add("DepartmentId", restaurant?.DepartmentId.ToString());
        }


        /// <summary>
        /// Teardown runs in the reverse order of startup: modules are stopped before their
        /// subscriptions are disposed.
        /// </summary>
        public void Dispose()
        {
            try
            {
                PluginMain.Stop();
            }
            catch (InvalidComObjectException)
            {
                // Iiko core disposes emulator subscriptions
                // there nothing we can do
            }
            catch (Exception exception)
            {
                PluginContext.Log.Error(exception.Message, exception);
            }

            try
            {
                PluginStateMain.Stop();
            }
            catch (InvalidComObjectException)
            {
                // Iiko core disposes emulator subscriptions
                // there nothing we can do
            }
            catch (Exception exception)
            {
                PluginContext.Log.Error(exception.Message, exception);
            }

            // Drains the stack even when individual disposals throw, so one bad subscription
            // cannot leave later ones undisposed.
            while (_subscriptions.Any())
            {
                try
                {
                    _subscriptions.Pop().Dispose();
                }
                catch (InvalidComObjectException)
                {
                    // Iiko core disposes emulator subscriptions
                    // there nothing we can do
                }
                catch (Exception exception)
                {
                    PluginContext.Log.Error(exception.Message, exception);
                }
            }

            try
            {
                ViewSession.Shutdown();
            }
            catch (Exception exception)
            {
                PluginContext.Log.Error(exception.Message, exception);
            }

            // Flushes buffered Sentry and host-sink events. The closing message then goes through
            // the host log because Serilog is already closed.
            Log.CloseAndFlush();
            PluginContext.Log.Info("Plugin stopped.");
        }
    }
}
