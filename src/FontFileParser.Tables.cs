/*
 * Reads individual font tables out of a byte buffer that holds a whole font file. Each read method
 * takes the owning parser, the buffer and a ref offset. It reads its fields in order through the
 * parser's big-endian readers and leaves the offset just past what it consumed. Some reads depend
 * on tables filled earlier: LocaTable uses the parser's m_fontHeader and m_maxProfile, and
 * HorizontalMetricsTable uses m_horizontalHeader, so those must be read first. Reads past the end
 * of the buffer yield zeros instead of throwing.
 */
using System;

public sealed partial class FontFileParser
{
        private struct LocaTable
        {
            /// <summary>
            /// One entry per glyph plus a closing one, LastIndex + 1 in all, always held in byte
            /// units whichever width the data uses.
            /// </summary>
            public ulong[] Offsets;

            public void ReadOffsets( FontFileParser parser , byte[] pDataBuf , ref int iOffsetIn )
            {
                // Only MetricDataFormat 0 selects 16-bit entries; any other value, not just 1,
                // selects 32-bit entries.
                bool bShortFormat = parser.m_fontHeader.MetricDataFormat == 0;
                // Sized from m_maxProfile.LastIndex, so the maximum profile and the font header
                // must already be read; LastIndex 0 still gives one entry.
                Offsets = new ulong[ parser.m_maxProfile.LastIndex + 1 ];

                if( bShortFormat )
                {
                    // Short entries store half the offset, so a stored 0x0010 becomes offset 32.
                    for( int i = 0 ; i <= parser.m_maxProfile.LastIndex ; i++ )
                        Offsets[ i ] = (uint)( 2 * parser.read16( pDataBuf , ref iOffsetIn ) );
                }
                else
                {
                    for( int i = 0 ; i <= parser.m_maxProfile.LastIndex ; i++ )
                        Offsets[ i ] = parser.read32( pDataBuf , ref iOffsetIn );
                }

                // Offsets must never decrease: equal neighbours pass, but any drop throws. Entries
                // read past the buffer end come back as 0, so a table cut short after a nonzero
                // entry fails here.
                for( int i = 1 ; i <= parser.m_maxProfile.LastIndex ; i++ )
                {
                    if( Offsets[ i - 1 ] > Offsets[ i ] )
                        throw new Exception();
                }
            }
        }

        private struct SimpleGlyph
        {
            /// <summary>
            /// Index of the last point of each contour, in order; the final entry plus one is the
            /// glyph's point count.
            /// </summary>
            public ushort[] EndPoints;
            public ushort InstructionLength;
            /// <summary>
            /// Raw bytes copied as read; nothing here interprets them.
            /// </summary>
            public byte[] Instructions;
            /// <summary>
            /// One flag per point after repeats are expanded. Bits 2 and 16 steer X decoding, bits
            /// 4 and 32 steer Y decoding, and bits 64 and 128 are set here to mark contour starts
            /// and ends.
            /// </summary>
            public byte[] Flags;
            /// <summary>
            /// Absolute values, summed from the stored deltas.
            /// </summary>
            public short[] XCoords;
            public short[] YCoords;

