using System;

namespace Obrotro.RedirectionManager.COM
{
    /// <summary>
    /// Each manager is addressed by the pair of session id and category.
    /// </summary>
    public interface IController
    {
        void Initialize(IInteropCallback callbacks, IntPtr hWndParent);

        void AddManager(int sessionUniqueId, ManagerCategory type);

        void RemoveManager(int sessionUniqueId, ManagerCategory type);

        void RemoveAll();

        IManager GetManager(int sessionUniqueId, ManagerCategory type);
    }
}
