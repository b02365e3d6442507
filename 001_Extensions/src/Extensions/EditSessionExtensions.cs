namespace Plugin.Quademex.App.Extensions
{
    using System.Xml.Linq;
    using Resto.Front.Api.Data.Print;
    using Resto.Front.Api;
    using Resto.Front.Api.Data.Dictionaries;
    using Resto.Front.Api.Data.Organization;
    using Resto.Front.Api.Data.Organization.Sections;
    using Resto.Front.Api.Editors;

    public static class EditSessionExtensions
    {
        public static ISubmittedEntities SubmitChanges(this IEditSession editSession, IOperationService operationService = null)
        {
            return (operationService ?? global::PluginContext.Operations).SubmitChanges(global::PluginContext.Credentials, editSession);
        }
    }
}
