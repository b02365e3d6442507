/*
 * Empty marker interface; the tests resolve the plug-in configuration from the kernel by this
 * type.
 */
namespace Plugin.Quademex.App.Interfaces
{
    public interface IQuademexPluginConfig
    {
    }
}
