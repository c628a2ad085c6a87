/*
 * Represents a locally defined resource whose settings all come in through the constructor. Its
 * icon is copied from the original image file to a temporary file the first time any ImageFile
 * size is read, and every size returns that same file. Merging a newer version keeps the existing
 * temporary image unless none exists yet or the original path changed. Install reports success
 * without doing any work, and Unsubscribe always throws CommsError.
 */
using System.Collections.Generic;
using System.Xml;
using Dazzle.Model;

namespace Dazzle.ResourceProvider
{
    // special resource types all subclasses of ResourceBase
    public sealed class LocalResource : ResourceBase
    {
        private readonly string _rid;
        private IProvider _provider;
        /// <summary>
        /// Null until CopyImageToTempOnFirstUse runs or a merge supplies a copy.
        /// </summary>
        private string _tempImageFile;
        /// <summary>
        /// Set by the constructor and replaced by MergeFromNewerVersion. RawImageFile exposes it
        /// without copying.
        /// </summary>
        private string _origImageFile;

        public override string ToString()
        {
            return "LocalResource(" + RID + ")";
        }

        /// <summary>
        /// DisplayOrder stays unset when displayOrder is null or empty. A null launchCommand leaves
        /// LaunchCommandLine as the base class has it. Offline fallback and the offline override
        /// are off for every instance.
        /// </summary>
        public LocalResource(IProvider provider, string rid, SubscriptionState state, string friendlyName, string description, string imageFile, string displayOrder, string regKey, string launchCommand, bool showOnDesktop, bool showOnStartmenu, string startmenufolder, string resourceKey, string launchPreference, bool leaseSupported, string leaseType, double leaseVersion)
        {
            this.State = state;
            _provider = provider;
            _rid = rid;
            this.FriendlyName = friendlyName;
            this.Description = description;
            this.ShowOnDesktop = showOnDesktop;
            this.ShowOnStartmenu = showOnStartmenu;
            this.StartmenuFolder = startmenufolder;
            _origImageFile = imageFile;
            ResourceKey = resourceKey;
            LaunchPreference = launchPreference;
            LeaseSupported = leaseSupported;
            LeaseType = leaseType;
            LeaseVersion = leaseVersion;

            if (!string.IsNullOrEmpty(displayOrder))
            {
                DisplayOrder = new OrderMarker(displayOrder);
            }
            this.SupportsFallbackFromOffline = false;
            this.supportsOfflineUseOverride = false;

            this.Recommended = RecommendedMode.Normal;

            localRegistryKey = regKey;
            if (launchCommand != null)
            {
                LaunchCommandLine = launchCommand;
            }
        }

        public override void DbDumpChild(XmlElement parent, string options)
        {
            XmlElement e = parent.AppendChild("LocalResource");
            DbDumpSelf(e, options);
        }

        /// <summary>
        /// Records the original and temporary image paths before the base fields. The temporary
        /// path is null until the image has been copied.
        /// </summary>
        public override void DbDumpSelf(XmlElement e, string options)
        {
            e.AppendChild("OrigImageFile").InnerText = _origImageFile;
            e.AppendChild("TempImageFile").InnerText = _tempImageFile;
            
            base.DbDumpSelf(e, options);
        }

        public override void Unsubscribe(bool allowCredUi)
        {
            throw new CommsError(null, "Cannot unsubscribe local resource offline");
        }

        public override string RID => _rid;

        public override IProvider Provider => _provider;

        public override bool HaveSuitableClient => true;

        public override string ExtensionClientTypes => null;

        public override IEnumerable<string> FileExtensions => null;

        public string RawImageFile => _origImageFile;

        /// <summary>
        /// All four sizes share the single temporary copy. The empty setter turns any assignment to
        /// a size into a no-op.
        /// </summary>
        public override string ImageFile16
        {
            get
            {
                CopyImageToTempOnFirstUse();
                return _tempImageFile;
            }
            protected set { }
        }

        public override string ImageFile32
        {
            get
            {
                CopyImageToTempOnFirstUse();
                return _tempImageFile;
            }
            protected set { }
        }

        public override string ImageFile48
        {
            get
            {
                CopyImageToTempOnFirstUse();
                return _tempImageFile;
            }
            protected set { }
        }

        public override string ImageFile256
        {
            get
            {
                CopyImageToTempOnFirstUse();
                return _tempImageFile;
            }
            protected set { }
        }

        /// <summary>
        /// Copies lazily, so constructing a resource touches no files. Once _tempImageFile is set,
        /// later reads reuse it without checking whether the source changed.
        /// </summary>
        private void CopyImageToTempOnFirstUse()
        {
            if (_tempImageFile == null)
            {
                _tempImageFile = ResourceUtils.CopyToTempImageFile(_origImageFile);
            }
        }

        public override void MergeFromNewerVersion(IResource newVersion)
        {
            base.MergeFromNewerVersion(newVersion);

            // Do not change the image astonously over time.
            // Only change it if nessassary

            LocalResource n = newVersion as LocalResource;
            if (null != n)
            {
                // Adopts the newer copy only when this one has none or the original path differs,
                // so an unchanged icon keeps the temporary file callers already hold.
                if (_tempImageFile == null || _origImageFile != n._origImageFile)
                {
                    _tempImageFile = n._tempImageFile;
                }

                // Always takes the newer original path, so any later lazy copy starts from it.
                _origImageFile = n._origImageFile;
            }
        }

        public override InstallerJob.Status Install(bool isInitialSubscribe, bool allowCredUI)
        {
            return InstallerJob.Status.Success;
        }

        public override string GetThumbprint()
        {
            return null;
        }
    }
}
