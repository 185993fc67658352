using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

/// <summary>
/// Read and write standard Zip files.
/// </summary>
public sealed class Archive : IDisposable
{
    /// <summary>
    /// Gets or sets whether new entries and the archive comment are written with UTF-8 encoded names.
    /// <para>Default value is false.</para>
    /// </summary>
    public bool UseUtf8Names;
    /// <summary>
    /// Gets or sets whether deflated entries are kept even when they are larger than their source.
    /// </summary>
    public bool DisableStoreFallback;
    // footer standard signature
    private const uint endOfCentralDirSignature = 101010256U;
    // a list of the file entries
    private List<ZipEntry> files = new List<ZipEntry>();
    // the base stream of the archive
    private Stream zipStream;
    // the archive comment, set when the archive is created for writing or read from an existing one
    private string comment = string.Empty;
    // the central directory bytes read from an existing archive
    private byte[] centralDirBytes;
    // the number of entries read from an existing archive
    private ushort existingEntryCount;
    // FileAccess mode for the opened archive
    private FileAccess fileAccess;
    // default encoding for names and comments
    private static Encoding defaultEncoding = Encoding.UTF8;

    // CRC32 is an implementation of the standard CRC-32 error-checking algorithm
    // it checks the validity of the uncompressed file contents after the archive entry is decompressed
    internal static uint[] CrcTable = null;
    /// <summary>
    /// Builds the CRC-32 lookup table once, before any entry is written. It uses the reflected
    /// polynomial 0xEDB88320, so bits are processed low-first and the update in WriteFileData
    /// shifts right.
    /// </summary>
    static Archive()
    {
        CrcTable = new uint[256];
        for (int i = 0; i < CrcTable.Length; i++)
        {
            uint val = (uint)i;
            for (int j = 0; j < 8; j++)
            {
                // Each of the 8 steps consumes one bit of the byte value. Entry i ends up as the
                // CRC contribution of byte value i.
                if ((val & 1) != 0)
                    val = 0xedb88320 ^ (val >> 1);
                else
                    val = val >> 1;
            }

            CrcTable[i] = val;
        }
    }

    /// <summary>
    /// Create a new archive object.
    /// </summary>
    public Archive()
    {
    }
    /// <summary>
    /// Create an archive for writing to a stream, with the given archive comment.
    /// </summary>
    /// <param name="stream"></param>
    /// <param name="comment"></param>
    public static Archive CreateWithComment(Stream stream, string comment)
    {
        var archive = new Archive();
        archive.comment = comment;
        archive.zipStream = stream;
        archive.fileAccess = FileAccess.Write;
        return archive;
    }
    /// <summary>
    /// Opens an archive for reading or writing.
    /// The stream must support seeking for both modes.
    /// </summary>
    /// <param name="stream"></param>
    /// <param name="access"></param>
    public static Archive Open(Stream stream, FileAccess access)
    {
        // Writing patches local headers after their data is written, so any write mode needs a
        // seekable stream.
        if (!stream.CanSeek && access != FileAccess.Read)
            throw new InvalidOperationException("Stream cannot seek");

        var archive = new Archive();
        archive.zipStream = stream;
        archive.fileAccess = access;
        // On success the stream is left at the start of the old central directory. Entries added
        // later overwrite it, and Finish writes the saved directory bytes again.
        if (archive.ReadCentralDir())
            return archive;
        else
            throw new Exception("Central dir end of entry is not found.");
    }

