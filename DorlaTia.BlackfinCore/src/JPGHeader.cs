/*
 * Builds the byte headers that go before entropy-coded image data. CreateJPGHeader and
 * CreateMJPGHeader append, in order, the start-of-image, APP0, quantization, four Huffman table,
 * restart-interval, frame and scan segments to one growing list, and they differ only in the APP0
 * identifier bytes. The static tables supply the quantization bases and packed Huffman entries.
 * The two DefineHuffmanTableMarker helpers write into that same list and patch their own length
 * fields once the segment is complete. A caller places the scan data after the header and ends the
 * image with CreateJPGFooter.
 */
using System;
using System.IO.Ports;
using System.Collections.Generic;
using System.Windows;
using DorlaTia.BlackfinCore;


namespace DorlaTia.BlackfinCore
{
    static class JPGHeader
    {
        private const int QTABLE_SIZE = 64;
        /// <summary>
        /// Total entries in HuffmanTable: two AC blocks of 176 and two DC blocks of 16, so 2 * 176
        /// + 2 * 16 = 384.
        /// </summary>
        private const int HUFFTABLE_SIZE = 384;

        static uint[] std_luma_quant_tbl =
        {
            16, 11, 12, 14, 12, 10, 16, 14,
            13, 14, 18, 17, 16, 19, 24, 40,
            26, 24, 22, 22, 24, 49, 35, 37,
            29, 40, 58, 51, 61, 60, 57, 51,
            56, 55, 64, 72, 92, 78, 64, 68,
            87, 69, 55, 56, 80, 109, 81, 87,
            95, 98, 103, 104, 103, 62, 77, 113,
            121, 112, 100, 120, 92, 101, 103, 99,
        };
        static uint[] std_chroma_quant_tbl =
        {
            17, 18, 18, 24, 21, 24, 47, 26,
            26, 47, 99, 66, 56, 66, 99, 99,
            99, 99, 99, 99, 99, 99, 99, 99,
            99, 99, 99, 99, 99, 99, 99, 99,
            99, 99, 99, 99, 99, 99, 99, 99,
            99, 99, 99, 99, 99, 99, 99, 99,
            99, 99, 99, 99, 99, 99, 99, 99,
            99, 99, 99, 99, 99, 99, 99, 99,
        };
        /// <summary>
        /// The marker helpers compare each entry shifted right by eight against a code-length
        /// index; the offsets passed in are 0 and 176 for the two AC blocks, and 352 and 368 (11*32
        /// and 11*32+16) for the two DC blocks.
        /// </summary>
        static uint[] HuffmanTable =
        {
            /* LUM AC */
            0x100, 0x101, 0x204, 0x30b, 0x41a, 0x678, 0x7f8, 0x9f6, 0xf82, 0xf83,
            0x30c, 0x41b, 0x679, 0x8f6, 0xaf6, 0xf84, 0xf85, 0xf86, 0xf87, 0xf88,
            0x41c, 0x7f9, 0x9f7, 0xbf4, 0xf89, 0xf8a, 0xf8b, 0xf8c, 0xf8d, 0xf8e,
            0x53a, 0x8f7, 0xbf5, 0xf8f, 0xf90, 0xf91, 0xf92, 0xf93, 0xf94, 0xf95,
            0x53b, 0x9f8, 0xf96, 0xf97, 0xf98, 0xf99, 0xf9a, 0xf9b, 0xf9c, 0xf9d,
            0x67a, 0xaf7, 0xf9e, 0xf9f, 0xfa0, 0xfa1, 0xfa2, 0xfa3, 0xfa4, 0xfa5,
            0x67b, 0xbf6, 0xfa6, 0xfa7, 0xfa8, 0xfa9, 0xfaa, 0xfab, 0xfac, 0xfad,
            0x7fa, 0xbf7, 0xfae, 0xfaf, 0xfb0, 0xfb1, 0xfb2, 0xfb3, 0xfb4, 0xfb5,
            0x8f8, 0xec0, 0xfb6, 0xfb7, 0xfb8, 0xfb9, 0xfba, 0xfbb, 0xfbc, 0xfbd,
            0x8f9, 0xfbe, 0xfbf, 0xfc0, 0xfc1, 0xfc2, 0xfc3, 0xfc4, 0xfc5, 0xfc6,
            0x8fa, 0xfc7, 0xfc8, 0xfc9, 0xfca, 0xfcb, 0xfcc, 0xfcd, 0xfce, 0xfcf,
            0x9f9, 0xfd0, 0xfd1, 0xfd2, 0xfd3, 0xfd4, 0xfd5, 0xfd6, 0xfd7, 0xfd8,
            0x9fa, 0xfd9, 0xfda, 0xfdb, 0xfdc, 0xfdd, 0xfde, 0xfdf, 0xfe0, 0xfe1,
            0xaf8, 0xfe2, 0xfe3, 0xfe4, 0xfe5, 0xfe6, 0xfe7, 0xfe8, 0xfe9, 0xfea,
            0xfeb, 0xfec, 0xfed, 0xfee, 0xfef, 0xff0, 0xff1, 0xff2, 0xff3, 0xff4,
            0xff5, 0xff6, 0xff7, 0xff8, 0xff9, 0xffa, 0xffb, 0xffc, 0xffd, 0xffe,
            0x30a, 0xaf9, 0xfff, 0xfff, 0xfff, 0xfff, 0xfff, 0xfff, 0xfd0, 0xfd1,
            0xfd2, 0xfd3, 0xfd4, 0xfd5, 0xfd6, 0xfd7,

            /* CHR AC */
            0x101, 0x204, 0x30a, 0x418, 0x419, 0x538, 0x678, 0x8f4, 0x9f6, 0xbf4,
            0x30b, 0x539, 0x7f6, 0x8f5, 0xaf6, 0xbf5, 0xf88, 0xf89, 0xf8a, 0xf8b,
            0x41a, 0x7f7, 0x9f7, 0xbf6, 0xec2, 0xf8c, 0xf8d, 0xf8e, 0xf8f, 0xf90,
            0x41b, 0x7f8, 0x9f8, 0xbf7, 0xf91, 0xf92, 0xf93, 0xf94, 0xf95, 0xf96,
            0x53a, 0x8f6, 0xf97, 0xf98, 0xf99, 0xf9a, 0xf9b, 0xf9c, 0xf9d, 0xf9e,
            0x53b, 0x9f9, 0xf9f, 0xfa0, 0xfa1, 0xfa2, 0xfa3, 0xfa4, 0xfa5, 0xfa6,
            0x679, 0xaf7, 0xfa7, 0xfa8, 0xfa9, 0xfaa, 0xfab, 0xfac, 0xfad, 0xfae,
            0x67a, 0xaf8, 0xfaf, 0xfb0, 0xfb1, 0xfb2, 0xfb3, 0xfb4, 0xfb5, 0xfb6,
            0x7f9, 0xfb7, 0xfb8, 0xfb9, 0xfba, 0xfbb, 0xfbc, 0xfbd, 0xfbe, 0xfbf,
            0x8f7, 0xfc0, 0xfc1, 0xfc2, 0xfc3, 0xfc4, 0xfc5, 0xfc6, 0xfc7, 0xfc8,
            0x8f8, 0xfc9, 0xfca, 0xfcb, 0xfcc, 0xfcd, 0xfce, 0xfcf, 0xfd0, 0xfd1,
            0x8f9, 0xfd2, 0xfd3, 0xfd4, 0xfd5, 0xfd6, 0xfd7, 0xfd8, 0xfd9, 0xfda,
            0x8fa, 0xfdb, 0xfdc, 0xfdd, 0xfde, 0xfdf, 0xfe0, 0xfe1, 0xfe2, 0xfe3,
            0xaf9, 0xfe4, 0xfe5, 0xfe6, 0xfe7, 0xfe8, 0xfe9, 0xfea, 0xfeb, 0xfec,
            0xde0, 0xfed, 0xfee, 0xfef, 0xff0, 0xff1, 0xff2, 0xff3, 0xff4, 0xff5,
            0xec3, 0xff6, 0xff7, 0xff8, 0xff9, 0xffa, 0xffb, 0xffc, 0xffd, 0xffe,
            0x100, 0x9fa, 0xfff, 0xfff, 0xfff, 0xfff, 0xfff, 0xfff, 0xfd0, 0xfd1,
            0xfd2, 0xfd3, 0xfd4, 0xfd5, 0xfd6, 0xfd7,

            /* LUM DC */
            0x100, 0x202, 0x203, 0x204, 0x205, 0x206, 0x30e, 0x41e, 0x53e, 0x67e,
            0x7fe, 0x8fe, 0xfff, 0xfff, 0xfff, 0xfff,

            /* CHR DC */
            0x100, 0x101, 0x102, 0x206, 0x30e, 0x41e, 0x53e, 0x67e, 0x7fe, 0x8fe,
            0x9fe, 0xafe, 0xfff, 0xfff, 0xfff, 0xfff,
        };


