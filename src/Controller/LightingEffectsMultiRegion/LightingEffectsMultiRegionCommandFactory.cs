/*
 * Builds the commands that the lighting controller runs for multi-region effects. It holds the
 * logger, effect resolver and app settings given at construction and passes them into each command
 * it creates. Post and Put both return a PutLightingEffectsMultiRegionCommand, which has already
 * tried to apply the effect by the time it is returned.
 */
using System;
using Contract.Common;
using Common.Configurator;
using Common.Internal;
using Common.GlobalAppSettingsLib;
using Contract.LightingEffectsLib;
using Controller.LightingEffectsMultiRegion.Commands;

namespace Controller.LightingEffectsMultiRegionLib
{
    /// <summary>
    /// LightingEffectsMultiRegion command factory class
    /// </summary>
    public class LightingEffectsMultiRegionCommandFactory : ICommandFactory<LightingEffectsMultiRegionCommandFactory>
    {

        /// <summary>
        /// Shared by every command this factory creates, so all of them write through the same
        /// resolver.
        /// </summary>
        IDeviceFeatureResolver<LightingEffects> _effect = null;
        readonly IGlobalAppSettings _appSettings;

        private readonly ITextLogger _logger = null;
        public LightingEffectsMultiRegionCommandFactory(ITextLogger logger, IDeviceFeatureResolver<LightingEffects> effect, IGlobalAppSettings appSettings)
        {
            _logger = logger;
            _effect = effect;
            _appSettings = appSettings;
        }

        /// <summary>
        /// Get all features
        /// </summary>
        /// <typeparam name="TFeature"></typeparam>
        /// <typeparam name="TResult"></typeparam>
        /// <returns></returns>
        public IConfiguratorCommand<TFeature, TResult> GetAllCommand<TFeature, TResult>()
            where TFeature : IFeature
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Execute get command
        /// </summary>
        /// <typeparam name="TFeature"></typeparam>
        /// <typeparam name="TResult"></typeparam>
        /// <typeparam name="TParam"></typeparam>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public IConfiguratorCommand<TFeature, TResult> GetCommand<TFeature, TResult, TParam>(TParam parameter)
            where TFeature : IFeature
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Execute post command
        /// </summary>
        /// <typeparam name="TFeature"></typeparam>
        /// <typeparam name="TResult"></typeparam>
        /// <typeparam name="TParam"></typeparam>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public IConfiguratorCommand<TFeature, TResult> PostCommand<TFeature, TResult, TParam>(TParam parameter)
            where TFeature : IFeature
        {
            // Uses the three-argument constructor, which skips the info log. Because of the two as
            // casts, a parameter that is not a LightingEffects reaches the command as null, and a
            // TFeature/TResult pair other than LightingEffects/bool yields null instead of
            // throwing.
            return new PutLightingEffectsMultiRegionCommand(_logger, parameter as LightingEffects, _effect) as IConfiguratorCommand<TFeature, TResult>;
        }

        public IConfiguratorCommand<TFeature, TResult> PutCommand<TFeature, TResult, TParam>(TParam parameter) where TFeature : IFeature
        {
            // This is the call the controller's ApplyEffect makes once per effect it pushes, so
            // the device is updated as soon as this returns.
            return new PutLightingEffectsMultiRegionCommand(_logger, parameter as LightingEffects, _effect, _appSettings) as IConfiguratorCommand<TFeature, TResult>;
        }

        public IConfiguratorCommand<TFeature, TResult> DeleteCommand<TFeature, TResult, TParam>(TParam parameter) where TFeature : IFeature
        {
            throw new NotImplementedException();
        }
    }
}