            /// <summary>
            /// The caller supplies the contour count, and the offset must point at the first
            /// end-point entry. The data is read as end points, instruction length and bytes,
            /// packed flags, then every X delta followed by every Y delta.
            /// </summary>
            public void ReadGlyph( int iContourCount , FontFileParser parser , byte[] pDataBuf , ref int iOffsetIn )
            {
                // A zero count reads nothing and leaves every array null; a negative count throws
                // when the end-point array is allocated.
                if( iContourCount == 0 )
                    return;

                EndPoints = new ushort[ iContourCount ];
                for( int i = 0 ; i < iContourCount ; i++ )
                    EndPoints[ i ] = parser.read16( pDataBuf , ref iOffsetIn );

                InstructionLength = parser.read16( pDataBuf , ref iOffsetIn );
                Instructions = new byte[ InstructionLength ];
                for( int i = 0 ; i < InstructionLength ; i++ )
                    Instructions[ i ] = parser.read8u( pDataBuf , ref iOffsetIn );

                // End points 3 and 7, for example, give 8 points.
                int iPointCount = 1 + EndPoints[ iContourCount - 1 ];
                Flags = new byte[ iPointCount ];

                int iPoint = 0;
                while( iPoint < iPointCount )
                {
                    byte flag = parser.read8u( pDataBuf , ref iOffsetIn );
                    // Flag bit 8 means the next byte is an extra repeat count: flag 0x09 followed
                    // by 3 fills four points with 0x09. The count byte is still consumed when
                    // repeats would pass the point count, but the surplus copies are dropped.
                    bool bRepeat = ( flag & 8 ) != 0;
                    int iRepeatCount = 1 + ( bRepeat ? parser.read8u( pDataBuf , ref iOffsetIn ) : 0 );

                    for( int r = 0 ; r < iRepeatCount && iPoint < iPointCount ; r++ )
                        Flags[ iPoint++ ] = flag;
                }

                for( int iContour = 0 ; iContour < iContourCount ; iContour++ )
                {
                    // The first contour starts at point 0 and each later one just after the
                    // previous end. Ends 3, 3 therefore give a second contour from 4 to 3, which
                    // throws.
                    int iStart = iContour != 0 ? EndPoints[ iContour - 1 ] + 1 : 0;
                    int iEnd = EndPoints[ iContour ];

                    // Each contour must hold at least one point past the previous end, otherwise
                    // parsing throws.
                    if( iStart > iEnd )
                        throw new Exception();

                    // These two bits are set after the flags are read and are not among the bits
                    // the coordinate loop tests, so they do not change decoding.
                    Flags[ iStart ] |= 64;
                    Flags[ iEnd ] |= 128;
                }

                XCoords = new short[ iPointCount ];
                YCoords = new short[ iPointCount ];

                // Axis 0 decodes X using flag bits 2 and 16, and axis 1 decodes Y using 4 and 32.
                // The loop takes all X deltas before any Y delta, so the data must hold them in
                // that order.
                for( int iAxis = 0 ; iAxis < 2 ; iAxis++ )
                {
                    // The running total restarts at 0 for each axis, so the first point's delta is
                    // its absolute position.
                    short value = 0;
                    for( int i = 0 ; i < iPointCount ; i++ )
                    {
                        byte flag = Flags[ i ];
                        bool bShort = ( flag & ( iAxis == 0 ? 2 : 4 ) ) != 0;
                        bool bSame = ( flag & ( iAxis == 0 ? 16 : 32 ) ) != 0;
                        short delta;

                        // A one-byte delta is a magnitude whose sign comes from the second bit:
                        // byte 10 gives +10 with that bit set and -10 without it.
                        if( bShort )
                        {
                            delta = parser.read8u( pDataBuf , ref iOffsetIn );
                            if( !bSame )
                                delta = (short)( -delta );
                        }
                        else if( bSame )
                        {
                            // Without the short bit, the second bit means the point repeats the
                            // previous point's value on this axis.
                            delta = 0;
                        }
                        else
                        {
                            // Otherwise a full signed 16-bit delta follows.
                            delta = parser.read16s( pDataBuf , ref iOffsetIn );
                        }

                        // The sum is cast back to short, so it wraps past 32767 unless checked
                        // arithmetic is on. Deltas 10 then -3, for example, give positions 10 and
                        // 7.
                        value += delta;

                        if( iAxis == 0 )
                            XCoords[ i ] = value;
                        else
                            YCoords[ i ] = value;
                    }
                }
            }
        }

        /// <summary>
        /// Fields are filled purely by position, 36 bytes in all: a 32-bit value, nine signed
        /// 16-bit values, five skipped 16-bit values, then ExtraA and ExtraB.
        /// </summary>
        private struct HorizontalHeaderTable
        {
            /// <summary>
            /// Set only after every slot has been read; a read past the buffer end still sets it,
            /// with zeros in the fields.
            /// </summary>
            public bool IsLoaded;
            public int Version;
            public int XMin;
            public int YMin;
            public int XMax;
            public int YMax;
            public int MacStyle;
            public int LowestRecPpem;
            public int FontDirectionHint;
            public short IndexToLocFormat;
            public short GlyphDataFormat;
            public short ExtraA;
            public short ExtraB;