        static void DefineHuffmanTableMarkerDC(System.Collections.Generic.List<byte> buffer,
                                       uint[] htable, int start_hash, byte class_id)
        {
            buffer.Add(0xff);
            buffer.Add(0xc4);

            int ptr, n, k;

            // Remember where the two length bytes go so they can be overwritten after the symbols
            // are counted.
            ptr = buffer.Count;     /* evaluate length later */
            buffer.Add(0x00);
            buffer.Add(0x00);
            buffer.Add(class_id);    /* Class 0, Table id 0 */

            // For each length index n from 0 to 15, count how many of the block's first 12 entries
            // have n in their upper bits; these 16 counts form the segment's count list.
            for (n = 0; n < 16; n++)
            {
                byte bits_count = 0;
                for (k = 0; k < 12; k++)
                {
                    if ((htable[k + start_hash] >> 8) == n)
                        bits_count++;
                }
                buffer.Add(bits_count);
            }

            // 0x13 = 19 bytes: two length bytes, one class/id byte and sixteen counts; each symbol
            // written below adds one.
            int length = 0x13;

            // Symbols are written grouped by the same length index and, within a group, by entry
            // position k, which is written directly as the symbol byte.
            for (n = 0; n < 16; n++)
            {
                for (k = 0; k < 12; k++)
                {
                    if ((htable[k + start_hash] >> 8) == n)
                    {
                        buffer.Add((byte)k);
                        length++;
                    }
                }
            }

            // Length is stored big-endian over the two placeholder bytes; e.g. 12 symbols give 19
            // + 12 = 31, written as 0x00, 0x1F.
            buffer[ptr++] = (byte)(length >> 8);
            buffer[ptr] = (byte)(length & 0xff);
        }

