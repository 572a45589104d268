/*
 * Integration tests for the multi-region lighting controller and manager. They run against one
 * in-process server shared through Service, with no network. Lighting output is captured from the
 * console, and saved layouts are read back from storage. They rely on the devices loaded at start:
 * 1001 named Keyboard and 1002 named Chroma Box with port 3 disconnected. Handles 5 and 7 are
 * unknown and check the refusals.
 */
using System.Net;
using System.Net.Http;
using Common.Configurator;
using Common.LightingLib;
using Contract.Common;
using Contract.LightingEffectsLib;
using Contract.LightingEffects.MultiRegionLib;
using Controller.LightingEffectsMultiRegionLib;
using Xunit;
using static Tests.Service;

namespace Tests
{
    public class HttpTests
    {
        /// <summary>
        /// A relative uri resolves against the client's base address, the
        /// lightingeffectsmultiregion controller, so "putglobalstate?..." reaches that action. The
        /// call blocks on Result.
        /// </summary>
        private static HttpResponseMessage Put(string uri, object body = null) =>
            Client.PutAsJsonAsync(uri, body).Result;

        /// <summary>
        /// Reads back, as JSON, the layout the controller currently holds for a device.
        /// </summary>
        private static LightingEffectsMultiRegion Current(long handle) =>
            Client.GetAsync($"getbydevicehandle?handle={handle}").Result.Content.ReadAsAsync<LightingEffectsMultiRegion>().Result;

        /// <summary>
        /// Device is left unset because the handle travels in the query string. Region 0 means the
        /// global effect, and region n lands in Effects[n - 1], as the assertions below show.
        /// </summary>
        private static LightingEffects Effect(uint regionId, string effect, Profile profile) =>
            new LightingEffects { RegionId = regionId, Mode = "basic", Effect = effect, Profiles = { profile } };

