// Stand-in for USB device detection: connects the devices listed in devices.xml and plugs one in again by its handle.
using System;
using System.Collections.Generic;
using System.IO;
using Common.Storage;
using Contract.Common;

namespace Common.DeviceDetection
{
    public class UsbDeviceDetection : IDeviceDetection
    {
        private readonly IThreadSafeList<ConnectedDevice> _devices;
        private readonly ILocalWriter _reader;

        public event Action<DeviceDetection_EventArgs> PostDeviceAdded;

        public UsbDeviceDetection(IThreadSafeList<ConnectedDevice> devices, ILocalWriter reader)
        {
            _devices = devices;
            _reader = reader;
        }

        public void Start()
        {
            var devices = new List<Device>();
            _reader.Read(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "devices.xml"), ref devices);
            foreach (var device in devices)
            {
                _devices.Add(new ConnectedDevice { Device = device });
                PostDeviceAdded?.Invoke(new DeviceDetection_EventArgs { Device = device });
            }
        }

        public void PlugIn(long handle)
        {
            var device = _devices.List.Find(x => x.Device.Handle == handle)?.Device;
            if (device == null)
                Console.WriteLine($"no device with handle {handle}");
            else
                PostDeviceAdded?.Invoke(new DeviceDetection_EventArgs { Device = device });
        }
    }
}
