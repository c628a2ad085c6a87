/*
 * Keeps a client identifier in a versioned JSON file under an Obrotro folder and reads it back.
 * CreateNewClientIdIfNeeded picks Program Files or ProgramData and removes the older ClientID.txt.
 * It keeps an existing ClientInfo.json only when the file parses, carries version v3 and holds a
 * GUID; otherwise it writes a fresh one. ReadClientIdFromFile looks first under the location
 * CWAUtility reports, then under ProgramData, and returns an empty string for a missing,
 * unparsable or non-GUID value. All file access goes through IFileUtility, while ClientInfo fixes
 * the JSON field names.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace UtilityDotNet
{
    internal class ClientInfoHandler
    {
        private const string ObrotroBaseFolderName = "Obrotro";
        private const string ClientIdTxtFileName = "ClientID.txt";
        private const string ClientInfoFileName = "ClientInfo.json";
        /// <summary>
        /// A stored file whose version field differs from this value is deleted and replaced, and
        /// so is a file that doesn't parse.
        /// </summary>
        private const string Version = "v3";

        private static readonly System.Text.Encoding FileEncoding = System.Text.Encoding.UTF8;
        private readonly IFileUtility fileUtility;

        public ClientInfoHandler() : this(new FileUtility())
        {
        }

        /// <summary>
        /// Set by a field initializer, so both constructors create it, and injecting an
        /// IFileUtility does not replace it.
        /// </summary>
        private readonly CWAUtility cwaUtility = new CWAUtility();

        /// <summary>
        /// All directory and file access in this class goes through the given utility; the
        /// parameterless constructor passes a new FileUtility.
        /// </summary>
        public ClientInfoHandler(IFileUtility fileUtility)
        {
            this.fileUtility = fileUtility;
        }

        /// <summary>
        /// Returns false if any step throws, such as a folder that can't be created or a file that
        /// can't be written. Returns true when the existing file is kept or a new one is written.
        /// The token is used only by DeviceIdGenerator.CreateClientID.
        /// </summary>
        public bool CreateNewClientIdIfNeeded(bool useAdminLocation, IntPtr loggedOnUserToken)
        {
            var successful = true;

            try
            {
                // The admin location uses Program Files, the other uses ProgramData; both get the
                // Obrotro folder beneath them.
                string rootFolderPath = useAdminLocation
                    ? Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles)
                    : Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

                string savedIdFolder = Path.Combine(rootFolderPath, ObrotroBaseFolderName);
                if (!fileUtility.DirectoryExists(savedIdFolder)) fileUtility.CreateDirectory(savedIdFolder);

                string legacyClientIdFilePath = Path.Combine(savedIdFolder, ClientIdTxtFileName);
                if (fileUtility.FileExists(legacyClientIdFilePath))
                {
                    // Delete the older file, since we are going forward with consolidated client id in a single file.
                    fileUtility.DeleteFile(legacyClientIdFilePath);
                }

                string clientIdFilePath = Path.Combine(savedIdFolder, ClientInfoFileName);
                bool newClientIdRequired = false;

                if (fileUtility.FileExists(clientIdFilePath))
                {
                    // Trim does not treat NUL as whitespace, so trailing NUL characters are
                    // stripped separately before the text is parsed as JSON.
                    string existingInfoInFile = fileUtility.ReadAllText(clientIdFilePath, FileEncoding).Trim().TrimEnd('\0');
                    var clientInfo = ParseClientInfo(existingInfoInFile);
                    // An unparsable file yields null here, which never equals the version, so it
                    // also takes the delete-and-regenerate path.
                    if (clientInfo?.Version != Version)
                    {
                        // Delete the current file in case the version doesn't match.
                        fileUtility.DeleteFile(clientIdFilePath);
                        newClientIdRequired = true;
                    }
                    else
                    {
                        string? existingClientId = clientInfo?.ClientId;
                        if (!IsValidGuid(existingClientId))
                        {
                            fileUtility.DeleteFile(clientIdFilePath);
                            newClientIdRequired = true;
                        }
                    }
                }
                else
                {
                    newClientIdRequired = true;
                }

                if (newClientIdRequired)
                {
                    // Writes a JSON object with version set to v3 and a clientId field. Any file
                    // at this path has already been deleted or never existed.
                    var clientInfo = GetClientInfoJson(DeviceIdGenerator.CreateClientID(loggedOnUserToken));
                    fileUtility.WriteAllText(clientIdFilePath, clientInfo, FileEncoding);
                    successful = true;
                }
            }
            catch (Exception)
            {
                successful = false;
            }

            return successful;
        }

        public string ReadClientIdFromFile()
        {
            string clientId = string.Empty;
            try
            {
                // The first candidate is the file name joined directly to the returned location,
                // without the Obrotro folder name that the ProgramData fallback adds.
                string rootFolderPath = cwaUtility.GetProgramFilesObrotroLocation();
                string savedIdFolder = Path.Combine(rootFolderPath, ClientInfoFileName);
                if (!fileUtility.FileExists(savedIdFolder))
                {
                    // Fall back to the folder in ProgramData.
                    rootFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                    savedIdFolder = Path.Combine(rootFolderPath, ObrotroBaseFolderName, ClientInfoFileName);
                }

                // If the fallback file is missing or can't be read, control reaches the catch and
                // the method returns an empty string.
                var infoInFile = fileUtility.ReadAllText(savedIdFolder, FileEncoding)?.Trim().TrimEnd('\0');
                clientId = ParseClientInfo(infoInFile)?.ClientId;
                if (!IsValidGuid(clientId))
                {
                    clientId = string.Empty;
                }
            }
            catch (Exception)
            {
            }

            return clientId;
        }

        /// <summary>
        /// Returns null instead of throwing on text that isn't valid JSON for ClientInfo, so both
        /// callers treat a corrupt file like a wrong one.
        /// </summary>
        private ClientInfo? ParseClientInfo(string fileContent)
        {
            try
            {
                ClientInfo? clientInfo = JsonSerializer.Deserialize<ClientInfo>(fileContent);
                return clientInfo;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private string GetClientInfoJson(string clientId)
        {
            ClientInfo info = new ClientInfo()
            {
                Version = Version,
                ClientId = clientId
            };

            string json = JsonSerializer.Serialize(info);
            return json;
        }

        /// <summary>
        /// Accepts any format Guid.TryParse understands; null or empty input gives false.
        /// </summary>
        private bool IsValidGuid(string guid)
        {
            Guid validatedGuid;
            return Guid.TryParse(guid, out validatedGuid);
        }
    }
    /// <summary>
    /// Shape of ClientInfo.json. With default serializer options, key matching is case-sensitive,
    /// so the keys must be exactly version and clientId.
    /// </summary>
    internal class ClientInfo
    {
        [JsonPropertyName("version")]
        public string Version
        {
            get;
            set;
        }

        [JsonPropertyName("clientId")]
        public string ClientId
        {
            get;
            set;
        }
    }
}