        [Fact]
        public void GetGivesTheCurrentLayoutAndRefusesAnUnknownHandle()
        {
            Assert.Equal(1001, Current(1001).Device.Handle);
            // Handle 5 is not connected. The controller answers 500 with its message as a JSON
            // string, hence the escaped quotes.
            var response = Client.GetAsync("getbydevicehandle?handle=5").Result;
            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
            Assert.Equal("\"invalid device handle\"", response.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void PostGivesTheLayoutSavedForTheProfile()
        {
            // The device comes from the connected list and the profile from the active-profile
            // resolver, so the request matches what is stored.
            var asked = new LightingEffectsMultiRegion { Device = Device(1002), Profile = ActiveProfile(Services, Device(1002)) };
            var saved = Client.PostAsJsonAsync("getbydeviceprofile", asked).Result.Content.ReadAsAsync<LightingEffectsMultiRegion>().Result;
            // Index 2 is region 3. This relies on the layout saved for device 1002 having an
            // effect named Aurora there.
            Assert.Equal("Aurora", saved.Effects[2].Name);
        }

        [Fact]
        public void PutByFeatureReplacesARegionOrTheGlobalEffectAppliesAndSavesIt()
        {
            var profile = ActiveProfile(Services, Device(1001));
            // Sets a known global state first, because every test shares one server and its state.
            Put("putglobalstate?handle=1001&bState=false");

            // Lighting keeps only the lines the lighting device printed while the request ran.
            var output = Lighting(() => Assert.Equal(HttpStatusCode.OK, Put("putbyfeature?handle=1001", Effect(2, "fire", profile)).StatusCode));
            Assert.Contains("Keyboard (1001) region 2: basic fire", output);
            // Region 2 is read from Effects[1], since regions are stored one below their id.
            Assert.Equal("fire", Current(1001).Effects[1].Effect);
            // Checks storage as well as memory, through the same resolver the program uses.
            Assert.Equal("fire", Saved(Services, Device(1001)).Effects[1].Effect);

            // Region 0 replaces GlobalEffect rather than an entry of Effects.
            Put("putbyfeature?handle=1001", Effect(0, "starlight", profile));
            Assert.Equal("starlight", Current(1001).GlobalEffect.Effect);
            Assert.Equal("starlight", Saved(Services, Device(1001)).GlobalEffect.Effect);
        }

        [Fact]
        public void PutGlobalStateSwitchesTheGlobalEffectAndSavesIt()
        {
            // Switching on applies the global effect, printed as region 0, and stores GlobalState
            // as 1.
            Assert.Contains("Keyboard (1001) region 0", Lighting(() => Put("putglobalstate?handle=1001&bState=true")));
            Assert.Equal(1u, Saved(Services, Device(1001)).GlobalState);

            // Switching off applies the per-region effects instead, with no global line, and
            // stores 0.
            var output = Lighting(() => Put("putglobalstate?handle=1001&bState=false"));
            Assert.Contains("Keyboard (1001) region 1", output);
            Assert.DoesNotContain("region 0", output);
            Assert.Equal(0u, Saved(Services, Device(1001)).GlobalState);

            // An unknown handle gives 500 here as well.
            Assert.Equal(HttpStatusCode.InternalServerError, Put("putglobalstate?handle=5&bState=true").StatusCode);

            // With port 4 disconnected instead of 3, region 3 lights and region 4 is skipped, so a
            // disconnected port's region id is left out.
            DisconnectPort(4);
            try
            {
                output = Lighting(() => Assert.Equal(HttpStatusCode.OK, Put("putglobalstate?handle=1002&bState=false").StatusCode));
                Assert.Contains("Chroma Box (1002) region 3", output);
                Assert.DoesNotContain("region 4", output);
            }
            finally
            {
                // Puts back the state Service set up at start, port 3 disconnected, even when an
                // assertion fails.
                DisconnectPort(3);
            }
        }

        [Fact]
        public void SyncLightingEffectsSetsTheGlobalEffectOrARegionAndSavesIt()
        {
            // Calls the manager directly, with no HTTP in between.
            var manager = Services.GetInstance<ILightingEffectsMultiRegionManager>();
            var profile = ActiveProfile(Services, Device(1002));
            // A region 0 effect sets GlobalState to 1, and a region effect after it sets it back
            // to 0.
            Assert.Contains("Chroma Box (1002) region 0: basic pulse", Lighting(() => manager.SyncLightingEffects(Device(1002), Effect(0, "pulse", profile))));
            Assert.Equal(1u, Saved(Services, Device(1002)).GlobalState);

            Assert.Contains("Chroma Box (1002) region 1: basic ripple", Lighting(() => manager.SyncLightingEffects(Device(1002), Effect(1, "ripple", profile))));
            var saved = Saved(Services, Device(1002));
            Assert.Equal(0u, saved.GlobalState);
            Assert.Equal("ripple", saved.Effects[0].Effect);
        }

        [Fact]
        public void CommandsApplyAnEffectAndReportARefusal()
        {
            // The factory is resolved by the controller's factory type.
            var factory = Services.GetInstance<ICommandFactory<LightingEffectsMultiRegionCommandFactory>>();
            var effect = new LightingEffects { RegionId = 1, Mode = "basic", Effect = "static", Device = Device(1001) };
            // The command interface has no run method, so reading Result straight away shows the
            // effect was applied when the command was created.
            Assert.True(factory.PutCommand<LightingEffects, bool, IFeature>(effect).Result);

            // Handle 7 is not connected, so the lighting device refuses it and both the put and
            // post commands report the same error.
            effect.Device = new Device { Handle = 7 };
            foreach (var command in new[] { factory.PutCommand<LightingEffects, bool, IFeature>(effect), factory.PostCommand<LightingEffects, bool, IFeature>(effect) })
            {
                Assert.False(command.Result);
                Assert.Equal("set effect failed", command.Error);
            }
        }
    }
}
