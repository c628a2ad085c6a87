using System;

namespace Shared
{
    /// <summary>"LoginFinished" event: a store the user has signed in to.</summary>
    public class LoginFinishedEventArgs : EventArgs
    {
        public LoginInfo loginInfo;
    }
}
