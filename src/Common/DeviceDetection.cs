/*
 * Detection raises PostDeviceAdded with each device it finds. Connected devices are kept in one
 * list whose Count, snapshot and Add all take the same lock, so the detection thread and request
 * handlers can share it.
 */
using System;
using System.Collections.Generic;
using Contract.Common;

namespace Common.DeviceDetection
{
    public class DeviceDetection_EventArgs
    {
        public Device Device { get; set; }
    }

    public interface IDeviceDetection
    {
        event Action<DeviceDetection_EventArgs> PostDeviceAdded;
    }

    public class ConnectedDevice
    {
        public Device Device { get; set; }
    }

    public interface IThreadSafeList<T>
    {
        int Count { get; }
        List<T> List { get; }
        void Add(T item);
    }

    /// <summary>
    /// a list whose every use holds its lock; List gives a copy
    /// </summary>
    public class ThreadSafeList<T> : IThreadSafeList<T>
    {
        private readonly List<T> _items = new List<T>();

        public int Count { get { lock (_items) return _items.Count; } }
        /// <summary>
        /// Each read builds a new copy, so changes to the returned list never reach the stored
        /// items. The Device objects inside it are still shared.
        /// </summary>
        public List<T> List { get { lock (_items) return new List<T>(_items); } }
        public void Add(T item) { lock (_items) _items.Add(item); }
    }
}
