/*
 * Submits an edit session through the given operation service, or through the plugin context's
 * service when none is passed, always using the plugin context's credentials.
 */
namespace Plugin.Quademex.App.Extensions
{
    using System.Xml.Linq;
    using Resto.Front.Api.Data.Print;
    using Resto.Front.Api;
    using Resto.Front.Api.Data.Organization;
    using Resto.Front.Api.Editors;

    public static class EditSessionExtensions
    {
        public static ISubmittedEntities SubmitChanges(this IEditSession editSession, IOperationService operationService = null)
        {
            return (operationService ?? Plugin.Quademex.PluginContext.Operations).SubmitChanges(Plugin.Quademex.PluginContext.Credentials, editSession);
        }
    }
}
