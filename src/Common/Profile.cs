/*
 * Resolves a device's active profile id from the device's storage folder. When nothing can be read
 * there, it saves a fresh GUID, so later calls return that same id.
 */
using System;
using Common.Storage;
using Common.Storage.Basic;
using Contract.Common;

namespace Common.ProfileLib
{
    public interface IDataProfileResolver
    {
        int Id { get; }
        bool Get(ref Profile profile);
    }

    /// <summary>
    /// gives the device's active profile, kept in server storage and created the first time it is asked for
    /// </summary>
    public class ActiveProfileResolver : IDataProfileResolver
    {
        private const string _NAME = "ActiveProfile";
        private readonly IServerWriter _storage;
        private readonly Utility _util;

        public ActiveProfileResolver(IServerWriter storage, Utility util)
        {
            _storage = storage;
            _util = util;
        }

        public int Id => 0;

        public bool Get(ref Profile profile)
        {
            var path = _util.GetDeviceFolder(profile.Device);
            // The candidate carries a new GUID so that, if Read finds nothing, this same object is
            // written and becomes the active profile.
            var saved = new Profile { Device = profile.Device, ProfileId = Guid.NewGuid() };
            // Returns false only when both the read and the write of the new profile fail. A
            // failed read followed by a good write still succeeds.
            if (!_storage.Read(path, _NAME, ref saved) && !_storage.Write(path, _NAME, saved))
                return false;

            // Only ProfileId is copied back; the caller's Device stays as it was passed.
            profile.ProfileId = saved.ProfileId;
            return true;
        }
    }
}
