namespace Dazzle.Model
{
	/// <summary>
	/// An icon that can be saved to disk.
	/// </summary>
	public interface IIcon
	{
		// write to a file in the given directory, return filename written to
		string WriteToFile(string directory);
		/// <summary>
		/// The file name used by WriteToFile.
		/// </summary>
		string Filename { get; }
	}
}
