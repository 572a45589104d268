// Stand-in for the sign-in service: signs the user in when asked and reports the user's settings loaded.
using System;
using Contract.Central;

namespace Common.IxtelinCentral.Accounts
{
    public class LocalAccounts : IAccounts
    {
        private bool _signedIn;

        public event Action<UserSettingsChangedEnum> OnCompletedPreLoadUserSettings;

        public bool IsLoggedInUser(bool refresh) => _signedIn;

        public void SignIn()
        {
            _signedIn = true;
            OnCompletedPreLoadUserSettings?.Invoke(UserSettingsChangedEnum.Loaded);
        }
    }
}