            public void ReadHeader( FontFileParser parser , byte[] pDataBuf , ref int iOffsetIn )
            {
                Version = parser.read32i( pDataBuf , ref iOffsetIn );
                XMin = parser.read16s( pDataBuf , ref iOffsetIn );
                YMin = parser.read16s( pDataBuf , ref iOffsetIn );
                XMax = parser.read16s( pDataBuf , ref iOffsetIn );
                YMax = parser.read16s( pDataBuf , ref iOffsetIn );
                MacStyle = parser.read16s( pDataBuf , ref iOffsetIn );
                LowestRecPpem = parser.read16s( pDataBuf , ref iOffsetIn );
                FontDirectionHint = parser.read16s( pDataBuf , ref iOffsetIn );
                IndexToLocFormat = parser.read16s( pDataBuf , ref iOffsetIn );
                GlyphDataFormat = parser.read16s( pDataBuf , ref iOffsetIn );

                // Ten bytes that this struct does not keep.
                for( int i = 0 ; i < 5 ; i++ )
                    parser.read16s( pDataBuf , ref iOffsetIn );

                // ExtraB is the count that HorizontalMetricsTable reads its pairs by.
                ExtraA = parser.read16s( pDataBuf , ref iOffsetIn );
                ExtraB = parser.read16s( pDataBuf , ref iOffsetIn );
                IsLoaded = true;
            }
        }

        /// <summary>
        /// One 12-byte record of six 16-bit fields. Its string lives at table start +
        /// StringStorageOffset + StringOffset, as GetFontName computes.
        /// </summary>
        private struct NameRecord
        {
            public ushort PlatformId;
            public ushort EncodingId;
            public ushort LanguageId;
            public ushort NameId;
            public ushort Length;
            public ushort StringOffset;

            public void ReadRecord( FontFileParser parser , byte[] pDataBuf , ref int iOffsetIn )
            {
                PlatformId = parser.read16( pDataBuf , ref iOffsetIn );
                EncodingId = parser.read16( pDataBuf , ref iOffsetIn );
                LanguageId = parser.read16( pDataBuf , ref iOffsetIn );
                NameId = parser.read16( pDataBuf , ref iOffsetIn );
                Length = parser.read16( pDataBuf , ref iOffsetIn );
                StringOffset = parser.read16( pDataBuf , ref iOffsetIn );
            }
        }

        /// <summary>
        /// The 6-byte start of a name table; the Count records follow directly, so after ReadHeader
        /// the offset points at the first one.
        /// </summary>
        private struct NameTableHeader
        {
            public ushort Format;
            public ushort Count;
            /// <summary>
            /// Measured from the table's own start; each record's StringOffset is added to it.
            /// </summary>
            public ushort StringStorageOffset;

            public void ReadHeader( FontFileParser parser , byte[] pDataBuf , ref int iOffsetIn )
            {
                Format = parser.read16( pDataBuf , ref iOffsetIn );
                Count = parser.read16( pDataBuf , ref iOffsetIn );
                StringStorageOffset = parser.read16( pDataBuf , ref iOffsetIn );
            }
        }

        private partial struct TableDirectory
        {
            public ushort Format;
            public ushort Reserved;
            /// <summary>
            /// Number of 16-byte table records that follow this 12-byte header; GetFontName reads
            /// exactly that many.
            /// </summary>
            public ushort TableCount;
            public ushort SearchRange;
            public ushort EntrySelector;
            public ushort RangeShift;

