/*
 * Keeps a per-device cache of multi-region lighting layouts, serves it through Web API actions,
 * and pushes layouts to devices. A layout is read from server storage for the device's current
 * profile, or seeded from a default XML file when none is stored. Stored layouts are reapplied
 * when user settings finish loading, when a device is added, or when the system resumes, unless
 * Chroma Studio is enabled. Edits from the Put actions and SyncLightingEffects change the cached
 * layout and apply it through ApplyEffect, which runs a factory put command for each effect. The
 * layout is written back to storage only when applying succeeds.
 */
using System;
using System.Linq;
using System.Web.Http;
using Common.Configurator;
using Common.DeviceDetection;
using Common.GlobalAppSettingsLib;
using Common.Host;
using Common.Internal;
using Common.Storage;
using Common.IxtelinCentral.Accounts;
using Common.Storage.Basic;
using Contract.Central;
using Contract.Common;
using Controller.BaseController;
using Contract.LightingEffectsLib;
using System.Xml.Serialization;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Collections.Generic;
using System.Net;
using Common.LightingLib;
using Common.ProfileLib;
using Microsoft.Win32;
using Contract.ChromaBoxLib;
using Contract.MRBasicLightingEffectsLib;

namespace Controller.LightingEffectsMultiRegionLib
{
    using Contract.LightingEffects.MultiRegionLib;

    /// <summary>
    /// controller class for LightingEffectsMultiRegion Feature
    /// </summary>
    public class LightingEffectsMultiRegionController : BaseBasicFeatureController<LightingEffectsMultiRegionCommandFactory>, ILightingEffectsMultiRegionManager
    {
        /// <summary>
        /// Static, so all instances share this cache of layouts keyed by device handle; Get, Put,
        /// PutGlobalState and SyncLightingEffects all depend on an entry already being here.
        /// </summary>
        private static IDictionary<long, LightingEffectsMultiRegion> _devices = new Dictionary<long, LightingEffectsMultiRegion>();
        /// <summary>
        /// Static guard, so the event handlers are subscribed once per process and bound to
        /// whichever instance is constructed first.
        /// </summary>
        private static bool IsLoaded = false;
        private static readonly string _EXTENSION = ".xml";
        private IDataLightingMultiRegionResolver _lightResolver = null;
        private IServerWriter _serverStorage = null;
        private Utility _util = null;
        private object _lock = new object();
        private IDeviceDetection _deviceDetection = null;
        private IThreadSafeList<ConnectedDevice> _connectedDevices = null;
        private IDataProfileResolver _profileResolver = null;
        private IEnumerable<IDataProfileResolver> _profileResolvers = null;
        private ISystemEvents _sysEvents = null;
        private IFeatureManager _featureManager = null;
        private readonly IAccounts _account = null;
        private readonly ILocalWriter _reader = null;
        readonly IGlobalAppSettings _appSettings;

        public LightingEffectsMultiRegionController(ITextLogger logger, IConfiguratorManager manager, IFeatureManager featureManager, ICommandFactory<LightingEffectsMultiRegionCommandFactory> factory,
            IServerWriter serverStorage, Utility util, IDeviceDetection deviceDetection, ISystemEvents sysEvents,
            IThreadSafeList<ConnectedDevice> devices, IEnumerable<IDataProfileResolver> profileResolvers, IDataLightingMultiRegionResolver lightResolver,
            IGlobalAppSettings appSettings, IAccounts account, ILocalWriter reader)
            : base(logger, manager, factory)
        {
            _serverStorage = serverStorage;
            _util = util;
            _deviceDetection = deviceDetection;
            _connectedDevices = devices;
            _profileResolvers = profileResolvers;
            _sysEvents = sysEvents;
            _lightResolver = lightResolver;
            // The resolver with Id 0 supplies the device's current profile; it may be null, and
            // each lookup checks for that.
            _profileResolver = profileResolvers.FirstOrDefault(resolver => resolver.Id == 0);
            _appSettings = appSettings;
            _account = account;
            _featureManager = featureManager;
            _reader = reader;
            if (!IsLoaded)
            {
                _account.OnCompletedPreLoadUserSettings += _OnCompletedPreLoadUserSettings;
                if (_deviceDetection != null)
                {
                    _deviceDetection.PostDeviceAdded += _deviceDetection_DeviceAdded;
                }
                _sysEvents.OnPowerStatusChangedEvent += _sysEvents_OnPowerStatusChangedEvent;

                IsLoaded = true;
            }
        }

