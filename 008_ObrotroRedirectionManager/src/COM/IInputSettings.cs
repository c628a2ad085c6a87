namespace Obrotro.RedirectionManager.COM
{
    public interface IInputSettings
    {
        /// <summary>
        /// Exchanges all the relative mouse flags at once as one marshaled struct.
        /// </summary>
        RelativeMouseSettings Get();

        void Set(RelativeMouseSettings data);
    }
}
