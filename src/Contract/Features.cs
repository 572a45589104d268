/*
 * Feature setting classes, each carrying a Feature whose Id and Name identify it: lighting effects
 * is 1, multi-region lighting 2, ChromaBox 3 and basic multi-region lighting 4. A multi-region
 * layout holds a global state, a global effect and per-region effects, and it can be copied. A
 * ChromaBox records which of its ports are connected.
 */
using System.Collections.Generic;
using Contract.Common;

namespace Contract.LightingEffectsLib
{
    public class LightingEffects : IFeature
    {
        /// <summary>
        /// Name comes from nameof, and Utility.GetDefaultFilePath uses it as a folder name, so
        /// renaming a class moves its defaults folder.
        /// </summary>
        public Feature Feature { get; } = new Feature { Id = 1, Name = nameof(LightingEffects) };
        public uint RegionId { get; set; }
        public string Mode { get; set; }
        public string Effect { get; set; }
        public string Name { get; set; }
        public Device Device { get; set; }
        public List<Device> Devices { get; set; } = new List<Device>();
        public List<Profile> Profiles { get; set; } = new List<Profile>();
    }
}

namespace Contract.LightingEffects.MultiRegionLib
{
    public class LightingEffectsMultiRegion : IFeature
    {
        /// <summary>
        /// Being static, the id can be read without an instance, and each instance's Feature copies
        /// it when constructed.
        /// </summary>
        public static readonly int _id = 2;
        public Feature Feature { get; } = new Feature { Id = _id, Name = nameof(LightingEffectsMultiRegion) };
        public Device Device { get; set; }
        public Profile Profile { get; set; }
        public uint GlobalState { get; set; }
        public LightingEffectsLib.LightingEffects GlobalEffect { get; set; }
        public List<LightingEffectsLib.LightingEffects> Effects { get; set; } = new List<LightingEffectsLib.LightingEffects>();

        public LightingEffectsMultiRegion()
        {
        }

        /// <summary>
        /// Effects becomes a new list, so adding or removing regions in the copy leaves the source
        /// alone. The LightingEffects inside it, GlobalEffect, Device and Profile stay shared, so
        /// editing one of them shows in both. A null other throws.
        /// </summary>
        public LightingEffectsMultiRegion(LightingEffectsMultiRegion other)
        {
            Device = other.Device;
            Profile = other.Profile;
            GlobalState = other.GlobalState;
            GlobalEffect = other.GlobalEffect;
            Effects = new List<LightingEffectsLib.LightingEffects>(other.Effects);
        }
    }
}

namespace Contract.ChromaBoxLib
{
    public class ChromaBoxPort
    {
        public uint PortID { get; set; }
        public bool IsConnected { get; set; }
    }

    public class ChromaBox : IFeature
    {
        public static readonly int _id = 3;
        public Feature Feature { get; } = new Feature { Id = _id, Name = nameof(ChromaBox) };
        public Device Device { get; set; }
        public List<ChromaBoxPort> Ports { get; set; } = new List<ChromaBoxPort>();
    }
}

namespace Contract.MRBasicLightingEffectsLib
{
    public class MRBasicLightingEffects : IFeature
    {
        public static readonly int _id = 4;
        public Feature Feature { get; } = new Feature { Id = _id, Name = nameof(MRBasicLightingEffects) };
        public Device Device { get; set; }
        public Profile Profile { get; set; }
    }
}

namespace Contract.Central
{
    public enum UserSettingsChangedEnum
    {
        Denied,
        Loaded
    }
}