    /// <summary>
    /// Add a file to the archive.
    /// </summary>
    /// <param name="method">Compression method.</param>
    /// <param name="pathname">Full path of the file to be added.</param>
    public void AddEntry(CompressionMethod method, string pathname, Stream stream, DateTime modified, string comment)
    {
        if (this.fileAccess == FileAccess.Read)
            throw new InvalidOperationException("Can not add files to archive");
        ZipEntry entry = new ZipEntry();
        entry.Method = method;
        entry.IsUtf8 = this.UseUtf8Names;
        entry.Name = NormalizePathName(pathname);
        entry.Comment = comment == null ? string.Empty : comment;

        // CRC and sizes stay zero here. UpdateFileHeader fills them in once the data has been
        // streamed.
        entry.Crc32 = 0;
        // Offsets and sizes are kept as 32-bit values, as in the classic Zip header fields.
        entry.HeaderOffset = (uint)zipStream.Position;
        entry.LastModified = modified;

        WriteFileHeader(ref entry);
        // The store fallback truncates back to this same position, so DataOffset stays valid after
        // it.
        entry.DataOffset = (uint)zipStream.Position;

        WriteFileData(ref entry, stream);

        // The archive takes ownership of the source stream and closes it once its data is copied.
        stream.Close();

        // This must run after WriteFileData, because the method may have changed to Store and the
        // CRC and sizes are only known now.
        UpdateFileHeader(ref entry);
        files.Add(entry);
        return;
    }

    /// <summary>
    /// Write the central directory to the underlying stream.
    /// </summary>
    public void Finish()
    {
        // Finish is also what Dispose calls. It nulls zipStream at the end, so a second call does
        // nothing.
        if (this.fileAccess != FileAccess.Read && zipStream != null)
        {
            // cd start offset
            uint cdOffset = (uint)this.zipStream.Position;

            // write extra data before start of cd
            if (centralDirBytes != null)
            {
                // Directory records read from an existing archive come first. They stay part of
                // the directory, and the entry count includes existingEntryCount.
                this.zipStream.Write(centralDirBytes, 0, centralDirBytes.Length);
            }

            // write whole central dir
            uint cdSize = 0;
            for (int i = 0; i < files.Count; i++)
            {
                long pos = this.zipStream.Position;
                WriteCentralDirRecord(files[i]);
                // The size is measured from the stream position, so it always matches the bytes
                // actually written, whatever the name and comment lengths.
                cdSize += (uint)(this.zipStream.Position - pos);
            }

            // write cd end of entry
            if (centralDirBytes != null)
                WriteEndRecord(cdSize + (uint)centralDirBytes.Length, cdOffset);
            else
                WriteEndRecord(cdSize, cdOffset);
        }

        if (zipStream != null)
        {
            zipStream.Flush();
            // Disposes the caller's stream as well, so the archive can't be reused after Finish.
            zipStream.Dispose();
            zipStream = null;
        }
    }

    /// <summary>
    /// Read files in the central dir, and pupulate the file entries.
    /// </summary>
    /// <returns></returns>
    public List<ZipEntry> ReadEntries()
    {
        // Only Open sets centralDirBytes. An archive from CreateWithComment has none to read.
        if (centralDirBytes == null)
            throw new InvalidOperationException("Central dir end of entry is not found.");

        List<ZipEntry> files = new List<ZipEntry>();
        int index = 0;
        while (index < centralDirBytes.Length)
        {
            // stop at the first record without the central directory signature
            uint signature = BitConverter.ToUInt32(centralDirBytes, index);
            // Stops at the first record that lacks the central directory signature, so trailing
            // bytes end the walk instead of being parsed.
            if (signature != 0x02014B50)
                break;

            // if the utf8 bit is set, use UTF8 encoding, else the default encoding
            bool isUTF8 = (BitConverter.ToUInt16(centralDirBytes, index + 8) & 0x800) == 0 ? false : true;

            // item meta data
            CompressionMethod method = (CompressionMethod)BitConverter.ToUInt16(centralDirBytes, index + 10);
            // The fixed 46-byte record is read at set offsets: time 12, CRC 16, compressed 20,
            // uncompressed 24, the three lengths 28/30/32, local header offset 42.
            uint modtime = BitConverter.ToUInt32(centralDirBytes, index + 12);
            uint crc32 = BitConverter.ToUInt32(centralDirBytes, index + 16);
            uint comprSize = BitConverter.ToUInt32(centralDirBytes, index + 20);
            uint fileSize = BitConverter.ToUInt32(centralDirBytes, index + 24);
            ushort filenameLen = BitConverter.ToUInt16(centralDirBytes, index + 28);
            ushort extraLen = BitConverter.ToUInt16(centralDirBytes, index + 30);
            ushort commentsLen = BitConverter.ToUInt16(centralDirBytes, index + 32);
            uint headerOffset = BitConverter.ToUInt32(centralDirBytes, index + 42);

            // header size
            uint headerSize = (uint)(46 + filenameLen + extraLen + commentsLen);
            // defaultEncoding is also UTF-8, so both branches decode alike unless that field is
            // changed.
            Encoding encoder = isUTF8 == true ? Encoding.UTF8 : defaultEncoding;

            // create file entry
            ZipEntry entry = new ZipEntry();
            entry.Method = method;
            entry.Name = encoder.GetString(centralDirBytes, index + 46, filenameLen);
            // item comment
            if (commentsLen > 0)
                entry.Comment = encoder.GetString(centralDirBytes, index + 46 + filenameLen + extraLen, commentsLen);

            // The data offset comes from the local header, whose extra field length can differ
            // from the one in the directory.
            entry.DataOffset = GetFileOffset(headerOffset);
            entry.UncompressedSize = fileSize;
            entry.CompressedSize = comprSize;
            entry.HeaderOffset = headerOffset;
            entry.LocalHeaderLength = headerSize;
            entry.Crc32 = crc32;
            entry.LastModified = DosTimeToDateTime(modtime);

            // add to file list
            files.Add(entry);

            // The variable-length parts follow the fixed 46 bytes, so the next record starts after
            // all three.
            index += 46 + filenameLen + extraLen + commentsLen; // Increment the index
        }
        return files;
    }

