/*
 * Decodes a Radiance HDR image from a file or stream into a colour ImageBuffer of floating-point
 * values. DecodeHdr checks the magic first line and lets ReadHeaders take in the header lines,
 * which can set the exposure divisor. It then parses the resolution line into the buffer size, the
 * flip flags and the shared scanline array. Each row is read into scanline as flat pixels,
 * old-style repeat markers or per-component run-length data. WriteScanline then converts each
 * mantissa/exponent pixel to floats and stores it in the mirrored row and column.
 */
using System;

using System.IO;
using System.Text;
using System.Globalization;

namespace SharpVision.Codecs.Decoders
{
    internal class HdrDecoder
    {
        /// <summary>
        /// Divisor applied to every decoded channel value; stays 1.0 unless an EXPOSURE header
        /// replaces it.
        /// </summary>
        private double exposure = 1.0;
        /// <summary>
        /// The flip flags come from the signs in the resolution line, and WriteScanline mirrors
        /// columns and rows by them.
        /// </summary>
        private bool flipX = false;
        private bool flipY = false;
        /// <summary>
        /// Records whether the FORMAT header named RGBE or XYZE data.
        /// </summary>
        private BufferColorSpace format = BufferColorSpace.RGB;
        /// <summary>
        /// Per-row pixel buffer, allocated to the image width when the resolution line is parsed
        /// and reused for every row before WriteScanline reads it.
        /// </summary>
        private RGBE[] scanline;

        /// <summary>
        /// Opens the file read-only and disposes the stream once decoding returns or throws.
        /// </summary>
        public ImageBuffer DecodeHdr(string fileName)
        {
            ImageBuffer im = null;

            using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                im = DecodeHdr(fs);

            return im;
        }

        public ImageBuffer DecodeHdr(Stream stream)
        {
            ImageBuffer ib = null;

            string line = ReadString(stream);

            // ReadString has already dropped any '\r', so a CRLF file still matches the magic line
            // exactly.
            if (line != "#?RADIANCE")
            {
                throw new SharpVisionException("File is not in radiance (hdr) format.");
            }

            // Headers are consumed up to and including the first empty line, so the next line read
            // is the resolution string.
            ReadHeaders(stream);

            line = ReadString(stream);

            // A resolution line such as "-Y 480 +X 640" splits into four tokens: an axis sign, the
            // height, an axis sign and the width.
            if (line[0] == '-' || line[0] == '+')
            {
                string[] tokens = line.Split(' ');

                if (tokens.Length != 4)
                {
                    throw new SharpVisionException(
                        "Radiance (hdr) file has malformed resolution string");
                }
                else
                {
                    // tokens[3] is the width and tokens[1] the height, so "-Y 480 +X 640" gives a
                    // 640x480 colour buffer.
                    ib = new ImageBuffer(Convert.ToInt32(tokens[3]),
                        Convert.ToInt32(tokens[1]), BufferFormat.FormatColor);
                    scanline = new RGBE[ib.Width];
                    // For "+Y 480 -X 640" both flags become true, so row 0 of the file lands in
                    // the last image row and column 0 in the last column.
                    if (tokens[0][0] == '+') flipY = true;
                    if (tokens[2][0] == '-') flipX = true;
                }
            }

            // When the resolution line starts with neither '+' nor '-', no buffer exists and the
            // method returns null without reading pixels.
            if (ib != null)
            {
                int line_count = 0;

                do
                {
                    // These first four bytes of a row decide its encoding. R = 2 and G = 2 mark a
                    // per-component run-length row; any other values are the row's first pixel.
                    scanline[0].R = (byte)stream.ReadByte();
                    scanline[0].G = (byte)stream.ReadByte();
                    scanline[0].B = (byte)stream.ReadByte();
                    scanline[0].E = (byte)stream.ReadByte();

                    // normal, unpacked scanline line
                    if ((scanline[0].R != 2) || (scanline[0].G != 2))
                    {
                        int count = 0;
                        int rle_weight = 0;

                        do
                        {
                            // scanline[count] is RLE marker, repeat prev pixel E number of times 
                            if (scanline[count].R == 1 && scanline[count].G == 1 && scanline[count].B == 1)
                            {
                                // Consecutive markers form one larger count: markers with E = 3
                                // and then E = 1 repeat the previous pixel 3 times and then 1 << 8
                                // = 256 times.
                                int repetition_count = scanline[count].E << rle_weight;
                                for (int repCount = 0; repCount < repetition_count; repCount++)
                                {
                                    scanline[count].R = scanline[count - 1].R;
                                    scanline[count].G = scanline[count - 1].G;
                                    scanline[count].B = scanline[count - 1].B;
                                    scanline[count].E = scanline[count - 1].E;
                                    count++;
                                }
                                rle_weight += 8;
                            }
                            // add one more from the stream
                            else
                            {
                                // A literal pixel resets the weight, so only directly consecutive
                                // markers combine their counts.
                                rle_weight = 0;
                                count++;
                            }

                            // The next pixel read may itself be a marker, which the following
                            // iteration expands using the pixel before it.
                            if (count < ib.Width)
                            {
                                scanline[count].R = (byte)stream.ReadByte();
                                scanline[count].G = (byte)stream.ReadByte();
                                scanline[count].B = (byte)stream.ReadByte();
                                scanline[count].E = (byte)stream.ReadByte();
                            }
                        }
                        while (count < ib.Width && stream.Position < stream.Length);
                    }
                    // run-length scanline: after 2, 2 and the width, each component R, G, B, E in turn for the whole line
                    else
                    {
                        // The four component planes are stored one after another: R values at
                        // 0..Width-1, then G, then B, then E.
                        byte[] components = new byte[4 * ib.Width];

                        for (int c = 0; c < 4; c++)
                        {
                            int x = 0;

                            while (x < ib.Width && stream.Position < stream.Length)
                            {
                                // A count byte of 131 gives 131 - 128 = 3 copies of the following
                                // byte. A count of 5 means the next 5 bytes are taken as they are.
                                int count = stream.ReadByte();

                                // a run of count - 128 copies of the next byte
                                if (count > 128)
                                {
                                    byte value = (byte)stream.ReadByte();
                                    for (count -= 128; count > 0; count--)
                                        components[c * ib.Width + x++] = value;
                                }
                                // count literal bytes
                                else
                                {
                                    for (; count > 0; count--)
                                        components[c * ib.Width + x++] = (byte)stream.ReadByte();
                                }
                            }
                        }

                        // Interleaves the four planes back into one RGBE value per pixel.
                        for (int x = 0; x < ib.Width; x++)
                        {
                            scanline[x].R = components[x];
                            scanline[x].G = components[ib.Width + x];
                            scanline[x].B = components[2 * ib.Width + x];
                            scanline[x].E = components[3 * ib.Width + x];
                        }
                    }

                    // Reading stops after Height rows or at the end of the stream, whichever comes
                    // first.
                    WriteScanline(scanline, ib, line_count++);
                }
                while (line_count < ib.Height && stream.Position < stream.Length);
            }

            return ib;
        }

