/*
 * Feature commands expose a result and an error text, and a factory creates get-all, get, post,
 * put and delete commands for a feature type. ConfiguratorManager looks up a device by handle in
 * the shared connected-device list, and FeatureManager checks whether a device lists a feature id.
 */
using System.Linq;
using Common.DeviceDetection;
using Contract.Common;

namespace Common.Configurator
{
    public interface IConfiguratorCommand<TFeature, TResult>
    {
        TResult Result { get; }
        string Error { get; }
    }

    public interface ICommandFactory<T>
    {
        IConfiguratorCommand<TFeature, TResult> GetAllCommand<TFeature, TResult>() where TFeature : IFeature;
        IConfiguratorCommand<TFeature, TResult> GetCommand<TFeature, TResult, TParam>(TParam parameter) where TFeature : IFeature;
        IConfiguratorCommand<TFeature, TResult> PostCommand<TFeature, TResult, TParam>(TParam parameter) where TFeature : IFeature;
        IConfiguratorCommand<TFeature, TResult> PutCommand<TFeature, TResult, TParam>(TParam parameter) where TFeature : IFeature;
        IConfiguratorCommand<TFeature, TResult> DeleteCommand<TFeature, TResult, TParam>(TParam parameter) where TFeature : IFeature;
    }

    public interface IConfiguratorManager
    {
        Device FindDevice(long handle);
    }

    public interface IFeatureManager
    {
        bool HasFeature(Device device, int id);
    }

    /// <summary>
    /// finds a device among the connected devices
    /// </summary>
    public class ConfiguratorManager : IConfiguratorManager
    {
        private readonly IThreadSafeList<ConnectedDevice> _devices;

        public ConfiguratorManager(IThreadSafeList<ConnectedDevice> devices)
        {
            _devices = devices;
        }

        /// <summary>
        /// The list property returns a copy, so the search holds no lock. An unknown handle gives
        /// null, and if two devices share a handle the first one wins.
        /// </summary>
        public Device FindDevice(long handle) => _devices.List.Select(x => x.Device).FirstOrDefault(x => x.Handle == handle);
    }

    public class FeatureManager : IFeatureManager
    {
        /// <summary>
        /// Throws if device is null. A feature counts only if its id, such as 2 for multi-region
        /// lighting, is in device.Features.
        /// </summary>
        public bool HasFeature(Device device, int id) => device.Features.Contains(id);
    }
}