            // The offset subtable at the start of the file (12 bytes). The 32-bit sfnt version is
            // read as two halves: 0x00010000 gives Format 1 and Reserved 0.
            public void Read( FontFileParser parser , byte[] pDataBuf , ref int iOffsetIn )
            {
                Format = parser.read16( pDataBuf , ref iOffsetIn );
                Reserved = parser.read16( pDataBuf , ref iOffsetIn );
                TableCount = parser.read16( pDataBuf , ref iOffsetIn );
                SearchRange = parser.read16( pDataBuf , ref iOffsetIn );
                EntrySelector = parser.read16( pDataBuf , ref iOffsetIn );
                RangeShift = parser.read16( pDataBuf , ref iOffsetIn );
            }
        }

        private partial struct TableRecord
        {
            /// <summary>
            /// Each tag byte is widened to a char with the same code, so the four chars joined form
            /// the key GetFontName looks tables up by.
            /// </summary>
            public char TagFirst;
            public char TagSecond;
            public char TagThird;
            public char TagFourth;
            public uint Checksum;
            public uint Offset;
            public uint Length;

            // One 16-byte table record: four tag bytes, then checksum, offset and length.
            public void Read( FontFileParser parser , byte[] pDataBuf , ref int iOffsetIn )
            {
                TagFirst = parser.read8c( pDataBuf , ref iOffsetIn );
                TagSecond = parser.read8c( pDataBuf , ref iOffsetIn );
                TagThird = parser.read8c( pDataBuf , ref iOffsetIn );
                TagFourth = parser.read8c( pDataBuf , ref iOffsetIn );
                Checksum = parser.read32( pDataBuf , ref iOffsetIn );
                Offset = parser.read32( pDataBuf , ref iOffsetIn );
                Length = parser.read32( pDataBuf , ref iOffsetIn );
            }

            // The table's start from the beginning of the file.
            public int GetOffset()
            {
                return (int)Offset;
            }
        }

        private partial struct FontHeaderTable
        {
            public bool IsBold;
            public int Ascent;
            public int Descent;
            public int LineGap;
            public int AdvanceWidthMax;
            public int MinLeftBearing;
            public int MinRightBearing;
            public int MaxExtent;
            public int CaretSlopeRise;
            public int CaretSlopeRun;
            public int CaretOffset;
            public int Reserved1;
            public int Reserved2;
            public int Reserved3;
            public int MetricDataFormat;
            public int NumberOfHMetrics;

            // Reads the font header table (54 bytes), one field per slot in order, the two 64-bit
            // dates skipped: version, fontRevision, checkSumAdjustment, magicNumber (32-bit), flags,
            // unitsPerEm, then xMin, yMin, xMax, yMax, macStyle, lowestRecPPEM, fontDirectionHint,
            // indexToLocFormat (MetricDataFormat: 0 short loca offsets, 1 long, as LocaTable reads
            // it) and glyphDataFormat. IsBold is macStyle's bit 0.
            public void Read( FontFileParser parser , byte[] pDataBuf , ref int iOffsetIn )
            {
                Ascent = parser.read32i( pDataBuf , ref iOffsetIn );
                Descent = parser.read32i( pDataBuf , ref iOffsetIn );
                LineGap = parser.read32i( pDataBuf , ref iOffsetIn );
                AdvanceWidthMax = parser.read32i( pDataBuf , ref iOffsetIn );
                // Read unsigned into an int, so 0xFFFF lands here as 65535, not -1.
                MinLeftBearing = parser.read16( pDataBuf , ref iOffsetIn );
                MinRightBearing = parser.read16( pDataBuf , ref iOffsetIn );

                // created and modified: two 64-bit dates.
                for( int i = 0 ; i < 4 ; i++ )
                    parser.read32( pDataBuf , ref iOffsetIn );

                MaxExtent = parser.read16s( pDataBuf , ref iOffsetIn );
                CaretSlopeRise = parser.read16s( pDataBuf , ref iOffsetIn );
                CaretSlopeRun = parser.read16s( pDataBuf , ref iOffsetIn );
                CaretOffset = parser.read16s( pDataBuf , ref iOffsetIn );
                Reserved1 = parser.read16( pDataBuf , ref iOffsetIn );
                Reserved2 = parser.read16( pDataBuf , ref iOffsetIn );
                Reserved3 = parser.read16s( pDataBuf , ref iOffsetIn );
                MetricDataFormat = parser.read16s( pDataBuf , ref iOffsetIn );
                NumberOfHMetrics = parser.read16s( pDataBuf , ref iOffsetIn );
                // A macStyle of 0x0003 gives IsBold true, and 0x0002 gives false.
                IsBold = ( Reserved1 & 1 ) != 0;
            }
        }

