/*
 * Contracts for keeping a device's multi-region lighting in step, plus a resolver that loads a
 * saved multi-region layout from server storage into the item passed by reference. The layout is
 * keyed by device, profile and feature id.
 */
using Common.Storage;
using Common.Storage.Basic;
using Contract.Common;
using Contract.LightingEffectsLib;

namespace Common.LightingLib
{
    using Contract.LightingEffects.MultiRegionLib;

    public interface ILightingEffectsMultiRegionManager
    {
        void SetLastQuickEffect(Device device);
        void SyncLightingEffects(Device device, LightingEffects lightingEffect);
    }

    public interface IDataLightingMultiRegionResolver
    {
        bool Get(ref LightingEffectsMultiRegion item);
    }

    /// <summary>
    /// reads the layout saved for the item's device and profile
    /// </summary>
    public class DataLightingMultiRegionResolver : IDataLightingMultiRegionResolver
    {
        private readonly IServerWriter _storage;
        private readonly Utility _util;

        public DataLightingMultiRegionResolver(IServerWriter storage, Utility util)
        {
            _storage = storage;
            _util = util;
        }

        /// <summary>
        /// item.Device, item.Profile and its ProfileId must already be set. For Product_ID 3588 and
        /// Edition_ID 0 the path is 3588_0/&lt;profile guid&gt; and the name is "2". The storage's
        /// Read result says whether the item was filled.
        /// </summary>
        public bool Get(ref LightingEffectsMultiRegion item) =>
            _storage.Read(_util.GetFeatureStoragePath(item, item.Profile.ProfileId.ToString()), item.Feature.Id.ToString(), ref item);
    }
}