        static void DefineHuffmanTableMarkerAC(System.Collections.Generic.List<byte> buffer, 
                                       uint[] htable, int start_hash, byte class_id)
        {
            buffer.Add(0xff);
            buffer.Add(0xc4);

            int ptr, n, k;
            ptr = buffer.Count;    /* evaluate length later */
            buffer.Add(0x00);
            buffer.Add(0x00);
            buffer.Add(class_id);

            for (n = 0; n < 16; n++)
            {
                byte bits_count = 0;
                // 162 entries are counted: the 160 run/size positions plus the two special entries
                // at 0xA0 and 0xA1 handled below.
                for (k = 0; k < 162; k++)
                {
                    if ((htable[k + start_hash] >> 8) == n)
                        bits_count++;
                }
                buffer.Add(bits_count);
            }

            // Same 19-byte base as the DC segment.
            int length = 1 + 18;

            for (n = 0; n < 16; n++)
            {
                // Entry 0xA0 is written as symbol 0x00, first in its group and ahead of the
                // run/size symbols, so symbol bytes stay in ascending order within each length.
                if ((htable[0xa0 + start_hash] >> 8) == n)
                {
                    buffer.Add(0x00);
                    length += 1;
                }

                for (k = 0; k < 0x96; k++)
                {
                    int v;
                    int z, l;

                    if ((htable[k + start_hash] >> 8) == n)
                    {
                        // Position k holds run z = k / 10 and size l = k % 10, so the symbol has z
                        // in the high nibble and l + 1 in the low one; e.g. k = 23 gives z = 2, l
                        // = 3 and symbol 0x24.
                        z = k / 0x0a;
                        l = k % 0x0a;

                        v = z << 4 | (l + 1);
                        buffer.Add((byte)v);
                        length += 1;
                    }
                }

                // Entry 0xA1 becomes symbol 0xF0. It goes after runs 0 to 14 (positions below
                // 0x96) and before run 15 (positions 0x96 to 0x9F, symbols 0xF1 to 0xFA), again
                // keeping ascending order.
                if ((htable[0xa1 + start_hash] >> 8) == n)
                {
                    buffer.Add(0xf0);
                    length += 1;
                }

                for (k = 0x96; k < 0xA0; k++)
                {
                    int v, z, l;
                    if ((htable[k + start_hash] >> 8) == n)
                    {
                        z = k / 0x0a;
                        l = k % 0x0a;

                        v = z << 4 | (l + 1);
                        buffer.Add((byte)v);
                        length += 1;
                    }
                }
            }

            buffer[ptr++] = (byte)(length >> 8);
            buffer[ptr] = (byte)(length & 0xff);
        }


