/*
 * Reads one flag from the application configuration, once, when the settings object is built.
 */
using System.Configuration;

namespace Common.GlobalAppSettingsLib
{
    public class GlobalSetting
    {
        public bool IsChromaStudioEnabled { get; set; }
    }

    public interface IGlobalAppSettings
    {
        GlobalSetting GlobalSetting { get; }
    }

    /// <summary>
    /// settings read from App.config at start
    /// </summary>
    public class GlobalAppSettings : IGlobalAppSettings
    {
        /// <summary>
        /// A missing key falls back to false. A value bool.Parse cannot read, such as "yes", throws
        /// during construction.
        /// </summary>
        public GlobalSetting GlobalSetting { get; } = new GlobalSetting
        {
            IsChromaStudioEnabled = bool.Parse(ConfigurationManager.AppSettings["IsChromaStudioEnabled"] ?? "false")
        };
    }
}
