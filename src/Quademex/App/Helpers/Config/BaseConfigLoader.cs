/*
 * Reads a typed configuration from XML in the folder of the assembly that holds this loader. A
 * subclass names the specific file and the base file, and supplies the value returned when neither
 * file exists.
 */
namespace Plugin.Quademex.App.Helpers.Config
{
    using System.IO;
    using Plugin.Quademex.App.Extensions;

    internal abstract class BaseConfigLoader<T>
    {
        protected abstract string BaseConfigFileName { get; }

        protected abstract string ConfigFileName { get; }

        protected abstract T GetDefaultConfig();

        /// <summary>
        /// Читает конфигурацию из папки плагина: файл конфигурации, иначе базовый файл, иначе конфигурацию по умолчанию.
        /// </summary>
        public T Load()
        {
            var folder = Path.GetDirectoryName(typeof(BaseConfigLoader<T>).Assembly.Location);

            // The specific file is tried first, so it wins over the base file. A file that exists
            // but is malformed throws instead of falling through; the tests expect
            // InvalidOperationException there.
            foreach (var fileName in new[] { ConfigFileName, BaseConfigFileName })
            {
                var path = Path.Combine(folder, fileName);
                if (File.Exists(path))
                    return File.ReadAllText(path).FromXml<T>();
            }

            return GetDefaultConfig();
        }
    }
}
