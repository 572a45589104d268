/*
 * A put command that applies a lighting effect while it is being constructed. It passes the
 * setting to the resolver's Set, stores the returned flag as the command result, and sets Error
 * when Set reports failure. Both constructors do the same work; the four-argument form also writes
 * an info log line first.
 */
using Common.GlobalAppSettingsLib;
using Common.Host;
using Common.Internal;
using Contract.Common;
using Contract.Central;
using Contract.LightingEffectsLib;
using Controller.BaseController;

namespace Controller.LightingEffectsMultiRegion.Commands
{
    public class PutLightingEffectsMultiRegionCommand : BaseBasicFeaturePutByFeatureCommand<LightingEffects, bool>
    {
        public PutLightingEffectsMultiRegionCommand(ITextLogger logger, LightingEffects setting, IDeviceFeatureResolver<LightingEffects> effect, IGlobalAppSettings appSettings)
            : base(logger, setting)
        {
            _logger.Info("set basic lighting ");
            // Building the command is what changes the device, so callers only read Result and
            // Error afterwards.
            bool result = effect.Set(setting);
            _result = result;
            if (!result)
                Error = "set effect failed";
        }

        public PutLightingEffectsMultiRegionCommand(ITextLogger logger, LightingEffects setting, IDeviceFeatureResolver<LightingEffects> effects) : base(logger, setting)
        {
            bool result = effects.Set(setting);
            _result = result;
            if (!result)
                Error = "set effect failed";
        }
    }
}
