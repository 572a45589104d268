using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using Common.Configurator;
using Common.Host;
using Common.LightingLib;
using Common.ProfileLib;
using Common.Storage;
using Common.Storage.Basic;
using Contract.ChromaBoxLib;
using Contract.Common;
using Contract.LightingEffects.MultiRegionLib;
using Host;
using Microsoft.Win32;
using SimpleInjector;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// test double for the operating system's power events
    /// </summary>
    public class PowerEvents : ISystemEvents
    {
        public event Action<PowerModes> OnPowerStatusChangedEvent;
        /// <summary>
        /// Raising with no subscriber throws.
        /// </summary>
        public void Raise(PowerModes mode) => OnPowerStatusChangedEvent(mode);
    }

    /// <summary>
    /// the program, started once for the whole run (the controller keeps its devices in static state),
    /// with a ChromaBox whose port 3 is not connected and storage in a folder of its own
    /// </summary>
    public static class Service
    {
        /// <summary>
        /// A fresh folder per run, so profiles and layouts saved by earlier runs never leak in.
        /// </summary>
        public static readonly string Storage = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        public static readonly Container Services = new Container();
        public static readonly PowerEvents Power = new PowerEvents();
        public static readonly HttpClient Client;
        public static readonly string StartOutput;
        private static readonly StringWriter _output = new StringWriter();

        static Service()
        {
            // Without this, SimpleInjector throws when ISystemEvents is registered a second time
            // below.
            Services.Options.AllowOverridingRegistrations = true;
            Program.Register(Services, Storage);
            // Replaces HostSystemEvents so tests can raise power modes themselves.
            Services.RegisterInstance<ISystemEvents>(Power);
            // Before Start, so the ChromaBox ports are saved when devices connect.
            DisconnectPort(3);
            // Captured before Start so the lighting output of startup is caught.
            Console.SetOut(_output);
            StartOutput = Lighting(() => Program.Start(Services));
            // HttpServer runs in memory with no listener. The trailing slash in BaseAddress makes
            // relative URIs append to it.
            Client = new HttpClient(new HttpServer(Program.Configure(Services))) { BaseAddress = new Uri("http://localhost/api/lightingeffectsmultiregion/") };
        }

        /// <summary>
        /// saves the ChromaBox's ports with all but one connected
        /// </summary>
        public static void DisconnectPort(uint portId)
        {
            // For example, portId 3 leaves ports 1, 2 and 4 connected.
            var box = new ChromaBox { Ports = new uint[] { 1, 2, 3, 4 }.Select(id => new ChromaBoxPort { PortID = id, IsConnected = id != portId }).ToList() };
            // Product_ID 3588 with Edition_ID 0 gives the folder "3588_0", so the file is
            // <Storage>/3588_0/ChromaBox.xml.
            new ServerWriter(Storage).Write(new Utility().GetChromaBoxFilePath(new Device { Product_ID = 3588 }), box.Feature.Name, box);
        }

        public static Device Device(long handle) => Services.GetInstance<IConfiguratorManager>().FindDevice(handle);

        /// <summary>
        /// what the lighting stand-in printed while the action ran
        /// </summary>
        public static string Lighting(Action action)
        {
            // Cleared first so output from earlier actions is left out.
            _output.GetStringBuilder().Clear();
            action();
            return string.Join("\n", _output.ToString().Split('\n').Where(line => line.StartsWith("LIGHTING")));
        }

        public static Profile ActiveProfile(Container container, Device device)
        {
            var profile = new Profile { Device = device };
            // Single throws unless exactly one resolver has Id 0.
            Assert.True(container.GetAllInstances<IDataProfileResolver>().Single(x => x.Id == 0).Get(ref profile));
            return profile;
        }

        public static LightingEffectsMultiRegion Saved(Container container, Device device)
        {
            var item = new LightingEffectsMultiRegion { Device = device, Profile = ActiveProfile(container, device) };
            Assert.True(container.GetInstance<IDataLightingMultiRegionResolver>().Get(ref item));
            return item;
        }
    }
}
