/*
 * Configuration type with no properties. The kernel hands out the shared Default when no config
 * file is found.
 */
namespace Plugin.Quademex.App.Models
{
    using Plugin.Quademex.App.Interfaces;

    public class QuademexPluginConfig : IQuademexPluginConfig
    {
        public static readonly QuademexPluginConfig Default = new QuademexPluginConfig();
    }
}