        /// <summary>
        /// OnCompletedPreLoadUserSettings callback handler
        /// </summary>
        /// <param name="status"></param>
        private void _OnCompletedPreLoadUserSettings(UserSettingsChangedEnum status)
        {
            // A denied settings load leaves devices untouched; otherwise stored layouts are
            // applied only if devices are already connected, and the elapsed time goes to the
            // debug log.
            if (status.Equals(UserSettingsChangedEnum.Denied))
                return;

            var stopWatch = Stopwatch.StartNew();
            if (_connectedDevices.Count > 0)
            {
                ApplyEffectsForFirstTime();
            }
            stopWatch.Stop();
            _logger.Debug($"LightingEffectsMultiRegionController: _OnCompletedPreLoadUserSettings took {stopWatch.ElapsedMilliseconds} ms.");
        }

        private void _sysEvents_OnPowerStatusChangedEvent(PowerModes powerStatus)
        {
            // Stored layouts are reapplied only on resume with a logged-in user, and enabled
            // Chroma Studio suppresses this, as it does for the other two triggers.
            if (powerStatus == PowerModes.Resume && _account.IsLoggedInUser(false))
            {
                if (_appSettings.GlobalSetting.IsChromaStudioEnabled)
                    return;

                foreach (var device in _connectedDevices.List.Select(x => x.Device))
                {
                    SetLastQuickEffect(device);
                }
            }
        }

        private void ApplyEffectsForFirstTime()
        {
            if (!_appSettings.GlobalSetting.IsChromaStudioEnabled)
            {
                foreach (var chrDevice in _connectedDevices.List)
                {
                    if (chrDevice.Device != null)
                    {
                        SetLastQuickEffect(chrDevice.Device);
                    }
                }
            }
        }

        private void _deviceDetection_DeviceAdded(DeviceDetection_EventArgs args)
        {
            if (args.Device != null && _account.IsLoggedInUser(false))
            {

                if (!_appSettings.GlobalSetting.IsChromaStudioEnabled)
                {
                    SetLastQuickEffect(args.Device);
                }
            }
        }

        /// <summary>
        /// Resolves the device's current profile, reads its layout from server storage, and if that
        /// read fails seeds the default and reads again. It then applies the layout only if the
        /// device has the multi-region feature, and caches it under the device handle only on
        /// success. Every failure is logged and returns without caching.
        /// </summary>
        public void SetLastQuickEffect(Device device)
        {
            var profile = new Profile
            {
                Device = device
            };

            // The read passes item by ref and may replace it, so Device is assigned again before
            // applying.
            var item = new LightingEffectsMultiRegion { Device = device };

            if (_profileResolver == null || !_profileResolver.Get(ref profile))
            {
                _logger.Error("Failed to get using data _profileResolver");
                return;
            }

            if (profile.ProfileId == Guid.Empty)
            {
                _logger.Error("Failed to get using data _profileResolver");
                return;
            }

            bool result = _serverStorage.Read(_util.GetFeatureStoragePath(item, profile.ProfileId.ToString()), item.Feature.Id.ToString(), ref item);
            if (!result)
            {
                _logger.Error("Failed to get effect for device:", device.Name);
                _logger.Info("Adding default");
                // Short-circuit order matters: the second read runs only when seeding the default
                // succeeded, and if either step fails nothing is applied or cached.
                if (!AddLightingEffectsMultiRegion(profile, device) || !_serverStorage.Read(_util.GetFeatureStoragePath(item, profile.ProfileId.ToString()), item.Feature.Id.ToString(), ref item))
                    return;
            }

            try
            {
                // Checked after the read, so a device without this feature may still get a default
                // layout seeded, but it is never applied or cached.
                if (!_featureManager.HasFeature(device, LightingEffectsMultiRegion._id))
                    return;

                item.Device = device;
                var val = ApplyEffect(item);
                // ApplyEffect can return null, for example when no region was applied; the
                // exception thrown here is caught and logged below.
                if (!val.Result)
                {
                    _logger.Error("Failed to apply LightingEffects MultiRegion for device:", device.Name);
                    return;
                }
                _devices[device.Handle] = item;
            }
            catch (Exception e)
            {
                _logger.Error($"{e}");
            }
            _logger.Info("Applied Logo Lighting for device:", device.Name);
        }

