/*
 * Registers the multi-region lighting command factory and controller with the Simple Injector
 * container, both as singletons, so every resolve of either interface returns one shared instance.
 */
using Common.Configurator;
using Common.LightingLib;
using SimpleInjector;
using SimpleInjector.Packaging;

namespace Controller.LightingEffectsMultiRegionLib
{
    /// <summary>
    /// LightingEffectsMultiRegionControllerPackage class
    /// </summary>
    public class LightingEffectsMultiRegionControllerPackage : IPackage
    {
        /// <summary>
        /// registering LightingEffectsMultiRegionCommandFactory and LightingEffectsMultiRegionController with container
        /// </summary>
        /// <param name="container"></param>
        public void RegisterServices(Container container)
        {
            container.Register<ICommandFactory<LightingEffectsMultiRegionCommandFactory>, LightingEffectsMultiRegionCommandFactory>(Lifestyle.Singleton);
            // The controller is resolved through its manager interface, so code that only needs
            // SyncLightingEffects or SetLastQuickEffect receives this same singleton.
            container.Register<ILightingEffectsMultiRegionManager, LightingEffectsMultiRegionController>(Lifestyle.Singleton);
        }
    }
}
