/*
 * Defines the JSON shapes exchanged with the iCloud record web service: query, modify, fetch and
 * asset-upload requests, their responses, and a sync-status subclass. A record keeps its data in a
 * map of loosely typed field values, and two computed properties read the modification time and
 * the asset descriptor back out of that map. Fetch results use one type, so returned records and
 * per-record errors deserialize into the same list.
 */
using MeltaRo;
using SQLite;
using System;
using System.Collections.Generic;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Diarium
{
    /// <summary>
    /// Adds the remote file's download links, modification time and size to the shared sync status;
    /// the date and size are nullable so they can stay unknown.
    /// </summary>
    public class ICloudSyncStatus : CloudSyncStatus
    {
        public string DownloadUrl { get; set; }
        public string MediaIndexDownloadUrl { get; set; }
        public DateTimeOffset? MyModifiedDate { get; set; }
        public long? RemoteFileSize { get; set; }
    }

    public class ICloudException : Exception
    {
        public ICloudException(string message) : base(message) {}
    }

    #region Request
    [PreserveAttribute(AllMembers = true)]
    public class ICloudQueryRequest
    {
        public ICloudQuery query { get; set; }
        public List<string> desiredKeys { get; set; }
        public bool zoneWide { get; set; }
        public string continuationMarker { get; set; }
    }

    [PreserveAttribute(AllMembers = true)]
    public class ICloudQuery
    {
        public string recordType { get; set; }
    }

    [PreserveAttribute(AllMembers = true)]
    public class ICloudModifyRequest
    {
        public List<ICloudRecordOperation> operations { get; set; }
    }

    [PreserveAttribute(AllMembers = true)]
    public class ICloudUploadRequest
    {
        /// <summary>
        /// Names each record, type and field for which an upload URL is requested; the reply pairs
        /// each of them with a url.
        /// </summary>
        public List<ICloudAssetField> tokens { get; set; }
    }

    [PreserveAttribute(AllMembers = true)]
    public class ICloudFetchRequest
    {
        public List<ICloudLookup> records { get; set; }
    }

    [PreserveAttribute(AllMembers = true)]
    public class ICloudLookup
    {
        public string recordName { get; set; }
    }
    #endregion

    #region Response
    [PreserveAttribute(AllMembers = true)]
    public class ICloudAssetResponse
    {
        public List<ICloudTokenResponse> tokens { get; set; }
    }
    #endregion

    #region Partials
    [PreserveAttribute(AllMembers = true)]
    public class ICloudRecordOperation
    {
        /// <summary>
        /// Each new operation defaults to forceUpdate, and desiredKeys starts empty so it
        /// serializes as an empty array rather than null.
        /// </summary>
        public string operationType { get; set; } = @"forceUpdate";

        public ICloudRecord record { get; set; }

        public List<string> desiredKeys { get; set; } = new List<string>();
    }

     [PreserveAttribute(AllMembers = true)]
    public class ICloudAssetField
    {
        public string recordName { get; set; }

        public string recordType { get; set; }

        public string fieldName { get; set; }
    }

    [PreserveAttribute(AllMembers = true)]
    public class ICloudTokenResponse
    {
        public string recordName { get; set; }

        public string fieldName { get; set; }

        public string url { get; set; }
    }

    [PreserveAttribute(AllMembers = true)]
    public class ICloudRecord
    {
        public string recordName { get; set; }

        public string recordType { get; set; }

        public Dictionary<string, ICloudField> fields { get; set; }

        /// <summary>
        /// Not serialized; reads the myModifiedDate field as Unix milliseconds, so a stored 1500
        /// gives 1.5 seconds past the epoch. The cast only works when System.Text.Json filled the
        /// fields, since it stores untyped values as JsonElement, and fields must not be null.
        /// </summary>
        [JsonIgnore]
        public DateTimeOffset? MyModifiedDate
        {
            get
            {
                if (!fields.TryGetValue(@"myModifiedDate", out var field))
                    return null;

                return DateTimeOffset.FromUnixTimeMilliseconds(
                    ((JsonElement)field.value).GetInt64());
            }
        }

        /// <summary>
        /// Not serialized; re-parses the raw JSON of the data field into an asset descriptor, or
        /// returns null when the record has no data field.
        /// </summary>
        [JsonIgnore]
        public ICloudAsset AssetFile
        {
            get
            {
                if (!fields.TryGetValue("data", out var field))
                    return null;

                return JsonSerializer.Deserialize<ICloudAsset>(
                    ((JsonElement)field.value).GetRawText());
            }
        }

    }

    /// <summary>
    /// A success fills the inherited record members and a failure fills reason and serverErrorCode,
    /// so one list can hold both kinds of result.
    /// </summary>
    [PreserveAttribute(AllMembers = true)]
    public class ICloudRecordFetchError : ICloudRecord
    {
        public string reason { get; set; }

        public string serverErrorCode { get; set; }

        public Guid uuid { get; set; }

        public string redirectURL { get; set; }
    }

    [PreserveAttribute(AllMembers = true)]
    public class ICloudResponse
    {
        public List<ICloudRecordFetchError> records { get; set; }
    }

    [PreserveAttribute(AllMembers = true)]
    public class ICloudField
    {
        /// <summary>
        /// Declared as object, so after deserialization it holds a JsonElement that the record's
        /// computed properties cast and read.
        /// </summary>
        public object value { get; set; }
    }

    [PreserveAttribute(AllMembers = true)]
    public class ICloudAsset
    {
        public string fileChecksum { get; set; }

        public long size { get; set; }

        public string wrappingKey { get; set; }

        public string receipt { get; set; }

        public string referenceChecksum { get; set; }

        public string downloadURL { get; set; }
    }

    [PreserveAttribute(AllMembers = true)]
    public class UploadAssetResponse
    {
        /// <summary>
        /// The asset descriptor returned under the singleFile key after an upload.
        /// </summary>
        public ICloudAsset singleFile { get; set; }
    }
    #endregion
}