        [ActionName("getbydevicehandle")]
        public IHttpActionResult Get(long handle)
        {
            // Only cached layouts are served, so a device whose layout never applied successfully
            // gets a 500 response.
            if (!_devices.ContainsKey(handle))
                return Content(HttpStatusCode.InternalServerError, "invalid device handle");

            return Ok(_devices[handle]);
        }

        [ActionName("getbydeviceprofile")]
        public IHttpActionResult Post([FromBody]LightingEffectsMultiRegion item)
        {
            try
            {
                // The resolver fills the posted item by ref and that item is returned; neither the
                // cache nor server storage is used.
                _lightResolver.Get(ref item);
                return Ok(item);
            }
            catch (Exception ex)
            {
                _logger.Error($"{MethodBase.GetCurrentMethod().Name}: {ex}");
                return InternalServerError(ex);
            }
        }

        [ActionName("putbyfeature")]
        [HttpPut]
        public IHttpActionResult Put(long handle, LightingEffects lightingEffect)
        {
            var device = _manager.FindDevice(handle);
            // The handle must already be cached: with no ContainsKey check here, the indexer
            // throws KeyNotFoundException outside the try block.
            var item = _devices[handle];

            uint regionId = lightingEffect.RegionId;
            // Region id 0 means the global effect. GlobalState is left unchanged, so a new global
            // effect reaches the device only if GlobalState is already non-zero. A region id not
            // found in Effects is ignored, but the layout is still applied and saved.
            if (regionId == 0)
            {
                item.GlobalEffect = lightingEffect;
            }
            else
            {
                var regionIndex = item.Effects.FindIndex(x => x.RegionId.Equals(regionId));
                if (regionIndex >= 0)
                {
                    item.Effects[regionIndex] = lightingEffect;
                }
            }

            item.Device = device;
            // The save location comes from the effect's first profile; with none, Profile is null
            // and the write below throws, which the inner catch turns into a 500.
            item.Profile = lightingEffect.Profiles.FirstOrDefault();

            try
            {
                var s = new XmlSerializer(typeof(LightingEffectsMultiRegion));
                using (StringWriter writer = new StringWriter())
                {
                    s.Serialize(writer, item);
                    _logger.Info("Set LightingEffectsMultiRegion: " + writer.GetStringBuilder());
                }

                // Storage is written only when ApplyEffect reports success. A null result throws
                // at the Result check and ends in the outer catch as a 500.
                var val = ApplyEffect(item);

                // The cache takes the edited layout even if applying failed, so Get then returns
                // the requested layout, not the last one applied.
                _devices[item.Device.Handle] = item;
                if (val.Result)
                {
                    try
                    {
                        var result = _serverStorage.Write(_util.GetFeatureStoragePath(item, item.Profile.ProfileId.ToString()), item.Feature.Id.ToString(), item);
                        if (!result)
                            return Content(HttpStatusCode.InternalServerError, "write lighting multiregion profile to server failed");
                    }
                    catch (Exception ex)
                    {
                        _logger.Error($"{MethodBase.GetCurrentMethod().Name}: {ex}");
                        return InternalServerError(ex);
                    }

                    return Ok(true);
                }

                return Content(HttpStatusCode.InternalServerError, val.Error);
            }
            catch (Exception e)
            {
                return InternalServerError(e);
            }
        }

