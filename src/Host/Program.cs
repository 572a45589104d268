/*
 * Register puts every service into a SimpleInjector container. Start resolves the multi-region
 * lighting manager before device detection and sign-in raise their events, and Configure builds a
 * Web API setup whose controllers come from the container. Main reads StoragePath and Url from
 * App.config and serves HttpListener requests in the background. It then reads handles from the
 * console to replay a device plug-in. Each listener request becomes an HttpRequestMessage, goes
 * through the Web API pipeline in process, and is copied back to the listener response.
 */
using System;
using System.Configuration;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Dispatcher;
using Common.Configurator;
using Common.DeviceDetection;
using Common.GlobalAppSettingsLib;
using Common.Host;
using Common.Internal;
using Common.IxtelinCentral.Accounts;
using Common.LightingLib;
using Common.ProfileLib;
using Common.Storage;
using Common.Storage.Basic;
using Contract.Common;
using Contract.LightingEffectsLib;
using Controller.LightingEffectsMultiRegionLib;
using SimpleInjector;

namespace Host
{
    public static class Program
    {
        /// <summary>
        /// registers every service of the program, as a singleton, keeping the server's data under storagePath
        /// </summary>
        public static void Register(Container container, string storagePath)
        {
            container.RegisterSingleton<ITextLogger, TextLogger>();
            // Registered as a ready instance because its constructor needs the storage path
            // string, which the container cannot supply.
            container.RegisterInstance<IServerWriter>(new ServerWriter(storagePath));
            container.RegisterSingleton<ILocalWriter, LocalWriter>();
            container.RegisterSingleton<Utility>();
            // One shared list: detection, the configurator manager and the lighting device all see
            // the same connected devices.
            container.RegisterSingleton<IThreadSafeList<ConnectedDevice>, ThreadSafeList<ConnectedDevice>>();
            container.RegisterSingleton<IConfiguratorManager, ConfiguratorManager>();
            container.RegisterSingleton<IFeatureManager, FeatureManager>();
            container.RegisterSingleton<IGlobalAppSettings, GlobalAppSettings>();
            container.RegisterSingleton<ISystemEvents, HostSystemEvents>();
            container.RegisterSingleton<IDeviceDetection, UsbDeviceDetection>();
            container.RegisterSingleton<IAccounts, LocalAccounts>();
            container.RegisterSingleton<IDeviceFeatureResolver<LightingEffects>, LightingDevice>();
            container.RegisterSingleton<IDataLightingMultiRegionResolver, DataLightingMultiRegionResolver>();
            // Appended to a collection rather than registered alone, so several profile resolvers
            // can coexist and callers pick one by its Id.
            container.Collection.Append<IDataProfileResolver, ActiveProfileResolver>(Lifestyle.Singleton);
            new LightingEffectsMultiRegionControllerPackage().RegisterServices(container);
        }

        /// <summary>
        /// connects the devices and signs in, once the manager listens to both
        /// </summary>
        public static void Start(Container container)
        {
            // The returned object is discarded; only building the singleton before detection and
            // sign-in matters here, since an event raised earlier reaches no handler.
            container.GetInstance<ILightingEffectsMultiRegionManager>();
            ((UsbDeviceDetection)container.GetInstance<IDeviceDetection>()).Start();
            ((LocalAccounts)container.GetInstance<IAccounts>()).SignIn();
        }

        /// <summary>
        /// the Web API configuration: route api/{controller}/{action}, controllers created by the container
        /// </summary>
        public static HttpConfiguration Configure(Container container)
        {
            var config = new HttpConfiguration();
            // There is no {id} segment, so the path names the action, as in
            // api/lightingeffectsmultiregion/getbydevicehandle?handle=1001. Parameters come from
            // the query or the body.
            config.Routes.MapHttpRoute("api", "api/{controller}/{action}");
            // Every controller is built by the container, so its constructor dependencies get
            // injected.
            config.Services.Replace(typeof(IHttpControllerActivator), new ControllerActivator(container));
            return config;
        }

        public static void Main()
        {
            var settings = ConfigurationManager.AppSettings;
            var container = new Container();
            Register(container, settings["StoragePath"]);

            var listener = new HttpListener();
            // HttpListener requires a prefix that ends in a slash, and Add throws otherwise.
            listener.Prefixes.Add(settings["Url"]);
            listener.Start();
            // Serve is not awaited, so Main goes on to connect devices and read the console while
            // requests are handled. An exception inside Serve stays in the discarded task.
            _ = Serve(listener, new HttpMessageInvoker(new HttpServer(Configure(container))));
            Console.WriteLine($"Listening on {settings["Url"]}");

            // Runs after the listener starts, so a request that arrives before this line finds no
            // connected device.
            Start(container);
            var detection = (UsbDeviceDetection)container.GetInstance<IDeviceDetection>();
            string line;
            // Loops until standard input closes. A line such as "1001" replays a plug-in for that
            // handle, and lines that are not a long are ignored.
            while ((line = Console.ReadLine()) != null)
            {
                if (long.TryParse(line, out var handle))
                    detection.PlugIn(handle);
            }
        }

        private static async Task Serve(HttpListener listener, HttpMessageInvoker server)
        {
            while (true)
            {
                // Each request is handled without awaiting, so requests run concurrently and the
                // loop goes straight back to waiting. An exception in one Handle stays in its
                // discarded task.
                _ = Handle(await listener.GetContextAsync(), server);
            }
        }

        private static async Task Handle(HttpListenerContext context, HttpMessageInvoker server)
        {
            // The listener's method and full URL carry over, so routing sees the same path and
            // query string.
            var request = new HttpRequestMessage(new HttpMethod(context.Request.HttpMethod), context.Request.Url)
            {
                Content = new StreamContent(context.Request.InputStream)
            };
            // Web API picks the body formatter from Content-Type, so without this header a JSON
            // body would not be read. It belongs on the content headers, and the unvalidated add
            // skips parsing.
            if (context.Request.ContentType != null)
                request.Content.Headers.TryAddWithoutValidation("Content-Type", context.Request.ContentType);

            using (var response = await server.SendAsync(request, CancellationToken.None))
            {
                context.Response.StatusCode = (int)response.StatusCode;
                if (response.Content != null)
                {
                    // A response with no Content-Type leaves the listener's ContentType null.
                    context.Response.ContentType = response.Content.Headers.ContentType?.ToString();
                    await response.Content.CopyToAsync(context.Response.OutputStream);
                }
                // Closing sends the response to the client, after the body has been copied.
                context.Response.Close();
            }
        }

        /// <summary>
        /// Web API passes the controller type it picked from the route; the request and descriptor
        /// are not used.
        /// </summary>
        private class ControllerActivator : IHttpControllerActivator
        {
            private readonly Container _container;

            public ControllerActivator(Container container)
            {
                _container = container;
            }

            public IHttpController Create(HttpRequestMessage request, HttpControllerDescriptor descriptor, Type controllerType) =>
                (IHttpController)_container.GetInstance(controllerType);
        }
    }
}
