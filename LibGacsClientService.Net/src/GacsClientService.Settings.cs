using System.Collections.Generic;
using System.IO;
using System.Linq;
using CtxUtils.CLI;
using MeldeTo.CLI;
using Newtonsoft.Json.Linq;

namespace LibGacsClientService.Net
{
    public partial interface IGacsClientService
    {
        GacsGetSettingResultCLI<bool> GetBoolSetting(string category, string settingName, IGacsClientHandleCLI handle);
    }

    /// <summary>
    /// Reading single settings out of the settings documents the client keeps in sync: category
    /// "root" is the document's settings object itself, any other category an object inside it.
    /// </summary>
    public partial class GacsClientService
    {
        /// <summary>
        /// Prepares the client of a process that only reads settings; a non-empty
        /// <paramref name="documentsFolder"/> is where the synced documents are kept.
        /// </summary>
        public static void Init(ICtxUtilsLoggerDelegateCLI logger, string documentsFolder, bool readOnly)
        {
            if (!string.IsNullOrEmpty(documentsFolder))
            {
                DocumentsFolder = documentsFolder;
            }
        }

        /// <summary>
        /// The boolean setting from the handle's settings document; without a handle (or with the
        /// default handle), from the first configured store's document that holds it.
        /// </summary>
        public GacsGetSettingResultCLI<bool> GetBoolSetting(string category, string settingName, IGacsClientHandleCLI handle)
        {
            var result = new GacsGetSettingResultCLI<bool>();
            IEnumerable<string> handles = new[] { handle?.HandleString };
            if (handle == null || handle.HandleString == DefaultHandleString)
            {
                handles = Directory.Exists(DocumentsFolder)
                    ? Directory.GetFiles(DocumentsFolder, "config-*.json").Select(Path.GetFileNameWithoutExtension).OrderBy(h => h)
                    : Enumerable.Empty<string>();
            }
            foreach (var handleString in handles)
            {
                var document = GetDocument(handleString);
                if (document == null)
                {
                    continue;
                }
                var settings = JObject.Parse(document)["settings"] as JObject;
                var scope = category == "root" ? settings : settings?[category] as JObject;
                var value = scope?[settingName];
                if (value != null && (value.Type == JTokenType.Boolean || value.Type == JTokenType.String) && bool.TryParse(value.ToString(), out var b))
                {
                    result.SettingValue = b;
                    return result;
                }
            }
            result.Error = new CtxErrorCLI(NotFoundErrorCode, "setting not found: " + category + "/" + settingName);
            return result;
        }
    }
}
