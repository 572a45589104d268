using System.Web.Http;
using Common.Configurator;
using Common.Internal;

namespace Controller.BaseController
{
    /// <summary>
    /// base of a feature's controller: its logger, the connected devices and the feature's command factory
    /// </summary>
    public abstract class BaseBasicFeatureController<TFactory> : ApiController
    {
        protected readonly ITextLogger _logger;
        protected readonly IConfiguratorManager _manager;
        /// <summary>
        /// TFactory only picks which registration is injected, for example
        /// ICommandFactory&lt;LightingEffectsMultiRegionCommandFactory&gt;.
        /// </summary>
        protected readonly ICommandFactory<TFactory> _factory;

        protected BaseBasicFeatureController(ITextLogger logger, IConfiguratorManager manager, ICommandFactory<TFactory> factory)
        {
            _logger = logger;
            _manager = manager;
            _factory = factory;
        }
    }

    /// <summary>
    /// base of a command that puts one feature setting on a device
    /// </summary>
    public abstract class BaseBasicFeaturePutByFeatureCommand<TFeature, TResult> : IConfiguratorCommand<TFeature, TResult>
    {
        protected readonly ITextLogger _logger;
        /// <summary>
        /// Holds default(TResult) until a derived command sets it; Result reads it.
        /// </summary>
        protected TResult _result;

        protected BaseBasicFeaturePutByFeatureCommand(ITextLogger logger, TFeature setting)
        {
            _logger = logger;
        }

        public TResult Result => _result;
        /// <summary>
        /// Stays null unless a derived command sets it. The tests expect "set effect failed"
        /// alongside a false Result.
        /// </summary>
        public string Error { get; protected set; }
    }
}
