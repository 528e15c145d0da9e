using System.Resources;

namespace Zenlelio.Licensing.ActivationLibrary.Resources
{
    /// <summary>
    /// Strongly typed access to the translatable strings in Strings4Translation.resx, looked up
    /// in the current UI culture.
    /// </summary>
    internal static class Strings4Translation
    {
        private static ResourceManager resourceManager;

        internal static ResourceManager ResourceManager =>
            resourceManager ??= new ResourceManager("Zenlelio.Licensing.ActivationLibrary.Resources.Strings4Translation", typeof(Strings4Translation).Assembly);

        internal static string _Activation_succeeded__ => ResourceManager.GetString("_Activation_succeeded__");

        internal static string _Error___action_denied_ => ResourceManager.GetString("_Error___action_denied_");

        internal static string _NotAvailable_ => ResourceManager.GetString("_NotAvailable_");

        internal static string _Response_processing_failed_ => ResourceManager.GetString("_Response_processing_failed_");

        internal static string _Transaction_Completed_Successfully_ => ResourceManager.GetString("_Transaction_Completed_Successfully_");
    }
}
