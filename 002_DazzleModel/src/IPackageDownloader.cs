using System.Collections.Generic;
using Dazzle.BaseClassLibrary;
using System.Xml;

namespace Dazzle.Model
{
	/// <summary>
	/// Result of checking whether a resource has a package ready to launch on this machine.
	/// </summary>
	public enum PackageStatus
	{
		NotApplicable, // no local package for this platform required, or the resource is not installable at all (like a URL shortcut or document).
		/// <summary>
		/// The package exists for another architecture but not for this one, which differs from
		/// NotApplicable where no package is needed at all.
		/// </summary>
		NoLocalPackage, // package is downloaded elsewhere, but not exists on this machine's architecture (e.g. 64bit-only package not present on 32 bit machine).
		GotLocalPackage, // package is already on this machine
		/// <summary>
		/// Not final: a retry may still be under way or waiting on the user, so callers must not
		/// treat it as a failure.
		/// </summary>
		Pending, // download is pending - may be trying or user may be prompted for a retry
		Error // perm error - give up
	}

	/// <summary>
	/// Implementations must be stateless - being idempotent and asynch seems to be a fair requirement anyway
	/// </summary>
	public interface IPackageDownloader
	{
		/// <summary>
		/// Implementations are stateless, so calling this again with the same arguments must be
		/// harmless.
		/// </summary>
		void Refresh(RefreshMode mode, bool foreground, IList<IProvider> providersToRefresh);
		void Register(IGlobalState state);
		PackageStatus GetPackageStatusForLaunch(IResource resource);
		void DbDump(XmlElement e, string options);
	}
}
