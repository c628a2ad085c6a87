/*
 * Declares an empty class holding no state beyond a parameterless constructor.
 */
namespace SSPUtility;


public class DataProtection
{
    public DataProtection()
    {
    }
}
