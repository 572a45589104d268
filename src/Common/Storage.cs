using System;
using System.IO;
using System.Xml.Serialization;
using Contract.Common;

namespace Common.Storage
{
    public interface IServerWriter
    {
        bool Read<T>(string path, string name, ref T item);
        bool Write<T>(string path, string name, T item);
    }

    public interface ILocalWriter
    {
        bool Read<T>(string filePath, ref T item);
    }

    /// <summary>
    /// reads an item from its XML file
    /// </summary>
    public class LocalWriter : ILocalWriter
    {
        public bool Read<T>(string filePath, ref T item)
        {
            // A missing file or bad XML throws instead of returning false, so true is the only
            // result.
            using (var stream = File.OpenRead(filePath))
                item = (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            return true;
        }
    }
}

namespace Common.Storage.Basic
{
    /// <summary>
    /// where each feature's data is kept: a folder per device, in it a folder per profile
    /// </summary>
    public class Utility
    {
        /// <summary>
        /// For example, Product_ID 3588 and Edition_ID 0 give "3588_0".
        /// </summary>
        public string GetDeviceFolder(Device device) => $"{device.Product_ID}_{device.Edition_ID}";

        public string GetFeatureStoragePath(IFeature item, string profileId) => Path.Combine(GetDeviceFolder(item.Device), profileId);

        /// <summary>
        /// The ChromaBox file sits directly in the device folder, shared by all profiles.
        /// </summary>
        public string GetChromaBoxFilePath(Device device) => GetDeviceFolder(device);

        public string GetDefaultFilePath(IFeature item) =>
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Defaults", item.Feature.Name, GetDeviceFolder(item.Device));
    }
}