        public static byte[] CreateJPGHeader(ushort  w, ushort h, int qscale, int restart_interval)
        {
            var buffer = new System.Collections.Generic.List<byte>();

            buffer.Add(0xff);    /* SOI: Start of Image marker */
            buffer.Add(0xd8);

            buffer.Add(0xff);    /* APP0 : JFIF marker. Pritara specific */
            buffer.Add(0xe0);
            // APP0 length 0x10 = 16: two length bytes, five identifier bytes, two version bytes,
            // one units byte, four density bytes and two thumbnail-size bytes.
            buffer.Add(0x00);    /* length */
            buffer.Add(0x10);    /* length */
            buffer.Add(0x4a);    /* 'J' */
            buffer.Add(0x46);    /* 'F' */
            buffer.Add(0x49);    /* 'I' */
            buffer.Add(0x46);    /* 'F' */
            buffer.Add(0x00);    /* '\0' */

            buffer.Add(0x01);    /* Version Hi */
            buffer.Add(0x02);    /* Version Lo */

            buffer.Add(0x00);    /* Pixel format */

            buffer.Add(0x00);    /* Pixel Aspect ratio */
            buffer.Add(0x01);
            buffer.Add(0x00);    /* Pixel Aspect ratio */
            buffer.Add(0x01);

            buffer.Add(0x00);    /* x-thumbnail */
            buffer.Add(0x00);    /* y-thumbnail */

            buffer.Add(0xff);    /* DQT: Define Quantization Table */
            buffer.Add(0xdb);

            buffer.Add(0);       /* length */
            // 132 = two length bytes plus two tables, each of one id byte and 64 values: 2 + 2 *
            // 65.
            buffer.Add(132);     /* length = n*64+3 */

            // Table id 0 for the luminance values; the chrominance table below uses id 1.
            buffer.Add(0);

            for (int i = 0; i < QTABLE_SIZE; i++)
            {
                // Scales the base value by qscale / 32 with rounding, then clamps it to 1..255 so
                // each value fits one byte and is never zero; e.g. base 16 with qscale 64 gives
                // (1024 + 16) >> 5 = 32.
                uint val = (uint)((std_luma_quant_tbl[i] * qscale + 16) >> 5);
                if (val > 255)
                    val = 255;
                if (val < 1)
                    val = 1;
                buffer.Add((byte)val);
            }

            buffer.Add(1);

            for (int i = 0; i < QTABLE_SIZE; i++)
            {
                uint val = (uint)((std_chroma_quant_tbl[i] * qscale + 16) >> 5);
                if (val > 255)
                    val = 255;
                if (val < 1)
                    val = 1;
                buffer.Add((byte)val);
            }

            // The class/id bytes 0x00, 0x10, 0x01 and 0x11 hold the table class (0 DC, 1 AC) in
            // the high nibble and the table id in the low one; the offsets select the matching
            // block of HuffmanTable.
            DefineHuffmanTableMarkerDC(buffer, HuffmanTable, 11 * 32, 0x00);     /* Lum DC */
            DefineHuffmanTableMarkerAC(buffer, HuffmanTable, 0 * 32, 0x10);     /* Lum AC */
            DefineHuffmanTableMarkerDC(buffer, HuffmanTable, 11 * 32 + 16, 0x01);     /* Chr DC */
            DefineHuffmanTableMarkerAC(buffer, HuffmanTable, 5 * 32 + 16, 0x11);     /* Chr AC */

            /*  DRI : Define Restart Interval */

            buffer.Add(0xff);    /* DRI: Define Restart Interval */
            buffer.Add(0xdd);
            buffer.Add(0x00);    /* length */
            buffer.Add(0x04);    /* length */

            // The restart interval is written big-endian and only its low 16 bits are kept; e.g.
            // 300 gives 0x01, 0x2C.
            buffer.Add((byte)((restart_interval >> 8) & 0xff));
            buffer.Add((byte)(restart_interval & 0xff));

            /*  FRM Header */

            buffer.Add(0xff);    /* SOF0 (Start of Frame, Baseline DCT) */
            buffer.Add(0xc0);

            buffer.Add(0);       /* length */
            // 17 = two length bytes, precision, two height bytes, two width bytes, a component
            // count and three bytes for each of three components.
            buffer.Add(17);      /* length */

            buffer.Add(8);       /* precision */

            // Height and width are written big-endian; e.g. 480 gives 0x01, 0xE0.
            buffer.Add((byte)((h >> 8) & 0xff)); /* height */
            buffer.Add((byte)(h & 0xff));


            buffer.Add((byte)((w >> 8) & 0xff)); /* width */
            buffer.Add((byte)(w & 0xff));

            buffer.Add(3);       /* nr of components */

            buffer.Add(0x00);    /* Y component */
            // In baseline JPEG this byte packs the horizontal and vertical sampling factors (2 and
            // 1 here, 1 and 1 for the other two components), and the byte after it selects
            // quantization table 0 or 1.
            buffer.Add(0x21);    /* Quantization table number */
            buffer.Add(0x00);

            buffer.Add(0x01);    /* U component */
            buffer.Add(0x11);    /* Quantization table number */
            buffer.Add(0x01);

            buffer.Add(0x02);    /* V component */
            buffer.Add(0x11);    /* Quantization table number */
            buffer.Add(0x01);

            /*  Scan Header */

            buffer.Add(0xff);    /* SOS (Start of Scan) */
            buffer.Add(0xda);

            buffer.Add(0);       /* length */
            // 12 = two length bytes, a component count, two bytes for each of three components and
            // three closing bytes.
            buffer.Add(12);      /* length */
            buffer.Add(3);       /* nr of components */

            // Read as pairs, components 0, 1 and 2 each take a byte whose high nibble picks the DC
            // Huffman table and whose low nibble picks the AC table (0x00, 0x11, 0x11); the last
            // three bytes give spectral start 0, end 0x3F and approximation 0.
            buffer.Add(0x00);    /* Y component */
            buffer.Add(0x00);    /* Huffman step no */
            buffer.Add(0x01);    /* last AC */
            buffer.Add(0x11);    /* last AC */

            buffer.Add(0x02);    /* V component */
            buffer.Add(0x11);    /* Huffman step no*/
            buffer.Add(0x00);    /* first DC */
            buffer.Add(0x3f);    /* Ss */
            buffer.Add(0x00);

            return buffer.ToArray();
        }

