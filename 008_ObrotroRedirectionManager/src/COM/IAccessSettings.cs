/*
 * Declares reading and setting an integer value, and setting an enabled flag.
 */
namespace Obrotro.RedirectionManager.COM
{
    public interface IAccessSettings
    {
        int GetAbsoluteValue();
        void SetAbsoluteValue(int value);
        void SetEnabled(bool value);
    }
}
