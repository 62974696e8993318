/*
 * Reads a tray item, which is an 8-byte header followed by a protobuf-encoded TrayMetadata, and
 * lists the companion files that belong to it. Open deserializes the metadata and then repairs it.
 * A missing type is filled in from the parts that are present or from the file name, and a missing
 * id, missing text and missing specific data are filled in too. GetFiles uses the repaired type
 * and id to build the expected names of the item, its binary and its images, either under a
 * library folder or under the item's own folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using ProtoBuf;
using Dratavo.Common.Extensions;
using System.Globalization;
using Dratavo.Logging;
using Dratavo.Common.IO;

public class TrayItemFile
{
    private string _filename;
    /// <summary>
    /// Set only when Open is given a path marked as relative.
    /// </summary>
    private string _relativePath;

    public TrayMetadata Metadata { get; private set; }

    public static TrayItemFile Open(string filename)
    {
        // This overload always treats the name as an absolute path; the stream is disposed once
        // the metadata has been read.
        using (var stream = FileEx.OpenRead(filename))
        {
            return TrayItemFile.Open(stream, filename, false);
        }
    }

    private static TrayItemFile Open(Stream stream, string path, bool pathIsRelative)
    {
        // The first 8 bytes are skipped without checking their contents; only a short read is
        // treated as an error.
        int headerLength = 8;
        var headerBytes = new byte[headerLength];
        if (!(stream.Read(headerBytes, 0, headerLength) == headerLength))
        {
            throw new InvalidDataException("TrayItem header length mismatch");
        }
        var trayItem = new TrayItemFile()
        {
            Metadata = Serializer.Deserialize<TrayMetadata>(stream)
        };

        if (path != null)
        {
            if (pathIsRelative)
            {
                trayItem._relativePath = path;
            }
            else
            {
                trayItem._filename = path;
            }
        }

        // For a relative or absent path, the real name is taken from the stream when it is a
        // FileStream; any failure here is ignored.
        if (pathIsRelative || path == null)
        {
            try
            {
                FileStream fileStream = stream as System.IO.FileStream;
                if (fileStream != null)
                {
                    trayItem._filename = fileStream.Name;
                }
            }
            catch { }
        }

        // The type must be repaired first because TryFixMetadata chooses which part to create from
        // the type.
        if (trayItem.Metadata.Type == ExchangeItemTypes.InvalidType)
        {
            TryFixItemType(trayItem);
        }

        if ((trayItem.Metadata.Id == 0) || (trayItem.Metadata.Metadata == null))
        {
            TryFixMetadata(trayItem);
        }

        return trayItem;
    }

    /// <summary>
    /// Tries the parts that are present first and the file name second, and returns false when
    /// neither yields a type or when an exception occurs.
    /// </summary>
    private static bool TryFixItemType(TrayItemFile trayItem)
    {
        try
        {
            ExchangeItemTypes type = ExchangeItemTypes.InvalidType;
            var metadata = trayItem.Metadata?.Metadata;
            if (metadata != null)
            {
                // Household data combined with blueprint or room data means AllTypes; otherwise
                // the first present of household, blueprint and room decides.
                if ((metadata.HhMetadata != null)
                    && ((metadata.BpMetadata != null) || (metadata.RoMetadata != null)))
                {
                    type = ExchangeItemTypes.AllTypes;
                }
                else
                {
                    if (metadata.HhMetadata != null)
                    {
                        type = ExchangeItemTypes.Household;
                    }
                    if (type == ExchangeItemTypes.InvalidType)
                    {
                        if (metadata.BpMetadata != null)
                        {
                            type = ExchangeItemTypes.Blueprint;
                        }
                    }
                    if (type == ExchangeItemTypes.InvalidType)
                    {
                        if (metadata.RoMetadata != null)
                        {
                            type = ExchangeItemTypes.Room;
                        }
                    }
                }
            }

            int typeValue;
            if ((type == ExchangeItemTypes.InvalidType)
                && !String.IsNullOrWhiteSpace(trayItem._filename))
            {
                // Characters 2 to 9 are read as hex: "0x00000002!0x…" gives 2, and only values 1
                // to 4 are accepted. A name shorter than 10 characters throws and is caught below.
                if (Int32.TryParse(Path.GetFileName(String.IsNullOrWhiteSpace(trayItem._filename) ? trayItem._relativePath : trayItem._filename).Substring(2, 8), NumberStyles.AllowHexSpecifier, null, out typeValue)
                && (typeValue > 0) && (typeValue < 5))
                {
                    type = (ExchangeItemTypes)typeValue;
                }
            }
            if (type != ExchangeItemTypes.InvalidType)
            {
                trayItem.Metadata.Type = type;
                return true;
            }
        }
        catch
        {
        }

        return false;
    }

    /// <summary>
    /// Fills a missing id and missing text, then installs a new SpecificData for the type in the
    /// finally block, replacing any existing one. It always returns true.
    /// </summary>
    private static bool TryFixMetadata(TrayItemFile trayItem)
    {
        var metadata = new TrayMetadata.SpecificData();
        try
        {
            ulong id;
            if (trayItem.Metadata.Id == 0)
            {
                // In "0x00000002!0x0123456789abcdef" the prefix is 13 characters long, so
                // Substring(13, 16) gives the id's 16 hex digits. A null or short name throws and
                // skips the placeholder steps.
                if (UInt64.TryParse(Path.GetFileNameWithoutExtension(trayItem._filename).Substring(13, 16), NumberStyles.AllowHexSpecifier, null, out id))
                {
                    trayItem.Metadata.Id = id;
                }
            }
            if (trayItem.Metadata.Name == null)
            {
                trayItem.Metadata.Name = "[BROKEN]";
            }
            if (trayItem.Metadata.Description == null)
            {
                trayItem.Metadata.Description = "[BROKEN,PLEASE REDOWNLOAD]";
            }
            if (trayItem.Metadata.CreatorName == null)
            {
                trayItem.Metadata.CreatorName = "[BROKEN]";
            }
            switch (trayItem.Metadata.Type)
            {
                case ExchangeItemTypes.Blueprint:
                    // With 20 thumbnails, GetFiles lists 19 numbered images in addition to the two
                    // fixed ones.
                    metadata.BpMetadata = new TrayBlueprintMetadata()
                    {
                        NumThumbnails = 20
                    };
                    break;
                case ExchangeItemTypes.Household:
                    metadata.HhMetadata = new TrayHouseholdMetadata()
                    {
                    };
                    break;
                case ExchangeItemTypes.Room:
                    metadata.RoMetadata = new TrayRoomBlueprintMetadata()
                    {
                    };
                    break;
                // AllTypes leaves all three parts null, so none of the AllTypes branches in
                // GetFiles adds anything.
                default:
                    break;
            }
        }
        catch
        {
        }
        finally
        {
            // Because this runs even after an exception, Open never returns an item with null
            // specific data.
            trayItem.Metadata.Metadata = metadata;
        }
        return true;
    }

    /// <summary>
    /// Returns five slots indexed by the digit at position 9 of each name. Slots 2 and 3 are always
    /// filled, and an empty path gives all nulls.
    /// </summary>
    private string[] ResolveHouseholdThumbsInternal(string path)
    {
        if (path == null || path == "")
        {
            return new[] { (string)null, null, null, null, null };
        }
        var results = Directory.EnumerateFiles(path, String.Format("0x??????0?!0x{0:x16}.hhi", Metadata.Id), SearchOption.TopDirectoryOnly);
        var outputs = new string[5];
        int count = 0;
        string masterId = null;

        foreach (string file in results)
        {
            var fileOnlyName = Path.GetFileNameWithoutExtension(file);
            // For "0x1a2b3c02!0x…", position 9 is '2', so the file goes into slot 2; only the
            // digits 0 to 3 are accepted.
            var type = fileOnlyName[9];
            if (!((type >= '0') && (type < '4')))
            {
                continue;
            }

            var id = fileOnlyName.Substring(2, 6);
            var pass = 0;
            for (int i = 0; i < 6; ++i)
            {
                var c = Char.ToUpper(id[i]);
                if (!((c >= '0' && c <= '9') || (c >= 'A' && c <= 'F')))
                {
                    break;
                }
                ++pass;
            }
            if (pass != 6)
            {
                continue;
            }

            if (masterId == null)
            {
                masterId = id;
            }

            var typeId = type - '0';
            // A later match replaces an earlier one unless its path is longer, so the shortest
            // path wins and a tie goes to the last file found.
            if ((outputs[typeId] == null) || (!(file.Length > outputs[typeId].Length)))
            {
                outputs[typeId] = file;
                count++;
            }
        }
        if (outputs[2] == null)
        {
            // If no file was accepted, the name keeps "??????" literally.
            outputs[2] = Path.Combine(path, String.Format("0x{0}02!0x{1:x16}.hhi", masterId ?? "??????", Metadata.Id));
        }
        if (outputs[3] == null)
        {
            outputs[3] = Path.Combine(path, String.Format("0x{0}03!0x{1:x16}.hhi", masterId ?? "??????", Metadata.Id));
        }
        return outputs;
    }

    /// <summary>
    /// Throws when neither a library path nor a file name is known, or when the type is outside 1
    /// to 4. Apart from the household images, the names are built without checking that the files
    /// exist.
    /// </summary>
    public string[] GetFiles(string libraryPath = null)
    {
        if (String.IsNullOrWhiteSpace(libraryPath) && String.IsNullOrWhiteSpace(_filename))
        {
            throw new InvalidOperationException("Must supply a library path when open from stream.");
        }
        if (((int)Metadata.Type < 1) || ((int)Metadata.Type > 4))
        {
            throw new NotSupportedException("Type '" + Metadata.Type.ToString() + "' is not supported!");
        }

        string basePath = !String.IsNullOrWhiteSpace(libraryPath) ? libraryPath : Path.GetDirectoryName(_filename);

        var outputFile = new System.Collections.Generic.List<string>(5);
        // A type of 2 and an id of 0xABC give "0x00000002!0x0000000000000abc.trayitem".
        string itemFilename = String.Format("0x{0:x8}!0x{1:x16}.trayitem", (int)Metadata.Type, Metadata.Id);
        // The opened file is listed as well only when its name differs from the canonical name,
        // ignoring case.
        if (!String.IsNullOrWhiteSpace(_filename) && !String.Equals(Path.GetFileName(_filename), itemFilename, StringComparison.OrdinalIgnoreCase))
        {
            outputFile.Add(_filename);
        }
        outputFile.Add(Path.Combine(basePath, itemFilename));
        if ((Metadata.Type == ExchangeItemTypes.Household) || ((Metadata.Type == ExchangeItemTypes.AllTypes) && (Metadata.Metadata.HhMetadata != null)))
        {
            outputFile.Add(Path.Combine(basePath, String.Format("0x00000000!0x{0:x16}.householdbinary", Metadata.Id)));
            var imgs = ResolveHouseholdThumbsInternal(basePath);
            for (int i = 2; i < 4; ++i)
            {
                if (imgs[i] != null)
                {
                    outputFile.Add(imgs[i]);
                }
            }
            var simData = Metadata.Metadata.HhMetadata.SimData;
            // Capped at the array length so that a FamilySize larger than SimData cannot index
            // past its end; a null array gives zero.
            uint familySize = Math.Min(Metadata.Metadata.HhMetadata.FamilySize, (uint)(simData?.Length ?? 0));
            for (int i = 0; i < familySize; ++i)
            {
                // For i = 0 the name is "0x00000013!0x" followed by the sim id as 16 hex digits
                // and ".sgi".
                outputFile.Add(Path.Combine(basePath, String.Format("0x{0:x7}3!0x{1:x16}.sgi", (i + 1), simData[i].Id)));
            }
        }
        if ((Metadata.Type == ExchangeItemTypes.Blueprint) || ((Metadata.Type == ExchangeItemTypes.AllTypes) && (Metadata.Metadata.BpMetadata != null)))
        {
            outputFile.Add(Path.Combine(basePath, String.Format("0x00000000!0x{0:x16}.blueprint", Metadata.Id)));
            outputFile.Add(Path.Combine(basePath, String.Format("0x00000002!0x{1:x16}.bpi", 0, Metadata.Id)));
            outputFile.Add(Path.Combine(basePath, String.Format("0x00000003!0x{1:x16}.bpi", 0, Metadata.Id)));
            // The cap keeps i within six hex digits. A NumThumbnails of 3 adds "0x00000103!…" and
            // "0x00000203!…", while 0 or 1 adds nothing.
            uint numThumbnails = Math.Min(Metadata.Metadata.BpMetadata.NumThumbnails, 0x1000000u);
            for (int i = 1; i < numThumbnails; ++i)
            {
                outputFile.Add(Path.Combine(basePath, String.Format("0x{0:x6}03!0x{1:x16}.bpi", i, Metadata.Id)));
            }
        }
        if ((Metadata.Type == ExchangeItemTypes.Room) || ((Metadata.Type == ExchangeItemTypes.AllTypes) && (Metadata.Metadata.RoMetadata != null)))
        {
            outputFile.Add(Path.Combine(basePath, String.Format("0x00000000!0x{0:x16}.room", Metadata.Id)));
            outputFile.Add(Path.Combine(basePath, String.Format("0x00000002!0x{1:x16}.rmi", 0, Metadata.Id)));
            outputFile.Add(Path.Combine(basePath, String.Format("0x00000003!0x{1:x16}.rmi", 0, Metadata.Id)));
        }
        return outputFile.ToArray();
    }
}
