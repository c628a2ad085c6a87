/*
 * Data holders pairing an email with a list of selectable store URLs.
 */
using System.Collections.Generic;

public class EmailDiscoveredStore
{
    public string storeUrl;
    public bool isSelected;
}

public class DiscoveredStoreWithEmail
{
    public List<EmailDiscoveredStore> storeUrls;
    public string email;
}
