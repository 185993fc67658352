/*
 * Pulls a font's family name out of a font file stream. GetFontName copies the whole stream into a
 * byte array and reads the table directory into a dictionary keyed by four-character tag. It then
 * reads several tables into the parser's fields in a fixed order before scanning the name table
 * for family-name records and choosing one. Every read goes through the big-endian readers below,
 * which share one scratch buffer per instance; ExtractFamilyName creates a fresh parser for each
 * call, so nothing carries over between fonts.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

public sealed partial class FontFileParser
{
        HorizontalMetricsTable m_horizontalMetrics;
        FontHeaderTable m_fontHeader;
        CharacterMapIndex m_characterMap;
        MaxProfileTable m_maxProfile;
        HorizontalHeaderTable m_horizontalHeader;
        LocaTable m_loca;
        /// <summary>
        /// Four-byte scratch space reused by every multi-byte reader, so those readers must not run
        /// concurrently on one instance.
        /// </summary>
        byte[] m_2bytes = new byte[4];

        public FontFileParser()
        {
        }

        #region Utility Function

        /*** 
         * This function must return unsigned 16-bit values 
         * ***/
        ushort read16( byte[] pDataBuf , ref int iOffsetIn )
        {
            // Reads big-endian by filling the scratch buffer in reverse; past the end of the data
            // it returns 0 without advancing the offset.
            if( iOffsetIn+2 > pDataBuf.Length ) {
                m_2bytes[1] = m_2bytes[0] = 0;
            } else {
                m_2bytes[1] = pDataBuf[iOffsetIn++];
                m_2bytes[0] = pDataBuf[iOffsetIn++];
            }

            // BitConverter uses the host byte order, so the reversed fill makes bytes 0x12 0x34
            // read as 0x1234 on a little-endian host.
            return BitConverter.ToUInt16( m_2bytes , 0 );
        }

        /*** 
         * This function must return 16-bit values 
         * ***/
        short read16s( byte[] pDataBuf , ref int iOffsetIn )
        {
            // Same as read16 but signed: bytes 0xFF 0xFE give -2.
            if( iOffsetIn+2 > pDataBuf.Length ) {
                m_2bytes[1] = m_2bytes[0] = 0;
            } else {
                m_2bytes[1] = pDataBuf[iOffsetIn++];
                m_2bytes[0] = pDataBuf[iOffsetIn++];
            }

            return BitConverter.ToInt16( m_2bytes , 0 );
        }

        char read8c( byte[] pDataBuf , ref int iOffsetIn )
        {
            // One byte widened to a char with the same code, 0 to 255; past the end it returns
            // char 0 without advancing.
            if( iOffsetIn+1 > pDataBuf.Length )
                return (char)0;

            return (char)( pDataBuf[ iOffsetIn++ ] );
        }

        byte read8u( byte[] pDataBuf , ref int iOffsetIn )
        {
            // Same bounds test as read8c written with >=; past the end it returns 0 and leaves the
            // offset alone.
            if( iOffsetIn >= pDataBuf.Length )
                return 0;

            return (byte)( pDataBuf[ iOffsetIn++ ] );
        }

        /*** 
         * This function must return unsigned 32-bit values 
         * ***/
        uint read32( byte[] pDataBuf , ref int iOffsetIn )
        {
            // Four bytes, most significant first: 00 01 00 00 gives 65536. Past the end it returns
            // 0 without advancing.
            if( iOffsetIn+4 > pDataBuf.Length ) {
                m_2bytes[0] = m_2bytes[1] = m_2bytes[2] = m_2bytes[3] = 0;
            } else {
                m_2bytes[3] = pDataBuf[ iOffsetIn++ ];
                m_2bytes[2] = pDataBuf[ iOffsetIn++ ];
                m_2bytes[1] = pDataBuf[ iOffsetIn++ ];
                m_2bytes[0] = pDataBuf[ iOffsetIn++ ];
            }

            return BitConverter.ToUInt32( m_2bytes , 0 );
        }

        /*** 
         * This function must return 32-bit values 
         * ***/
        int read32i( byte[] pDataBuf , ref int iOffsetIn )
        {
            // Signed form of read32: FF FF FF FE gives -2.
            if( iOffsetIn+4 > pDataBuf.Length ) {
                m_2bytes[0] = m_2bytes[1] = m_2bytes[2] = m_2bytes[3] = 0;
            } else {
                m_2bytes[3] = pDataBuf[ iOffsetIn++ ];
                m_2bytes[2] = pDataBuf[ iOffsetIn++ ];
                m_2bytes[1] = pDataBuf[ iOffsetIn++ ];
                m_2bytes[0] = pDataBuf[ iOffsetIn++ ];
            }

            return BitConverter.ToInt32( m_2bytes , 0 );
        }

        string GetFontName( Stream pOffsetFile )
        {
            // The whole stream is read into memory from its start, so its length must fit in an int.
            if( pOffsetFile == null || pOffsetFile.Length == 0 ) return null;

            // A stream longer than int.MaxValue bytes wraps in this cast.
            int iDataLength = (int)( pOffsetFile.Length ) , iOffset = 0;
            byte[] pDataBuf = new byte[( iDataLength )];

            // Setting Position needs a seekable stream. ReadExactly throws if fewer than
            // iDataLength bytes arrive.
            pOffsetFile.Position = 0;
            pOffsetFile.ReadExactly( pDataBuf , 0 , iDataLength );

            TableDirectory tHeader = default( TableDirectory );
            // The directory header fills bytes 0 to 11, leaving iOffset at 12, where the table
            // records begin.
            tHeader.Read( this , pDataBuf , ref iOffset );

            List< Triple< int , int , string > > lstFamilyNames = new List< Triple< int , int , string > >();
            Dictionary<string,TableRecord> lstTable = new Dictionary<string,TableRecord>();

            for( int i = 0 ; i < tHeader.TableCount ; i++ )
            {
                TableRecord tTable = default( TableRecord );
                tTable.Read( this , pDataBuf , ref iOffset );
                // The chars 'n','a','m','e', for example, give the key "name" used further down.
                string key = "" + tTable.TagFirst + tTable.TagSecond + tTable.TagThird + tTable.TagFourth;

                // A repeated tag makes the whole lookup return null rather than choose one record.
                if( lstTable.ContainsKey( key ) == true )
                    return null;

                lstTable.Add( key , tTable );
            }

            // Each lookup throws KeyNotFoundException if the font lacks that tag, and each read
            // starts from a fresh copy of the table's offset. The read into m_horizontalHeader
            // must stay before m_horizontalMetrics, which takes its pair count from it.
            int iTableOffset;

            iTableOffset = lstTable[ StringTable.Get( -1127020527 ) ].GetOffset();
            m_maxProfile.Read( this , pDataBuf , ref iTableOffset );

            iTableOffset = lstTable[ StringTable.Get( -1127020508 ) ].GetOffset();
            m_horizontalHeader.ReadHeader( this , pDataBuf , ref iTableOffset );

            iTableOffset = lstTable[ StringTable.Get( -1127020485 ) ].GetOffset();
            m_fontHeader.Read( this , pDataBuf , ref iTableOffset );

            iTableOffset = lstTable[ StringTable.Get( -1127020466 ) ].GetOffset();
            m_characterMap.Read( this , pDataBuf , ref iTableOffset );

            iTableOffset = lstTable[ StringTable.Get( -1127020454 ) ].GetOffset();
            m_horizontalMetrics.Read( this , pDataBuf , ref iTableOffset );

            // Copied to iNameTableStart because string positions count from the table start, while
            // iNameTableOffset walks forward through the records.
            int iNameTableOffset = lstTable[ "name" ].GetOffset();
            int iNameTableStart = iNameTableOffset;

            NameTableHeader fontNameTable = default( NameTableHeader );
            fontNameTable.ReadHeader( this , pDataBuf , ref iNameTableOffset );

            for( int iNameCnt = 0 ; iNameCnt < fontNameTable.Count ; iNameCnt++ )
            {
                NameRecord tRecord = default( NameRecord );
                tRecord.ReadRecord( this , pDataBuf , ref iNameTableOffset );

                // A table at 1000 with storage offset 86, record offset 20 and length 30, for
                // example, covers bytes 1106 up to 1136.
                int iStringStart = iNameTableStart + tRecord.StringOffset + fontNameTable.StringStorageOffset;
                int iStringEnd = iStringStart + tRecord.Length;
                // Records whose bytes fall outside the buffer are skipped instead of throwing.
                if( iStringStart < 0 || iStringEnd < iStringStart || iStringEnd > pDataBuf.Length )
                    continue;

                // Platform 1 strings are decoded as UTF-8, and every other platform as big-endian
                // UTF-16.
                string strName = tRecord.PlatformId == 1
                    ? Encoding.UTF8.GetString( pDataBuf , iStringStart , iStringEnd - iStringStart )
                    : Encoding.BigEndianUnicode.GetString( pDataBuf , iStringStart , iStringEnd - iStringStart );

                // Only name ID 1 with non-empty text is kept, tagged with its platform and
                // encoding IDs for the choice below.
                if( !string.IsNullOrEmpty( strName ) && tRecord.NameId == 1 )
                    lstFamilyNames.Add( new Triple< int , int , string >( tRecord.PlatformId , tRecord.EncodingId , strName ) );
            }

            if( lstFamilyNames.Count > 0 )
            {
                // When every candidate has the same text, the first is returned without comparing
                // IDs.
                bool bAllSame = true;
                foreach( Triple< int , int , string > tName in lstFamilyNames )
                {
                    if( tName.GetThird() != lstFamilyNames[ 0 ].GetThird() )
                        bAllSame = false;
                }

                Triple< int , int , string > tBest = lstFamilyNames[ 0 ];
                if( !bAllSame )
                {
                    // A candidate with a higher platform ID always replaces the pick. With equal
                    // platform and encoding IDs, it replaces the pick only when
                    // ItemRange.IsInRange(true, ...) holds for the pick's text and not for the
                    // candidate's. For example, (1,0,"A") then (3,1,"B") returns "B".
                    foreach( Triple< int , int , string > tName in lstFamilyNames )
                    {
                        if( tBest.GetFirst() < tName.GetFirst() )
                        {
                            tBest = tName;
                        }
                        else if( tBest.GetFirst() == tName.GetFirst() && tBest.GetSecond() == tName.GetSecond()
                            && ItemRange.IsInRange( true , tBest.GetThird() ) && !ItemRange.IsInRange( true , tName.GetThird() ) )
                        {
                            tBest = tName;
                        }
                    }
                }

                return tBest.GetThird();
            }

            // No usable family-name record gives null.
            return null ;
        }

        public static string ExtractFamilyName( Stream pFontFile )
        {
            if( pFontFile == null || pFontFile.Length == 0 ) return null;

            // A new parser per call keeps the scratch buffer and table fields of earlier fonts out
            // of this one; missing tables or a short stream still throw from GetFontName.
            FontFileParser parser = new FontFileParser();
            return parser.GetFontName( pFontFile );
        }

        #endregion
}