        [ActionName("putglobalstate")]
        [HttpPut]
        public IHttpActionResult PutGlobalState(long handle, bool bState)
        {
            if (!_devices.ContainsKey(handle))
                return Content(HttpStatusCode.InternalServerError, "invalid device handle");

            var item = _devices[handle];
            // true becomes 1 and false 0. A non-zero GlobalState makes ApplyEffect push only
            // GlobalEffect; zero pushes the per-region effects.
            item.GlobalState = Convert.ToUInt32(bState);

            var device = _manager.FindDevice(handle);
            var profile = new Profile
            {
                Device = device
            };

            // The current profile replaces the cached one only when it resolves to a non-empty id;
            // otherwise the layout is saved under the profile it already carries.
            if (_profileResolver != null && _profileResolver.Get(ref profile) && profile.ProfileId != Guid.Empty)
                item.Profile = profile;

            try
            {
                var s = new XmlSerializer(typeof(LightingEffectsMultiRegion));
                using (StringWriter writer = new StringWriter())
                {
                    s.Serialize(writer, item);
                    _logger.Info("Set LightingEffectsMultiRegion: " + writer.GetStringBuilder());
                }

                var val = ApplyEffect(item);
                _devices[item.Device.Handle] = item;
                if (val.Result)
                {
                    try
                    {
                        var result = _serverStorage.Write(_util.GetFeatureStoragePath(item, item.Profile.ProfileId.ToString()), item.Feature.Id.ToString(), item);
                        if (!result)
                            return Content(HttpStatusCode.InternalServerError, "write lighting multiregion profile to server failed");
                    }
                    catch (Exception ex)
                    {
                        _logger.Error($"{MethodBase.GetCurrentMethod().Name}: {ex}");
                        return InternalServerError(ex);
                    }

                    return Ok(true);
                }

                return Content(HttpStatusCode.InternalServerError, val.Error);
            }
            catch (Exception e)
            {
                return InternalServerError(e);
            }
        }