    // Get Base Stream file offset
    uint GetFileOffset(uint headerOffset)
    {
        byte[] extraData = new byte[2];
        // The position is saved and restored so ReadEntries can call this without moving the
        // stream for its caller.
        long position = zipStream.Position;
        // get filename length
        zipStream.Seek(headerOffset + 26, SeekOrigin.Begin);
        zipStream.Read(extraData, 0, 2);
        ushort filenameLen = BitConverter.ToUInt16(extraData, 0);
        // get extra field length
        zipStream.Read(extraData, 0, 2);
        ushort extraLen = BitConverter.ToUInt16(extraData, 0);
        // For example, header at 100, an 8-byte name and no extra field give data at 100 + 30 + 8
        // = 138.
        zipStream.Position = position;
        // file offset = header size + file name len + extra len + head offset
        return (uint)(30 + filenameLen + extraLen + (long)headerOffset);
    }

    // write file header info to base stream
    void WriteFileHeader(ref ZipEntry entry)
    {
        long startPos = zipStream.Position;
        Encoding encoder = entry.IsUtf8 == true ? Encoding.UTF8 : defaultEncoding;
        byte[] encodedFilename = encoder.GetBytes(entry.Name);

        // Local header signature "PK\3\4", then version needed 20.
        zipStream.Write(new byte[] { 80, 75, 3, 4, 20, 0 }, 0, 6);
        zipStream.Write(BitConverter.GetBytes((ushort)(entry.IsUtf8 == true ? 0x800 : 0)), 0, 2);
        zipStream.Write(BitConverter.GetBytes((ushort)entry.Method), 0, 2);
        zipStream.Write(BitConverter.GetBytes(DateTimeToDosTime(entry.LastModified)), 0, 4);

        // Zeros reserve the CRC and size fields at header offset 14. UpdateFileHeader overwrites
        // them in place.
        zipStream.Write(new byte[] { 0, 0, 0, 0, // crc32
                                           0, 0, 0, 0, // compressed file size
                                           0, 0, 0, 0, // uncompressed file size
                                           }, 0, 12);
        zipStream.Write(BitConverter.GetBytes((ushort)encodedFilename.Length), 0, 2);
        // No extra field is written, so the local header is always 30 bytes plus the encoded name.
        zipStream.Write(BitConverter.GetBytes((ushort)0), 0, 2);
        zipStream.Write(encodedFilename, 0, encodedFilename.Length);

        entry.LocalHeaderLength = (uint)(zipStream.Position - startPos);
    }