        private partial struct HorizontalMetricsTable
        {
            public Pair2<ushort, short>[] Pairs;

            // Reads the horizontal metrics: one (advanceWidth, leftSideBearing) pair for each of
            // the numberOfHMetrics that the horizontal header gave (HorizontalHeaderTable.ExtraB), so
            // that header must be read first. The trailing left side bearings are not read.
            public void Read( FontFileParser parser , byte[] pDataBuf , ref int iOffsetIn )
            {
                // ExtraB is stored signed, so casting through ushort restores counts above 32767:
                // a stored -1 becomes 65535 pairs.
                int iCount = (ushort)parser.m_horizontalHeader.ExtraB;
                Pairs = new Pair2<ushort, short>[ iCount ];
                for( int i = 0 ; i < iCount ; i++ )
                {
                    ushort advance = parser.read16( pDataBuf , ref iOffsetIn );
                    short bearing = parser.read16s( pDataBuf , ref iOffsetIn );
                    Pairs[ i ] = new Pair2<ushort, short>( advance , bearing );
                }
            }
        }

        internal partial struct CharacterMapIndex
        {
            internal int DataOffset;
            internal ushort RecordSize;
            internal ushort EntryCount;
            internal NameDirectoryEntry[] Items;

            // Reads the character map's index: DataOffset is where the table starts (the base of
            // every subtable offset), RecordSize its version, EntryCount its number of encoding
            // records; each record gives platformID (Id), encodingID (Size) and the 32-bit
            // subtable offset from DataOffset (Position).
            internal void Read( FontFileParser parser , byte[] pDataBuf , ref int iOffsetIn )
            {
                // Captured before any read, so it marks the table's own start rather than the
                // position after its 4-byte head.
                DataOffset = iOffsetIn;
                RecordSize = parser.read16( pDataBuf , ref iOffsetIn );
                EntryCount = parser.read16( pDataBuf , ref iOffsetIn );
                // Each encoding record is 8 bytes; EntryCount 0 gives an empty array.
                Items = new NameDirectoryEntry[ EntryCount ];
                for( int i = 0 ; i < EntryCount ; i++ )
                {
                    Items[ i ].Id = parser.read16( pDataBuf , ref iOffsetIn );
                    Items[ i ].Size = parser.read16( pDataBuf , ref iOffsetIn );
                    Items[ i ].Position = parser.read32( pDataBuf , ref iOffsetIn );
                }
            }

            internal struct NameDirectoryEntry
            {
                internal ushort Id;
                internal ushort Size;
                internal ulong Position;
            }
        }

        private partial struct MaxProfileTable
        {
            public bool IsSupported;
            public int Reserved;
            public ushort LastIndex;

            // Reads the head of the maximum profile: the 32-bit version (Reserved) and numGlyphs
            // (LastIndex, the glyph count that LocaTable reads LastIndex + 1 offsets for). Only
            // version 1.0 carries TrueType outlines; 0.5 is for CFF fonts.
            public void Read( FontFileParser parser , byte[] pDataBuf , ref int iOffsetIn )
            {
                Reserved = parser.read32i( pDataBuf , ref iOffsetIn );
                LastIndex = parser.read16( pDataBuf , ref iOffsetIn );
                // Any other value, including the 0 returned for a truncated buffer, leaves
                // IsSupported false.
                IsSupported = Reserved == 0x00010000;
            }
        }

        private struct HorizontalHeader
        {
            public short Ascender;
            public short Descender;
            public short LineGapValue;
            public short Advance;
            public short Bearing;
        }
}
