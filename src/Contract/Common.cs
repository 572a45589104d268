/*
 * Plain data shared across the program: a device with its handle, product and edition ids and
 * supported feature ids, a profile tying a GUID to a device, and the common shape of a feature
 * setting.
 */
using System;
using System.Collections.Generic;

namespace Contract.Common
{
    public class Device
    {
        public string Name { get; set; }
        public long Handle { get; set; }
        public int Product_ID { get; set; }
        public int Edition_ID { get; set; }
        /// <summary>
        /// Starts empty rather than null, so FeatureManager's Contains works on a new device.
        /// </summary>
        public List<int> Features { get; set; } = new List<int>();
    }

    public class Profile
    {
        public Device Device { get; set; }
        public Guid ProfileId { get; set; }
    }

    public class Feature
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public interface IFeature
    {
        Device Device { get; set; }
        Feature Feature { get; }
    }

    public interface IDeviceFeatureResolver<T>
    {
        bool Set(T setting);
    }
}