    // write file data (with compression if specified) to base stream
    void WriteFileData(ref ZipEntry entry, Stream stream)
    {
        // read file data
        byte[] inData = new byte[16384];
        int readBytes;
        uint file_size = 0;
        long startPos;
        Stream logicalZipStream;

        startPos = zipStream.Position;
        // This is kept so the store fallback can rewind the source. Non-seekable sources use 0,
        // but the fallback never runs for them.
        long sourceStreamPosition = stream.CanSeek ? stream.Position : 0;

        // compress if specified
        if (entry.Method == CompressionMethod.Store)
            logicalZipStream = zipStream;
        else
            logicalZipStream = new ZlibStream(zipStream, 3, true, null);

        // calculate crc-32
        entry.Crc32 = uint.MaxValue;
        // copy contents
        do
        {
            readBytes = stream.Read(inData, 0, inData.Length);
            file_size += (uint)readBytes;
            // compress file contents
            if (readBytes > 0)
            {
                logicalZipStream.Write(inData, 0, readBytes);
                for (uint n = 0; n < readBytes; ++n)
                    entry.Crc32 = CrcTable[(entry.Crc32 ^ inData[n]) & 0xFF] ^ (entry.Crc32 >> 8);
            }
        } while (readBytes > 0);

        // flush and end encoder
        logicalZipStream.Flush();
        if (logicalZipStream is ZlibStream)
            (logicalZipStream as ZlibStream).EndEncoding();
        entry.Crc32 = entry.Crc32 ^ uint.MaxValue;

        // get encoded stream size
        entry.UncompressedSize = file_size;
        // The compressed size is what actually landed in the base stream, not what the encoder was
        // handed.
        entry.CompressedSize = (uint)(zipStream.Position - startPos);
        // if compression method is deflate and the fallback is not disabled, add the file in store
        // method (no encoding) when the compressed data is larger than the source,
        // and if the source stream is seekable, because item is encoded from the source stream.
        if (entry.Method == CompressionMethod.Deflate && !this.DisableStoreFallback && stream.CanSeek && entry.CompressedSize > entry.UncompressedSize)
        {
            // convert to store method
            entry.Method = CompressionMethod.Store;
            // reset position
            this.zipStream.Position = startPos;
            // Truncation drops compressed bytes that a shorter stored copy would not overwrite.
            // The zip stream must support SetLength.
            this.zipStream.SetLength(startPos); // truncate
            // reset source position
            stream.Position = sourceStreamPosition;
            // copy again in store method
            WriteFileData(ref entry, stream);
        }
    }
    // rewrite file-header after updating method, crc and sizes, and restore stream position
    void UpdateFileHeader(ref ZipEntry entry)
    {
        // header end position
        long currPos = zipStream.Position;
        // relative position of the compression method word in the header
        zipStream.Position = entry.HeaderOffset + 8;
        // Header offset 8 holds the method word, which the fallback may have changed.
        zipStream.Write(BitConverter.GetBytes((ushort)entry.Method), 0, 2);
        // relative position of the crc-32 dword in the header
        zipStream.Position = entry.HeaderOffset + 14;
        zipStream.Write(BitConverter.GetBytes(entry.Crc32), 0, 4);
        // update compressed and file size
        zipStream.Write(BitConverter.GetBytes(entry.CompressedSize), 0, 4);
        // The CRC, compressed size and uncompressed size sit back to back at offsets 14, 18 and
        // 22, so no seek is needed between them.
        zipStream.Write(BitConverter.GetBytes(entry.UncompressedSize), 0, 4);
        // reset position
        zipStream.Position = currPos;
    }
    // write file headers when finalizing the archive
    void WriteCentralDirRecord(ZipEntry entry)
    {
        // Name and comment share one encoding, chosen by the same flag that is written into the
        // record.
        Encoding encoder = entry.IsUtf8 == true ? Encoding.UTF8 : defaultEncoding;
        byte[] encodedFilename = encoder.GetBytes(entry.Name);
        byte[] encodedComment = encoder.GetBytes(entry.Comment);

        // Central directory signature "PK\1\2" followed by the version fields.
        zipStream.Write(new byte[] { 80, 75, 1, 2, 23, 11, 20, 0 }, 0, 8);
        zipStream.Write(BitConverter.GetBytes((ushort)(entry.IsUtf8 == true ? 0x800 : 0)), 0, 2);
        zipStream.Write(BitConverter.GetBytes((ushort)entry.Method), 0, 2);
        zipStream.Write(BitConverter.GetBytes(DateTimeToDosTime(entry.LastModified)), 0, 4);
        zipStream.Write(BitConverter.GetBytes(entry.Crc32), 0, 4);
        zipStream.Write(BitConverter.GetBytes(entry.CompressedSize), 0, 4);
        zipStream.Write(BitConverter.GetBytes(entry.UncompressedSize), 0, 4);
        zipStream.Write(BitConverter.GetBytes((ushort)encodedFilename.Length), 0, 2);
        // Extra length is zero, so the record is 46 bytes plus name and comment, as ReadEntries
        // expects.
        zipStream.Write(BitConverter.GetBytes((ushort)0), 0, 2);
        zipStream.Write(BitConverter.GetBytes((ushort)encodedComment.Length), 0, 2);
        // Disk number start, internal attributes, then the two words of the external attributes.
        zipStream.Write(BitConverter.GetBytes((ushort)0), 0, 2);
        zipStream.Write(BitConverter.GetBytes((ushort)0), 0, 2);
        zipStream.Write(BitConverter.GetBytes((ushort)0), 0, 2);
        zipStream.Write(BitConverter.GetBytes((ushort)0x8100), 0, 2);
        zipStream.Write(BitConverter.GetBytes(entry.HeaderOffset), 0, 4);
        zipStream.Write(encodedFilename, 0, encodedFilename.Length);
        zipStream.Write(encodedComment, 0, encodedComment.Length);
    }
    // Writes end-of-central-directory record.
    void WriteEndRecord(uint size, uint offset)
    {
        // The archive comment encoding follows UseUtf8Names at the moment Finish runs.
        Encoding encoder = this.UseUtf8Names == true ? Encoding.UTF8 : defaultEncoding;
        byte[] encodedComment = encoder.GetBytes(comment);
        // End record signature "PK\5\6", then two zero disk numbers.
        zipStream.Write(new byte[] { 80, 75, 5, 6, 0, 0, 0, 0 }, 0, 8);
        // The sum is an int, and only its first two bytes are written. The same count goes into
        // the "this disk" and "total" fields.
        zipStream.Write(BitConverter.GetBytes((ushort)files.Count + existingEntryCount), 0, 2);
        zipStream.Write(BitConverter.GetBytes((ushort)files.Count + existingEntryCount), 0, 2);
        zipStream.Write(BitConverter.GetBytes(size), 0, 4);
        zipStream.Write(BitConverter.GetBytes(offset), 0, 4);
        zipStream.Write(BitConverter.GetBytes((ushort)encodedComment.Length), 0, 2);
        zipStream.Write(encodedComment, 0, encodedComment.Length);
    }

