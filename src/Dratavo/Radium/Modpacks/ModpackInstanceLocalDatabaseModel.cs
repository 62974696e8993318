/*
 * Maps a modpack instance as it is stored in the local JSON database. With opt-in serialization,
 * only properties that carry JsonProperty are read or written. Json.NET fills the private setters
 * through those attributes, so instances come from deserializing rather than from assignment in
 * code.
 */
using Dratavo.Radium.Addons;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Dratavo.Radium.Modpacks
{
  [JsonObject(MemberSerialization.OptIn)]
  public class ModpackInstanceLocalDatabaseModel
  {
    [JsonProperty(PropertyName = "id")]
    public String Id { get; private set; }

    [JsonProperty(PropertyName = "name")]
    public String Name { get; private set; }

    [JsonProperty(PropertyName = "groupId")]
    public String GroupId { get; private set; }

    [JsonProperty(PropertyName = "authors")]
    public IEnumerable<ModAuthorLocalDatabaseModel> Authors { get; private set; }

    [JsonProperty(PropertyName = "gameVersion")]
    public String GameVersion { get; private set; }

    [JsonProperty(PropertyName = "installPath")]
    public String InstallPath { get; private set; }

    [JsonProperty(PropertyName = "gameId")]
    public Int32 GameId { get; private set; }

    [JsonProperty(PropertyName = "projectId")]
    public Int32 ProjectId { get; private set; }

    [JsonProperty(PropertyName = "fileId")]
    public Int32 FileId { get; private set; }

    /// <summary>
    /// Unlike the neighbouring properties, this attribute gives the key positionally, but the key
    /// is still installedFile.
    /// </summary>
    [JsonProperty("installedFile")]
    public AddonFileLocalDatabaseModel InstalledFile { get; private set; }

    /// <summary>
    /// A JSON null or an absent key leaves this null, whereas FileId falls back to 0.
    /// </summary>
    [JsonProperty(PropertyName = "latestFileId")]
    public Int32? LatestFileId { get; private set; }

    [JsonProperty(PropertyName = "installedAddonCount")]
    public Int32 InstalledAddonCount { get; private set; }

    [JsonProperty(PropertyName = "gameVersionTypeId")]
    public Int32? GameVersionTypeId { get; private set; }

    [JsonProperty(PropertyName = "profileImagePath")]
    public String ProfileImagePath { get; private set; }

    [JsonProperty(PropertyName = "allowContentManagement")]
    public Boolean AllowContentManagement { get; private set; }

    [JsonProperty(PropertyName = "creationDate")]
    public DateTime CreationDate { get; private set; }

    [JsonProperty(PropertyName = "lastPlayed")]
    public DateTime LastPlayed { get; private set; }

    [JsonProperty(PropertyName = "playedCount")]
    public Int32 PlayedCount { get; private set; }

    [JsonProperty(PropertyName = "isUserCreated")]
    public Boolean IsUserCreated { get; private set; }

    /// <summary>
    /// An absent key leaves this array null rather than empty.
    /// </summary>
    [JsonProperty(PropertyName = "installedProjects")]
    public ProjectInstanceLocalDatabaseModel[] InstalledProjects { get; private set; }
  }
}
