/*
 * Runs the Quademex plug-in against an in-memory Front and checks what it leaves behind: log
 * lines, on-screen messages, printed documents and order fields. Each test gets a fresh Front and
 * EntryPoint, then takes orders or calls the plug-in's extension helpers and reads the front's
 * recorded state. Parallel runs are off because several objects are static and shared by every
 * test: Resto's PluginContext, the plug-in's context, the Sentry SDK and the view session.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Awesome.Iiko.ViewSession;
using Ninject;
using Plugin.Quademex.App.Extensions;
using Plugin.Quademex.App.Extensions.Order;
using Plugin.Quademex.App.Helpers.Config;
using Plugin.Quademex.App.Interfaces;
using Plugin.Quademex.App.Models;
using Resto.Front.Api;
using Sentry;
using Serilog;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Plugin.Tests
{
    // Each test starts the plug-in on a new stand-in front, as a licensed front would, and stops it.
    public abstract class PluginTest : IDisposable
    {
        /// <summary>
        /// Field initialisers run in textual order, so the Front has filled Resto's PluginContext
        /// before the EntryPoint constructor starts the plug-in.
        /// </summary>
        protected readonly Front Front = new Front();
        protected readonly EntryPoint Entry = new EntryPoint();

        /// <summary>
        /// Resolved from the plug-in's own kernel; the start test checks that it is this Front.
        /// </summary>
        protected IOperationService Operations => Quademex.PluginContext.Operations;

        /// <summary>
        /// xUnit makes a new instance for each test and disposes it afterwards. Tests that stop
        /// Entry themselves get it disposed a second time here.
        /// </summary>
        public void Dispose() => Entry.Dispose();
    }

    public class StartAndStopTests : PluginTest
    {
        [Fact]
        public void StartInitialisesLoggingContextsAndViewSession()
        {
            // The exact start line, with project name, version and environment, is asserted, so
            // changing any of them breaks this test.
            Assert.Contains("WARN Start project:\"iiko-quademex\", version:\"0.2.8\", env:\"dev\"", Front.Log.Lines);
            Assert.True(SentrySdk.IsEnabled);
            Assert.NotEqual(SentryId.Empty, SentrySdk.LastEventId);
            Assert.True(ViewSession.IsInitialized);
            Assert.Same(Front, Operations);
        }

        [Fact]
        public void StopLeavesNewOrdersAloneAndLogsIt()
        {
            // The plug-in is stopped first. A tagged delivery then keeps a zero duration, the view
            // session is shut down, and "Plugin stopped." is the last log line.
            Entry.Dispose();
            var order = Front.TakeOrder(new DeliveryOrder { Comment = "%duration:90%" });

            Assert.Equal(TimeSpan.Zero, order.Duration);
            Assert.False(ViewSession.IsInitialized);
            Assert.Equal("INFO Plugin stopped.", Front.Log.Lines.Last());
        }
    }

    public class DeliveryDurationTests : PluginTest
    {
        [Fact]
        public void OneDurationTagSetsTheDurationAndIsCutFromTheComment()
        {
            // Worked example: "%duration:90%" gives 90 minutes. Only the tag is cut, so the space
            // before it stays in "Позвонить заранее ".
            var order = Front.TakeOrder(new DeliveryOrder { Comment = "Позвонить заранее %duration:90%" });

            Assert.Equal(TimeSpan.FromMinutes(90), order.Duration);
            Assert.Equal("Позвонить заранее ", order.Comment);
        }

        [Fact]
        public void OrdersFromBeforeTheStartOthersThanDeliveriesAndCommentsWithoutOneTagAreLeftAlone()
        {
            // Stops this test's plug-in so the first delivery is taken with nothing listening,
            // then starts a second one. Four orders then keep a zero duration: the existing order
            // after its comment changes, a plain Order, a delivery without a tag and one with two
            // tags. The two-tag comment is left whole.
            Entry.Dispose();
            var existing = Front.TakeOrder(new DeliveryOrder { Comment = "%duration:5%" });
            using (new EntryPoint())
            {
                Front.ChangeDeliveryComment("%duration:10%", existing, null);
                Front.TakeOrder(new Order());
                var noTag = Front.TakeOrder(new DeliveryOrder { Comment = "Позвонить" });
                var twoTags = Front.TakeOrder(new DeliveryOrder { Comment = "%duration:5% %duration:6%" });

                Assert.Equal(new[] { TimeSpan.Zero, TimeSpan.Zero, TimeSpan.Zero }, new[] { existing.Duration, noTag.Duration, twoTags.Duration });
                Assert.Equal("%duration:5% %duration:6%", twoTags.Comment);
                // Exactly two lines with this prefix appear, counted over the whole log of this
                // test's Front.
                Assert.Equal(2, Front.Log.Lines.Count(line => line.StartsWith("INFO Принят заказ доставки")));
            }
        }

        [Fact]
        public void AnOrderOpenInTheEditorIsChangedOnceTheEditorLetsItGo()
        {
            // The order is put in the editor before it is taken, so the plug-in's first duration
            // change meets EntityAlreadyInUseException; a task clears the editor after one second.
            // The test expects exactly one logged failure and the 30-minute duration as soon as
            // TakeOrder returns, with no wait of its own.
            var order = new DeliveryOrder { Comment = "%duration:30%" };
            Front.EditorOrder = order;
            Task.Delay(1000).ContinueWith(_ => Front.EditorOrder = null);

            Front.TakeOrder(order);

            Assert.Equal(TimeSpan.FromMinutes(30), order.Duration);
            Assert.Single(Front.Log.Lines, line => line.StartsWith("INFO Change delivery duration failed."));
        }
    }

    public class FrontTests : PluginTest
    {
        [Fact]
        public void SerilogEventsReachTheFrontsLogAtTheirLevel()
        {
            var error = new InvalidOperationException("boom");
            // The static Serilog logger writes into this Front's log. An exception is appended
            // after a line break, Information becomes INFO and Fatal becomes WARN, as the last
            // four lines show.
            Log.Error(error, "with exception");
            Log.Error("without exception");
            Log.Information("information");
            Log.Fatal("fatal");

            Assert.Equal(
                new[] { "ERROR with exception" + Environment.NewLine + error, "ERROR without exception", "INFO information", "WARN fatal" },
                Front.Log.Lines.Skip(Front.Log.Lines.Count - 4));
        }

        [Fact]
        public void MessagesAreShownWithTheirSenderAndLifetimeAndABlankOneIsNot()
        {
            // The one-argument message helpers send as "Quademex" with fixed lifetimes: 8 s for
            // errors, 2 s for notifications and 4 s for warnings. A whitespace-only message adds
            // nothing, so only three are recorded.
            Operations.AddErrorMessage("error");
            Operations.AddNotificationMessage("notification");
            Operations.AddWarningMessage("warning");
            Operations.AddWarningMessage(" ");

            Assert.Equal(
                new[]
                {
                    ("ERROR", "error", "Quademex", (TimeSpan?)TimeSpan.FromSeconds(8)),
                    ("INFO", "notification", "Quademex", TimeSpan.FromSeconds(2)),
                    ("WARN", "warning", "Quademex", TimeSpan.FromSeconds(4)),
                },
                Front.Messages);
        }

        [Fact]
        public void TextIsPrintedOnTheReceiptPrinterOrAnErrorIsShown()
        {
            // Text is wrapped as <left><left>...</left></left> and printed. With no printer,
            // Front.Print throws, and the helper shows a 10-second error message carrying the
            // exception text instead of throwing.
            Operations.Print("Заказ 1");
            Front.ReceiptPrinter = null;
            Operations.Print("Заказ 2");

            Assert.Equal("<left><left>Заказ 1</left></left>", Front.Printed.Single().Markup.ToString(SaveOptions.DisableFormatting));
            Assert.Equal(("ERROR", "Печать чека не доступна из-за ошибки: No receipt printer.", "Quademex", (TimeSpan?)TimeSpan.FromSeconds(10)), Front.Messages.Single());
        }

        [Fact]
        public void DeliveryIsMarkedAsAProblemWithItsComment()
        {
            var order = Front.TakeOrder(new DeliveryOrder());

            // Front sets IsProblem and ProblemComment only when an edit session is submitted, so a
            // pass shows the helper submits its session.
            order.SetDeliveryProblem(Operations, "Клиент не отвечает");

            Assert.True(order.IsProblem);
            Assert.Equal("Клиент не отвечает", order.ProblemComment);
        }

        [Fact]
        public void ExternalDataIsKeptOnTheOrderUnderItsKey()
        {
            var order = Front.TakeOrder(new Order());

            // The value is stored as JSON of a Data wrapper. GetExternalData unwraps it, and an
            // unknown key gives null.
            order.TrySetExternalData("courier", "Иван", Operations);

            Assert.Equal("{\"Data\":\"Иван\"}", order.ExternalData["courier"]);
            Assert.Equal("Иван", order.GetExternalData<string>("courier"));
            Assert.Null(order.GetExternalData<string>("missing"));
        }
    }

    public class ConversionAndConfigurationTests : PluginTest
    {
        [Fact]
        public void ObjectsRoundTripThroughJsonAndXml()
        {
            var data = new OrderExternalData<string> { Data = "Иван" };

            // Both serialisers round-trip the wrapper, and null serialises to an empty string.
            // GetQrCode builds a qrcode element around the text with medium size and medium
            // correction.
            Assert.Equal("Иван", data.ToJson().FromJson<OrderExternalData<string>>().Data);
            Assert.Equal("Иван", data.ToXml().FromXml<OrderExternalData<string>>().Data);
            Assert.Equal(string.Empty, ((object)null).ToJson());
            Assert.Equal("<qrcode size=\"medium\" correction=\"medium\">https://q.example/1</qrcode>", "https://q.example/1".GetQrCode().ToString());
        }

        [Fact]
        public void ConfigurationIsTheDefaultOrReadFromThePluginFolderAndCachedByTheKernel()
        {
            var kernel = Quademex.PluginContext.Controller.Kernel;
            var cache = Quademex.PluginContext.AppCache;
            var folder = Path.GetDirectoryName(typeof(EntryPoint).Assembly.Location);
            var baseFile = Path.Combine(folder, "base.quademex_plugin_config.xml");
            var file = Path.Combine(folder, "quademex_plugin_config.xml");
            // The configuration is cached under the name QuademexPluginConfig, so the entry is
            // removed before, between and after the steps to make the kernel load it again.
            cache.Remove(nameof(QuademexPluginConfig));
            try
            {
                // With no files, Default comes back. Writing the base file afterwards changes
                // nothing until the cache entry is removed; after that, a new instance is read
                // from that file.
                Assert.Same(QuademexPluginConfig.Default, kernel.Get<IQuademexPluginConfig>());
                File.WriteAllText(baseFile, "<QuademexPluginConfig />");
                Assert.Same(QuademexPluginConfig.Default, kernel.Get<IQuademexPluginConfig>());

                cache.Remove(nameof(QuademexPluginConfig));
                var config = kernel.Get<IQuademexPluginConfig>();
                Assert.IsType<QuademexPluginConfig>(config);
                Assert.NotSame(QuademexPluginConfig.Default, config);

                // A malformed specific file makes a fresh loader throw directly, without going
                // through the cache.
                File.WriteAllText(file, "<QuademexPluginConfig>");
                Assert.Throws<InvalidOperationException>(() => new QuademexPluginConfigLoader().Load());
            }
            finally
            {
                // The files are deleted from the plug-in folder so later tests see the default
                // again; File.Delete does not throw when a file is absent.
                File.Delete(baseFile);
                File.Delete(file);
                cache.Remove(nameof(QuademexPluginConfig));
            }
        }
    }
}