        /// <summary>
        /// Pushes a layout through the factory's PutCommand, whose command applies the effect as it
        /// is built. With GlobalState set and a GlobalEffect present, that effect alone is applied;
        /// otherwise each region is applied in turn. Returns the command for the global effect or
        /// the last region applied. Returns null on missing input, when no region is applied, or on
        /// any exception, which is swallowed.
        /// </summary>
        private IConfiguratorCommand<LightingEffects, bool> ApplyEffect(LightingEffectsMultiRegion effect)
        {
            try
            {
                if (effect == null || effect.Device == null)
                {
                    return null;
                }

                // Convert.ToBoolean of the uint is true for any non-zero value; a null
                // GlobalEffect falls through to the per-region path even when GlobalState is set.
                if (Convert.ToBoolean(effect.GlobalState) && effect.GlobalEffect != null)
                {
                    var lightingEffect = effect.GlobalEffect;

                    lightingEffect.Device = effect.Device;
                    // Clearing before adding targets the effect at this device only, and changes
                    // the effect object held inside the layout.
                    lightingEffect.Devices.Clear();
                    lightingEffect.Devices.Add(effect.Device);

                    var val = _factory.PutCommand<LightingEffects, bool, IFeature>(lightingEffect);
                    if (val != null && val.Result)
                    {
                        if (lightingEffect.Mode == "basic")
                        {
                            _logger.Info($"Applied quick effect {lightingEffect.Effect} for device {lightingEffect.Device?.Product_ID ?? 0}_{lightingEffect.Device?.Edition_ID ?? 0}.");
                        }
                        else
                        {
                            _logger.Info($"Applied lighting pac {lightingEffect.Name}.");
                        }
                    }
                    else
                    {
                        if (lightingEffect.Mode == "basic")
                        {
                            _logger.Error($"Failed to apply quick effect {lightingEffect.Effect} for device {lightingEffect.Device?.Product_ID ?? 0}_{lightingEffect.Device?.Edition_ID ?? 0}.");
                        }
                        else
                        {
                            _logger.Error($"Failed to apply lighting pac {lightingEffect.Name}.");
                        }
                    }

                    return val;
                }

                //always get chromabox ports info from storage if device has chromabox product.
                var box = new ChromaBox
                {
                    Device = effect.Device
                };
                // For ChromaBox devices the port list is read from storage so that regions on
                // disconnected ports can be skipped; a failed read is only logged.
                if (_featureManager.HasFeature(effect.Device, ChromaBox._id))
                {
                    bool result = _serverStorage.Read(_util.GetChromaBoxFilePath(effect.Device), box.Feature.Name, ref box);
                    if (!result)
                        _logger.Error($"GetChromaBoxFilePath for device {effect.Device}.");
                }

                // finishRegions counts every region visited, skipped ones included, so the early
                // return fires only when the last region is actually sent. Example: regions 1, 2
                // and 3 with port 3 disconnected; the counter reaches 3 at the skip, the loop
                // ends, and region 2's command is returned from lastApplied.
                int numRegions = effect.Effects.Count;
                int finishRegions = 0;
                IConfiguratorCommand<LightingEffects, bool> lastApplied = null;
                foreach (var item in effect.Effects)
                {
                    finishRegions++;
                    // Port ids are matched against region ids; a region with no matching port, or
                    // with a disconnected port, is not sent.
                    if (_featureManager.HasFeature(effect.Device, ChromaBox._id))
                    {
                        var port = box.Ports.Find(x => x.PortID == item.RegionId);
                        if (port == null || !port.IsConnected)
                        {
                            continue;
                        }
                    }

                    item.Device = effect.Device;
                    item.Devices.Clear();
                    item.Devices.Add(effect.Device);
                    var val = _factory.PutCommand<LightingEffects, bool, IFeature>(item);
                    if (val != null && val.Result)
                    {
                        if (item.Mode == "basic")
                        {
                            _logger.Info($"Applied quick effect {item.Effect} for device {item.Device?.Product_ID ?? 0}_{item.Device?.Edition_ID ?? 0}.");
                        }
                        else
                        {
                            _logger.Info($"Applied lighting pac {item.Name}.");
                        }
                    }
                    else
                    {
                        if (item.Mode == "basic")
                        {
                            _logger.Error($"Failed to apply quick effect {item.Effect} for device {item.Device?.Product_ID ?? 0}_{item.Device?.Edition_ID ?? 0}.");
                        }
                        else
                        {
                            _logger.Error($"Failed to apply lighting pac {item.Name}.");
                        }
                    }
                    // Only the last sent region's outcome reaches the caller, so an earlier
                    // failure followed by a later success reports success.
                    lastApplied = val;
                    if (finishRegions == numRegions)
                    {
                        return val;
                    }
                }
                // Null when Effects is empty or every region was skipped.
                return lastApplied;
            }
            catch (Exception)
            {

            }
            return null;
        }

