/*
 * Sign-in check plus an event saying whether user settings preloaded or were denied.
 */
using System;
using Contract.Central;

namespace Common.IxtelinCentral.Accounts
{
    public interface IAccounts
    {
        event Action<UserSettingsChangedEnum> OnCompletedPreLoadUserSettings;
        bool IsLoggedInUser(bool refresh);
    }
}
