using System;

public sealed partial class FontFileParser
{
        private struct LocaTable
        {
            public ulong[] Offsets;

            public void ReadOffsets( FontFileParser parser , byte[] pDataBuf , ref int iOffsetIn )
            {
                bool bShortFormat = parser.m_maxProfile.MetricDataFormat == 0;
                // Holds LastIndex + 1 offsets, one past the last glyph so each glyph's extent can
                // be taken from neighbours.
                Offsets = new ulong[ parser.m_locaHeader.LastIndex + 1 ];

                // Short format stores half offsets, so each value is doubled: stored 120 means
                // byte offset 240.
                if( bShortFormat )
                {
                    for( int i = 0 ; i <= parser.m_locaHeader.LastIndex ; i++ )
                        Offsets[ i ] = (uint)( 2 * parser.read16( pDataBuf , ref iOffsetIn ) );
                }
                else
                {
                    for( int i = 0 ; i <= parser.m_locaHeader.LastIndex ; i++ )
                        Offsets[ i ] = parser.read32( pDataBuf , ref iOffsetIn );
                }

                // Offsets must be non-decreasing; any drop throws.
                for( int i = 1 ; i <= parser.m_locaHeader.LastIndex ; i++ )
                {
                    if( Offsets[ i - 1 ] > Offsets[ i ] )
                        throw new Exception();
                }
            }
        }

        private struct SimpleGlyph
        {
            public ushort[] EndPoints;
            public ushort InstructionLength;
            public byte[] Instructions;
            public byte[] Flags;
            public short[] XCoords;
            public short[] YCoords;

            public void ReadGlyph( int iContourCount , FontFileParser parser , byte[] pDataBuf , ref int iOffsetIn )
            {
                // Zero contours leaves every array null.
                if( iContourCount == 0 )
                    return;

                EndPoints = new ushort[ iContourCount ];
                for( int i = 0 ; i < iContourCount ; i++ )
                    EndPoints[ i ] = parser.read16( pDataBuf , ref iOffsetIn );

                InstructionLength = parser.read16( pDataBuf , ref iOffsetIn );
                Instructions = new byte[ InstructionLength ];
                for( int i = 0 ; i < InstructionLength ; i++ )
                    Instructions[ i ] = parser.read8u( pDataBuf , ref iOffsetIn );

                // Point count is one past the last contour's end point, e.g. end points 3 and 9
                // give 10 points.
                int iPointCount = 1 + EndPoints[ iContourCount - 1 ];
                Flags = new byte[ iPointCount ];

                int iPoint = 0;
                while( iPoint < iPointCount )
                {
                    byte flag = parser.read8u( pDataBuf , ref iOffsetIn );
                    bool bRepeat = ( flag & 8 ) != 0;
                    // Flag bit 8 means the next byte is an extra repeat count, so one flag can
                    // cover 1 to 256 points.
                    int iRepeatCount = 1 + ( bRepeat ? parser.read8u( pDataBuf , ref iOffsetIn ) : 0 );

                    // Repeats are clipped at the point count so a bad count cannot overrun Flags.
                    for( int r = 0 ; r < iRepeatCount && iPoint < iPointCount ; r++ )
                        Flags[ iPoint++ ] = flag;
                }

                for( int iContour = 0 ; iContour < iContourCount ; iContour++ )
                {
                    int iStart = iContour != 0 ? EndPoints[ iContour - 1 ] : 0;
                    int iEnd = EndPoints[ iContour ];

                    // Each contour must span more than one point past the previous end, otherwise
                    // parsing throws.
                    if( iStart >= iEnd )
                        throw new Exception();

                    // Bits 64 and 128 mark contour start and end points.
                    Flags[ iStart ] |= 64;
                    Flags[ iEnd ] |= 128;
                }

                XCoords = new short[ iPointCount ];
                YCoords = new short[ iPointCount ];

                for( int iAxis = 0 ; iAxis < 2 ; iAxis++ )
                {
                    short value = 0;
                    for( int i = 0 ; i < iPointCount ; i++ )
                    {
                        byte flag = Flags[ i ];
                        // Bits 2/4 mean a one-byte magnitude for X/Y, with bits 16/32 giving the
                        // sign; without the short bit, 16/32 mean the coordinate repeats.
                        bool bShort = ( flag & ( iAxis == 0 ? 2 : 4 ) ) != 0;
                        bool bSame = ( flag & ( iAxis == 0 ? 16 : 32 ) ) != 0;
                        short delta;

                        if( bShort )
                        {
                            delta = parser.read8u( pDataBuf , ref iOffsetIn );
                            if( !bSame )
                                delta = (short)( -delta );
                        }
                        else if( bSame )
                        {
                            delta = 0;
                        }
                        else
                        {
                            delta = parser.read16s( pDataBuf , ref iOffsetIn );
                        }

                        // Coordinates are running sums of deltas in 16-bit arithmetic, so extreme
                        // values wrap.
                        value += delta;

                        if( iAxis == 0 )
                            XCoords[ i ] = value;
                        else
                            YCoords[ i ] = value;
                    }
                }
            }
        }

        private struct HeaderTable
        {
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

                // Five 16-bit fields are skipped between GlyphDataFormat and ExtraA.
                for( int i = 0 ; i < 5 ; i++ )
                    parser.read16s( pDataBuf , ref iOffsetIn );

                ExtraA = parser.read16s( pDataBuf , ref iOffsetIn );
                ExtraB = parser.read16s( pDataBuf , ref iOffsetIn );
                // Set only after every field has been read.
                IsLoaded = true;
            }
        }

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

        private struct NameTableHeader
        {
            public ushort Format;
            public ushort Count;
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
            public ushort TableCount;
            public ushort SearchRange;
            public ushort EntrySelector;
            public ushort RangeShift;
        }

        private partial struct TableRecord
        {
            public char TagFirst;
            public char TagSecond;
            public char TagThird;
            public char TagFourth;
            public uint Checksum;
            public uint Offset;
            public uint Length;
        }

        private partial struct MaxProfileTable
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
        }

        private partial struct KerningTable
        {
            public Pair2<ushort, short>[] Pairs;
        }

        internal partial struct NameDirectory2
        {
            internal int DataOffset;
            internal ushort RecordSize;
            internal ushort EntryCount;
            internal NameDirectoryEntry[] Items;

            internal struct NameDirectoryEntry
            {
                internal ushort Id;
                internal ushort Size;
                internal ulong Position;
            }
        }

        private partial struct LocaHeader
        {
            public bool IsSupported;
            public int Reserved;
            public ushort LastIndex;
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
