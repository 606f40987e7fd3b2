/*
 * Contract for reading and writing a SydetroUserConfiguration as one whole object.
 */
namespace sydeTro.RevitPlugin.Model.Configuration.Store
{
    internal interface IConfigurationStore
    {
        SydetroUserConfiguration GetConfiguration();
        void StoreConfiguration(SydetroUserConfiguration config);
    }
}
