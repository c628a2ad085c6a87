/*
 * Returns a RAD file for a resource, given by private ID or object.
 */
namespace Dazzle.Model
{
	public interface IRADProvider
	{
        string GetRadFile(string privateid, bool allowCredUi);
        string GetRadFile(IResource r, bool allowCredUi);
    }
}