    // encodes/converts DateTime to MSDos format DateTime
    uint DateTimeToDosTime(DateTime modificationTime)
    {
        // Seconds are halved, so DOS times have two-second resolution. Years must fall within
        // 1980–2107 to fit the 7-bit field.
        return (uint)(
        (modificationTime.Second / 2) | (modificationTime.Minute << 5) |
        (modificationTime.Hour << 11) | (modificationTime.Day << 16) |
        (modificationTime.Month << 21) | ((modificationTime.Year - 1980) << 25));
    }
    // converts/decodes an MSDos time or date to DateTime format
    DateTime DosTimeToDateTime(uint dosTime)
    {
        // A value with a zero or out-of-range month or day makes the DateTime constructor throw.
        // An odd second comes back one lower, for example 31 reads back as 30.
        return new DateTime(
            (int)(dosTime >> 25) + 1980,
            (int)(dosTime >> 21) & 15,
            (int)(dosTime >> 16) & 31,
            (int)(dosTime >> 11) & 31,
            (int)(dosTime >> 5) & 63,
            (int)(dosTime & 31) * 2);
    }
    // normalize pathname string
    string NormalizePathName(string pathname)
    {
        // Zip names use forward slashes. Everything up to the first colon is dropped, and outer
        // slashes are trimmed, so "C:\docs\a.txt" becomes "docs/a.txt".
        string normalized = pathname.Replace('\\', '/');
        int index = normalized.IndexOf(':');
        if (index >= 0)
            normalized = normalized.Remove(0, index + 1);
        return normalized.Trim(new char[] { '/' });
    }

