// Stand-in for the Sims 4 package (DBPF) reader library that ModFileAnalyzer (Dratavo.Games.Sims4) calls; that
// library is not here. It reads a package's resource index for real and hands out a resource's
// bytes when they are stored plainly or zlib-deflated; other compressions throw
// NotSupportedException. Only the members the analyzer uses.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Dratavo.Games.Sims4.Files.Package
{
    /// <summary>An entry of a package's resource index.</summary>
    public interface IResourceIndexE
    {
        uint ResourceType { get; }
    }

    /// <summary>A package opened over a stream; the caller keeps ownership of the stream.</summary>
    public class PackageFile : IDisposable
    {
        private const ushort Deleted = 0xFFE0;
        private const ushort Zlib = 0x5A42;

        private readonly Stream _stream;
        private readonly List<Entry> _index = new List<Entry>();

        private PackageFile(Stream stream)
        {
            _stream = stream;
        }

        /// <summary>Reads the header and the resource index. Throws InvalidDataException when the
        /// stream is not a version 2 package.</summary>
        public static PackageFile OpenPackage(Stream stream)
        {
            var package = new PackageFile(stream);
            package.ReadIndex();
            return package;
        }

        public List<IResourceIndexE> FindAll(Predicate<IResourceIndexE> match)
        {
            return _index.FindAll(e => e.Compression != Deleted && match(e)).ConvertAll(e => (IResourceIndexE)e);
        }

        /// <summary>The resource's uncompressed bytes, as a new stream.</summary>
        public Stream GetResource(IResourceIndexE resource)
        {
            var entry = (Entry)resource;
            _stream.Position = entry.Offset;
            var data = new BinaryReader(_stream).ReadBytes((int)entry.FileSize);
            if (entry.Compression == 0)
            {
                return new MemoryStream(data, false);
            }
            if (entry.Compression != Zlib)
            {
                throw new NotSupportedException($"Compression 0x{entry.Compression:X4} is not read by this stand-in");
            }
            var output = new byte[entry.MemSize];
            // Two bytes of zlib header precede the deflate data.
            using (var deflate = new DeflateStream(new MemoryStream(data, 2, data.Length - 2), CompressionMode.Decompress))
            {
                var read = 0;
                int n;
                while (read < output.Length && (n = deflate.Read(output, read, output.Length - read)) > 0)
                {
                    read += n;
                }
            }
            return new MemoryStream(output, false);
        }

        public void Dispose()
        {
        }

        private void ReadIndex()
        {
            var reader = new BinaryReader(_stream);
            _stream.Position = 0;
            var header = reader.ReadBytes(96);
            if (header.Length < 96 || Encoding.ASCII.GetString(header, 0, 4) != "DBPF" || BitConverter.ToInt32(header, 4) != 2)
            {
                throw new InvalidDataException("Not a version 2 package");
            }
            var count = BitConverter.ToInt32(header, 36);
            long position = BitConverter.ToUInt32(header, 64);
            if (position == 0)
            {
                position = BitConverter.ToUInt32(header, 40);
            }
            if (count == 0)
            {
                return;
            }

            // The index starts with flags naming which of type, group and instance-high are the
            // same for every entry; those are stored once, before the entries.
            _stream.Position = position;
            var flags = reader.ReadUInt32();
            var shared = new uint[3];
            for (var i = 0; i < 3; i++)
            {
                if ((flags & (1u << i)) != 0)
                {
                    shared[i] = reader.ReadUInt32();
                }
            }
            for (var n = 0; n < count; n++)
            {
                var fields = new uint[3];
                for (var i = 0; i < 3; i++)
                {
                    fields[i] = (flags & (1u << i)) != 0 ? shared[i] : reader.ReadUInt32();
                }
                var entry = new Entry
                {
                    ResourceType = fields[0],
                    Group = fields[1],
                    Instance = ((ulong)fields[2] << 32) | reader.ReadUInt32(),
                    Offset = reader.ReadUInt32(),
                };
                var size = reader.ReadUInt32();
                entry.FileSize = size & 0x7FFFFFFF;
                entry.MemSize = reader.ReadUInt32();
                if ((size & 0x80000000) != 0)
                {
                    entry.Compression = reader.ReadUInt16();
                    reader.ReadUInt16();
                }
                _index.Add(entry);
            }
        }

        private class Entry : IResourceIndexE
        {
            public uint ResourceType { get; set; }
            public uint Group { get; set; }
            public ulong Instance { get; set; }
            public uint Offset { get; set; }
            public uint FileSize { get; set; }
            public uint MemSize { get; set; }
            public ushort Compression { get; set; }
        }
    }
}
