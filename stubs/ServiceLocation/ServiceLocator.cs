// Stand-in for Common Service Locator 1.x ("Microsoft.Practices.ServiceLocation"), which is not
// served here. It hands on to the served CommonServiceLocator 2.0.5: the host sets the provider
// with CommonServiceLocator.ServiceLocator.SetLocatorProvider.
namespace Microsoft.Practices.ServiceLocation
{
    using CommonServiceLocator;

    /// <summary>
    /// The service locator of the application.
    /// </summary>
    public static class ServiceLocator
    {
        /// <summary>
        /// Gets the locator the provider set in CommonServiceLocator gives, or null while none is set.
        /// </summary>
        public static IServiceLocator Current
        {
            get { return CommonServiceLocator.ServiceLocator.IsLocationProviderSet ? CommonServiceLocator.ServiceLocator.Current : null; }
        }
    }
}
