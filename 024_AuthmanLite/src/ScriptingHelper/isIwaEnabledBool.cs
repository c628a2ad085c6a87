namespace ScriptingHelper
{
    /// <summary>
    /// Reply to the page's isIWAEnabled call, serialized as {"isIwaEnabled": true|false}.
    /// </summary>
    public class isIwaEnabledBool
    {
        public bool isIwaEnabled;

        public isIwaEnabledBool(bool isIwaEnabled)
        {
            this.isIwaEnabled = isIwaEnabled;
        }
    }
}
