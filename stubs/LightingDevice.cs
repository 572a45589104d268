// Stand-in for the lighting hardware: prints each effect it is given and refuses one whose device is not connected.
using System;
using System.Linq;
using Common.DeviceDetection;
using Contract.Common;
using Contract.LightingEffectsLib;

namespace Common.LightingLib
{
    public class LightingDevice : IDeviceFeatureResolver<LightingEffects>
    {
        private readonly IThreadSafeList<ConnectedDevice> _devices;

        public LightingDevice(IThreadSafeList<ConnectedDevice> devices)
        {
            _devices = devices;
        }

        public bool Set(LightingEffects setting)
        {
            if (setting.Device == null || !_devices.List.Any(x => x.Device.Handle == setting.Device.Handle))
            {
                Console.WriteLine($"LIGHTING refused: device {setting.Device?.Handle} is not connected");
                return false;
            }

            Console.WriteLine($"LIGHTING {setting.Device.Name} ({setting.Device.Handle}) region {setting.RegionId}: {setting.Mode} {setting.Effect ?? setting.Name}");
            return true;
        }
    }
}
