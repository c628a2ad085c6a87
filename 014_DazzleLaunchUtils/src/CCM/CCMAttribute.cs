namespace Dazzle.LaunchUtils.CCM
{
    /// <summary>
    /// Session attributes that can be asked of the session manager.
    /// </summary>
    public enum CCMAttribute
    {
        ctxsAttrAADPublicKeyJwkThumbprint = 1,
    }
}
