/*
 * Tests check which lighting effects the host applies and saves at sign-in, device plug-in, resume
 * and restart. They read the start-up output and the service container imported from Service. The
 * plug-in test changes a saved layout and a global setting on the shared container, and restores
 * the setting in a finally block.
 */
using Common.DeviceDetection;
using Common.GlobalAppSettingsLib;
using Common.Storage;
using Common.Storage.Basic;
using Host;
using Microsoft.Win32;
using SimpleInjector;
using Xunit;
using static Tests.Service;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void SignInAppliesTheDefaultLayoutAndSavesIt()
        {
            Assert.Contains("Keyboard (1001) region 1: basic static", StartOutput);
            Assert.Contains("Keyboard (1001) region 2: basic breathing", StartOutput);
            // The saved layout holds exactly the two effects printed for regions 1 and 2.
            Assert.Equal(2, Saved(Services, Device(1001)).Effects.Count);
        }

        [Fact]
        public void SignInSkipsDisconnectedChromaBoxPortsAndDevicesWithoutTheFeature()
        {
            Assert.Contains("Chroma Box (1002) region 4: basic reactive", StartOutput);
            // Region 3 is the disconnected Chroma Box port, and the mouse lacks the feature, so
            // neither may appear.
            Assert.DoesNotContain("region 3", StartOutput);
            Assert.DoesNotContain("Mouse", StartOutput);
        }

        [Fact]
        public void PlugInAppliesTheLastSavedLayoutUnlessChromaStudioIsEnabled()
        {
            var detection = (UsbDeviceDetection)Services.GetInstance<IDeviceDetection>();
            var layout = Saved(Services, Device(1001));
            layout.GlobalState = 0;
            layout.Effects[0].Effect = "ripple";
            layout.Device = Device(1001);
            // The path is built from the edited layout and its device's active profile, so the
            // next plug-in reads the ripple effect.
            Services.GetInstance<IServerWriter>().Write(new Utility().GetFeatureStoragePath(layout, ActiveProfile(Services, layout.Device).ProfileId.ToString()), "2", layout);

            Assert.Contains("Keyboard (1001) region 1: basic ripple", Lighting(() => detection.PlugIn(1001)));

            var settings = Services.GetInstance<IGlobalAppSettings>().GlobalSetting;
            settings.IsChromaStudioEnabled = true;
            try
            {
                // With Chroma Studio enabled, plugging in must print no lighting at all.
                Assert.Empty(Lighting(() => detection.PlugIn(1001)));
            }
            finally
            {
                // Reset in finally so later tests on the shared settings see it disabled even if
                // the assertion fails.
                settings.IsChromaStudioEnabled = false;
            }
        }

        [Fact]
        public void ResumeAppliesEveryDevicesLayoutAgain()
        {
            // Suspend alone applies nothing; only the resume below re-applies both devices.
            Assert.Empty(Lighting(() => Power.Raise(PowerModes.Suspend)));
            var output = Lighting(() => Power.Raise(PowerModes.Resume));
            Assert.Contains("Keyboard (1001)", output);
            Assert.Contains("Chroma Box (1002)", output);
        }

        [Fact]
        public void AfterARestartTheSameProfileAndLayoutComeBack()
        {
            var restarted = new Container();
            // A new container registered over the same storage simulates a restart.
            Program.Register(restarted, Storage);
            Assert.Equal(ActiveProfile(Services, Device(1001)).ProfileId, ActiveProfile(restarted, Device(1001)).ProfileId);
            Assert.Equal(Saved(Services, Device(1002)).Effects[3].Effect, Saved(restarted, Device(1002)).Effects[3].Effect);
        }
    }
}