        /// <summary>
        /// Same segments and values as CreateJPGHeader with only the four APP0 identifier bytes
        /// changed, so the two methods must be edited together to keep them matching.
        /// </summary>
        public static byte[] CreateMJPGHeader(ushort w, ushort h, int qscale, int restart_interval)
        {
            var buffer = new System.Collections.Generic.List<byte>();

            buffer.Add(0xff);    /* SOI: Start of Image marker */
            buffer.Add(0xd8);

            buffer.Add(0xff);    /* APP0 : JFIF marker. Pritara specific */
            buffer.Add(0xe0);
            buffer.Add(0x00);    /* length */
            buffer.Add(0x10);    /* length */
            buffer.Add(0x41);    /* 'A' */
            buffer.Add(0x56);    /* 'V' */
            buffer.Add(0x49);    /* 'I' */
            buffer.Add(0x31);    /* '1'  <-- Changed for MJPEG*/
            buffer.Add(0x00);    /* '\0' */

            buffer.Add(0x01);    /* Version Hi */
            buffer.Add(0x02);    /* Version Lo */

            buffer.Add(0x00);    /* Pixel format */

            buffer.Add(0x00);    /* Pixel Aspect ratio */
            buffer.Add(0x01);
            buffer.Add(0x00);    /* Pixel Aspect ratio */
            buffer.Add(0x01);

            buffer.Add(0x00);    /* x-thumbnail */
            buffer.Add(0x00);    /* y-thumbnail */

            buffer.Add(0xff);    /* DQT: Define Quantization Table */
            buffer.Add(0xdb);

            buffer.Add(0);       /* length */
            buffer.Add(132);     /* length = n*64+3 */

            buffer.Add(0);

            for (int i = 0; i < QTABLE_SIZE; i++)
            {
                uint val = (uint)((std_luma_quant_tbl[i] * qscale + 16) >> 5);
                if (val > 255)
                    val = 255;
                if (val < 1)
                    val = 1;
                buffer.Add((byte)val);
            }

            buffer.Add(1);

            for (int i = 0; i < QTABLE_SIZE; i++)
            {
                uint val = (uint)((std_chroma_quant_tbl[i] * qscale + 16) >> 5);
                if (val > 255)
                    val = 255;
                if (val < 1)
                    val = 1;
                buffer.Add((byte)val);
            }

            DefineHuffmanTableMarkerDC(buffer, HuffmanTable, 11 * 32, 0x00);     /* Lum DC */
            DefineHuffmanTableMarkerAC(buffer, HuffmanTable, 0 * 32, 0x10);     /* Lum AC */
            DefineHuffmanTableMarkerDC(buffer, HuffmanTable, 11 * 32 + 16, 0x01);     /* Chr DC */
            DefineHuffmanTableMarkerAC(buffer, HuffmanTable, 5 * 32 + 16, 0x11);     /* Chr AC */

            /*  DRI : Define Restart Interval */

            buffer.Add(0xff);    /* DRI: Define Restart Interval */
            buffer.Add(0xdd);
            buffer.Add(0x00);    /* length */
            buffer.Add(0x04);    /* length */

            // Same big-endian restart interval as in CreateJPGHeader.
            buffer.Add((byte)((restart_interval >> 8) & 0xff));
            buffer.Add((byte)(restart_interval & 0xff));

            /*  SOF Header: Start of Frame, Baseline DCT */
            buffer.Add(0xff);
            buffer.Add(0xc0);

            buffer.Add(0);       /* length */
            buffer.Add(17);      /* length */

            buffer.Add(8);       /* precision */

            buffer.Add((byte)((h >> 8) & 0xff)); /* height */
            buffer.Add((byte)(h & 0xff));


            buffer.Add((byte)((w >> 8) & 0xff)); /* width */
            buffer.Add((byte)(w & 0xff));

            buffer.Add(3);       /* nr of components */

            buffer.Add(0x00);    /* Y component */
            buffer.Add(0x21);    /* Quantization table number */
            buffer.Add(0x00);

            buffer.Add(0x01);    /* U component */
            buffer.Add(0x11);    /* Quantization table number */
            buffer.Add(0x01);

            buffer.Add(0x02);    /* V component */
            buffer.Add(0x11);    /* Quantization table number */
            buffer.Add(0x01);

            /*  Scan Header */

            buffer.Add(0xff);    /* SOS (Start of Scan) */
            buffer.Add(0xda);

            buffer.Add(0);       /* length */
            buffer.Add(12);      /* length */
            buffer.Add(3);       /* nr of components */

            buffer.Add(0x00);    /* Y component */
            buffer.Add(0x00);    /* Huffman step no */
            buffer.Add(0x01);    /* last AC */
            buffer.Add(0x11);    /* last AC */

            buffer.Add(0x02);    /* V component */
            buffer.Add(0x11);    /* Huffman step no*/
            buffer.Add(0x00);    /* first DC */
            buffer.Add(0x3f);    /* Ss */
            buffer.Add(0x00);

            return buffer.ToArray();
        }

        public static byte[] CreateJPGFooter()
        {
            // 0xFF 0xD9 is the end-of-image marker that closes the stream begun by either header.
            return new byte[]
                {
                    0xFF,
                    0xD9
                };
        }

    }
}
