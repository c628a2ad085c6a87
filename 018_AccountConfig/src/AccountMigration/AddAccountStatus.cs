using System;

namespace AccountMigration
{
    /// <summary>Outcome of an account addition that the migration asked for, by request id.</summary>
    public class AddAccountStatus : EventArgs
    {
        public string requestId;
        public bool isSuccess;
    }
}
