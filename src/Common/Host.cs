using System;
using Microsoft.Win32;

namespace Common.Host
{
    public interface ISystemEvents
    {
        event Action<PowerModes> OnPowerStatusChangedEvent;
    }

    /// <summary>
    /// hands on the operating system's power mode changes (sleep and resume)
    /// </summary>
    public class HostSystemEvents : ISystemEvents
    {
        public event Action<PowerModes> OnPowerStatusChangedEvent;

        public HostSystemEvents()
        {
            // The static SystemEvents event holds this handler, which keeps the object alive for
            // the whole process, so build it only once.
            SystemEvents.PowerModeChanged += (sender, e) => OnPowerStatusChangedEvent?.Invoke(e.Mode);
        }
    }
}
