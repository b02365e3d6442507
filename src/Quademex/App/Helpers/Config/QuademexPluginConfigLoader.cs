/*
 * Names the base and main XML config files and the default config that BaseConfigLoader uses to
 * produce a QuademexPluginConfig.
 */
using Plugin.Quademex.App.Models;

namespace Plugin.Quademex.App.Helpers.Config
{
    internal sealed class QuademexPluginConfigLoader : BaseConfigLoader<QuademexPluginConfig>
    {
        protected override string BaseConfigFileName => "base.quademex_plugin_config.xml";

        protected override string ConfigFileName => "quademex_plugin_config.xml";

        protected override QuademexPluginConfig GetDefaultConfig() => QuademexPluginConfig.Default;
    }
}