        /// <summary>
        /// Reads bytes up to '\n', drops every '\r' and maps each byte to the char with that code.
        /// At end of stream it returns whatever was gathered, which is empty when no bytes remain.
        /// </summary>
        private string ReadString(Stream stream)
        {
            StringBuilder buffer = new StringBuilder(256);

            int c;
            while ((c = stream.ReadByte()) != -1)
            {
                if (c == '\r')
                {
                    continue;
                }
                else if (c == '\n')
                {
                    return buffer.ToString();
                }
                else
                {
                    buffer.Append(Convert.ToChar(c));
                }
            }

            return buffer.ToString();
        }

        // read the header lines
        private void ReadHeaders(Stream stream)
        {
            string line;
            // Loops until an empty line or the end of the stream. Lines are split at '=' into key
            // and value, and keys other than FORMAT and EXPOSURE are skipped.
            do
            {
                line = ReadString(stream);
                string[] tokens = line.Split('=');
                switch (tokens[0])
                {
                    case "FORMAT":
                        switch (tokens[1])
                        {
                            case "32-bit_rle_rgbe":
                                format = BufferColorSpace.RGB;
                                break;

                            case "32-bit_rle_xyze":
                                format = BufferColorSpace.XYZ;
                                break;

                            default:
                                // Any other encoding name stops decoding with an exception.
                                throw new SharpVisionException("Unsupported HDR encoding format : " + tokens[1]);
                        }
                        break;

                    case "EXPOSURE":
                        // Invariant culture makes '.' the decimal separator whatever the current
                        // locale.
                        exposure = Double.Parse(tokens[1], CultureInfo.InvariantCulture);
                        break;
                }
            }
            while (line != "" && stream.Position < stream.Length);
        }

        /// <summary>
        /// Each value is mantissa / 256 * 2^(E - 128) / exposure. R is written to C2 and B to C0,
        /// so the buffer channels run B, G, R.
        /// </summary>
        private void WriteScanline(RGBE[] scanline, ImageBuffer image, int y)
        {
            // With flipY set and Height 480, file row 0 is written to buffer row 479.
            int row = flipY ? image.Height - 1 - y : y;
            for (int x = 0; x < image.Width; x++)
            {
                int column = flipX ? image.Width - 1 - x : x;
                // For R = 128, E = 129 and exposure 1.0 the stored value is 128 / 256 * 2^1 = 1.0.
                image[column, row, Channel.C2] = scanline[x].R / 256.0 *
                    Math.Pow(2, scanline[x].E - 128) / exposure;
                image[column, row, Channel.C1] = scanline[x].G / 256.0 *
                    Math.Pow(2, scanline[x].E - 128) / exposure;
                image[column, row, Channel.C0] = scanline[x].B / 256.0 *
                    Math.Pow(2, scanline[x].E - 128) / exposure;
            }
        }
    }
}
