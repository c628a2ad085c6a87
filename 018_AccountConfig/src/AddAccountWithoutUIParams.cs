/// <summary>
/// Public-field data holder; isDiscoveredByEmail stays false unless a caller sets it.
/// </summary>
public class AddAccountWithoutUIParams
{
    public string storeUrl;

    public bool isDiscoveredByEmail = false;

    public string email;
}