    bool ReadCentralDir()
    {
        // 22 bytes is the smallest possible end record, with an empty comment.
        if (zipStream.Length < 22)
        {
            return false;
        }
        try
        {
            // find the begining offset of [end-of-central-dir][comment]
            zipStream.Seek(-17, SeekOrigin.End);
            BinaryReader br = new BinaryReader(zipStream);
            do
            {
                // Each pass steps back 5 and reads 4, a net move of one byte. The first check
                // therefore lands at Length - 22 and then scans back through any comment.
                zipStream.Seek(-5, SeekOrigin.Current);
                uint signature = br.ReadUInt32();

                // find end of entry signature: [0x06054b50]
                if (signature == endOfCentralDirSignature)
                {
                    // skip the disk numbers and the entry count on this disk
                    zipStream.Seek(6, SeekOrigin.Current);
                    // total no. of items
                    ushort total_entries = br.ReadUInt16();
                    // size of [central dir]
                    int cenDirSize = br.ReadInt32();
                    // cd_offset: rel. offset of the start of [central dir]
                    uint cenDirOffset = br.ReadUInt32();
                    ushort commentSize = br.ReadUInt16();

                    // the archive comment must end at the end of the stream
                    if (zipStream.Position + commentSize != zipStream.Length)
                    {
                        return false;
                    }

                    this.existingEntryCount = total_entries;
                    this.comment = defaultEncoding.GetString(br.ReadBytes(commentSize));

                    // allocate and read [central dir]
                    this.centralDirBytes = new byte[cenDirSize];

                    zipStream.Seek(cenDirOffset, SeekOrigin.Begin);
                    // The whole directory is held in memory for ReadEntries and for re-emission by
                    // Finish.
                    zipStream.Read(this.centralDirBytes, 0, cenDirSize);

                    // seek stream to cd start offset
                    zipStream.Seek(cenDirOffset, SeekOrigin.Begin);

                    return true;
                }
            } while (zipStream.Position > 0);
        }
        catch
        {
        }

        return false;
    }

    /// <summary>
    /// Closes the Zip file stream.
    /// </summary>
    public void Dispose()
    {
        // Disposing finalizes the archive: the directory is written and the stream is closed.
        Finish();
    }

    /// <summary>
    /// Represents an entry of the archive.
    /// </summary>
    public struct ZipEntry
    {
        /// <summary>
        /// ZipEntry is a struct, so the writer methods take it by ref to keep the CRC, size and
        /// method updates.
        /// </summary>
        public CompressionMethod Method;
        public string Name;
        public uint UncompressedSize;
        public uint CompressedSize;
        public uint HeaderOffset;
        public uint DataOffset;
        public uint LocalHeaderLength;
        public uint Crc32;
        public DateTime LastModified;
        public string Comment;
        public bool IsUtf8;

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Represents a compression method.
    /// </summary>
    public enum CompressionMethod : ushort
    {
        /// <summary>
        /// Compression method where the bytes are simply written unmodified to the underlying stream.
        /// </summary>
        Store = 0,
        /// <summary>
        /// Deflate algorithm compression method.
        /// </summary>
        Deflate = 8
    }
}