        /// <summary>
        /// Seeds server storage with the default layout for a device and profile. Returns false
        /// when the device lacks the MRBasicLightingEffects feature, when the default file
        /// (GetDefaultFilePath plus .xml) is missing or unreadable, or when anything throws;
        /// otherwise returns the storage write's result.
        /// </summary>
        private bool AddLightingEffectsMultiRegion(Profile profile, Device device)
        {
            if (!_featureManager.HasFeature(device, MRBasicLightingEffects._id))
                return false;

            var item = new LightingEffectsMultiRegion
            {
                Device = device,
                Profile = profile
            };
            bool result = false;
            try
            {
                var filePath = _util.GetDefaultFilePath(item) + _EXTENSION;
                if (File.Exists(filePath))
                    result = _reader.Read(filePath, ref item);

                if (!result || item == null) return false;

                foreach (var effect in item.Effects)
                {
                    effect.Device = device;
                    effect.Devices.Clear();
                    effect.Devices.Add(device);
                    effect.Profiles.Add(profile);
                }

                // Unlike the region effects, GlobalEffect's Devices list is appended to without
                // clearing. A default file without a GlobalEffect throws here, and the catch
                // returns false.
                item.GlobalEffect.Device = device;
                item.GlobalEffect.Devices.Add(device);
                item.GlobalEffect.Profiles.Add(profile);

                // The path is built from an MRBasicLightingEffects object for the same device and
                // profile, while the key is the multi-region feature id, which is the key
                // SetLastQuickEffect reads with.
                var obj = new MRBasicLightingEffects
                {
                    Device = device,
                    Profile = profile
                };
                return _serverStorage.Write(_util.GetFeatureStoragePath(obj, profile.ProfileId.ToString()), item.Feature.Id.ToString(), item);
            }
            catch (Exception ex)
            {
                _logger.Error($"{MethodBase.GetCurrentMethod().Name}: {ex}");
            }
            return false;
        }

        /// <summary>
        /// Merges one effect into a device's cached layout, then applies and saves it, with no
        /// outcome returned. Region 0 replaces the global effect and sets GlobalState to 1; any
        /// other region sets GlobalState to 0 and replaces the matching region, and unknown ids are
        /// ignored.
        /// </summary>
        public void SyncLightingEffects(Device device, LightingEffects lightingEffect)
        {
            // An uncached handle throws KeyNotFoundException to the caller, since this line is
            // outside any try block.
            var currentLayout = _devices[device.Handle];

            uint regionId = lightingEffect.RegionId;
            lightingEffect.Device = device;
            lightingEffect.Devices.Clear();
            lightingEffect.Devices.Add(device);

            if (regionId == 0)
            {
                currentLayout.GlobalEffect = lightingEffect;
                currentLayout.GlobalState = 1;
            }
            else
            {
                currentLayout.GlobalState = 0;
                var regionIndex = currentLayout.Effects.FindIndex(x => x.RegionId.Equals(regionId));
                if (regionIndex >= 0)
                {
                    currentLayout.Effects[regionIndex] = lightingEffect;
                }
            }

            var profile = new Profile
            {
                Device = device
            };

            // The cached layout has already been edited by this point, so a failed profile lookup
            // leaves it changed but neither applied nor saved.
            if (_profileResolver == null || !_profileResolver.Get(ref profile))
            {
                _logger.Error("Failed to get using data _profileResolver");
                return;
            }

            if (profile.ProfileId == Guid.Empty)
            {
                _logger.Error("Failed to get using data _profileResolver");
                return;
            }

            // A new layout built from the cached one is applied and then replaces the cache entry.
            var item = new LightingEffectsMultiRegion(currentLayout) { Device = device, Profile = profile };

            try
            {
                var s = new XmlSerializer(typeof(LightingEffectsMultiRegion));
                using (StringWriter writer = new StringWriter())
                {
                    item.Device = device;
                    item.Profile = profile;

                    s.Serialize(writer, item);
                    _logger.Info("Set LightingEffectsMultiRegion: " + writer.GetStringBuilder());
                }


                // A null result throws at the Result check below and is swallowed by the outer
                // catch, leaving the new layout cached but unsaved.
                var val = ApplyEffect(item);


                _devices[item.Device.Handle] = item;
                if (val.Result)
                {
                    try
                    {
                        var result = _serverStorage.Write(_util.GetFeatureStoragePath(item, item.Profile.ProfileId.ToString()), item.Feature.Id.ToString(), item);
                        if (!result)
                            return;
                    }
                    catch (Exception ex)
                    {
                        _logger.Error($"{MethodBase.GetCurrentMethod().Name}: {ex}");
                    }
                }
            }
            catch (Exception)
            {

            }
        }
    }
}
