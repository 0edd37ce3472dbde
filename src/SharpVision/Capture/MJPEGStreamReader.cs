/*
 * Reads a multipart MJPEG stream over HTTP and decodes each JPEG part into an ImageBuffer. The
 * constructor sends the request, takes the part boundary from the response Content-Type and reads
 * the first frame, so Width, Height and Stride are known before any GetImage call. Each frame
 * passes through FindSeparator, ReadLengthAndType and the body loop in ReadImageFromStream. All
 * three share m_buffer and overwrite it from index 0. m_image is created from the first frame's
 * size and refilled for each later frame.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.IO;
using System.Text.RegularExpressions;
using System.Drawing;

namespace SharpVision.Capture
{	
    public class MJPEGStreamReader : ICaptureSource, IDisposable
    {
        #region Constants

        /// <summary>
        /// Buffer capacity
        /// </summary>
        const int MAX_BUFFER_SIZE = 1048576; // 1Mo
        #endregion

        #region Private fields

        private BufferFormat m_format;
        private ImageBuffer m_image;
        
        /// <summary>
        /// Scratch space of 1048576 bytes; it bounds the separator search, the header search and
        /// the accepted Content-length.
        /// </summary>
        private byte[] m_buffer;
        private string m_boundary;

        // HTTP
        HttpWebRequest m_request;
        WebResponse m_response;
        Stream m_responseStream;

        #endregion

        public MJPEGStreamReader(String uri, String login, String password, BufferFormat format)
        {	        
            m_format = format;
            m_buffer = new byte[MAX_BUFFER_SIZE];
            
            m_request = (HttpWebRequest)WebRequest.Create(uri);
            // Basic authentication sends the base64 of UTF-8 "login:password". A null part becomes
            // empty, so a password alone gives ":password".
            if (login!=null || password!=null)
            {
                byte[] encoded = System.Text.Encoding.UTF8.GetBytes(login + ":" + password);
                m_request.Headers["Authorization"] = "Basic " + Convert.ToBase64String(encoded);
            }
            m_response = m_request.GetResponse();
            // Captures the boundary token either quoted or up to the next ';' or white space: for
            // "multipart/x-mixed-replace; boundary=frame" it yields frame. Later matching uses the
            // token without leading dashes, which still finds it inside a "--frame" line.
            Regex regex = new Regex(@".*boundary\s*=\s*(""(?<boundarySeparator>[^""]*)""|(?<boundarySeparator>[^;\s]*))\s*(;.*$|$)", RegexOptions.IgnoreCase);
            Match match = regex.Match(m_response.ContentType);

            if (match.Success)
            {
                m_boundary = match.Groups["boundarySeparator"].Value;
            }
            else
            {
                throw new Exception("Invalid HTTP Header : can't find MJPEG frame boundary separator");
            }
            m_responseStream = m_response.GetResponseStream();
            ReadImageFromStream();
        }

        /// <summary>
        /// Creates a new MJPEGStreamReader that opens a connection on the given URI.
        /// </summary>
        /// <param name="URI"></param>
        public MJPEGStreamReader(String URI, BufferFormat format)
            :this(URI, null, null, format)
        {
        	
        }

        #region ICaptureSource Members

        public int Width
        {
            get
            {
                return m_image.Width;
            }
            
        }

        public int Height
        {
            get
            {
                return m_image.Height;
            }
        }
        
        public int Stride
        {
            get
            {
                return m_image.Stride;
            }
        }

        public ImageBuffer GetImage(ImageBuffer image)
        {
        	// The destination is checked against the current m_image before the next frame is
        	// read; the newly read frame is then copied into it.
        	image = Helper.CheckSizeAndFormat(m_image, image);
            ReadImageFromStream();
            m_image.Buffer.CopyTo(image.Buffer, 0);
            return image;
        }

        #endregion
        
        #region IDisposable Members

        /// <summary>
        /// Closes the stream, then the response, then aborts the request.
        /// </summary>
        public void Dispose()
        {
            if (m_responseStream != null)
                m_responseStream.Close();
            if (m_response != null)
                m_response.Close();
            if (m_request != null)
                m_request.Abort();
        }
        
        ~MJPEGStreamReader()
        {
        	Dispose();
        }

        #endregion

        #region Private members

        private void ReadImageFromStream()
        {
            FindSeparator();
            int imageLength = ReadLengthAndType();
            
            //Read image bytes
            int numRead = 0;
            // Loops because Read can return fewer bytes than asked; a return of 0 means the
            // connection ended mid-frame.
            do
            {
                int read = m_responseStream.Read(m_buffer, numRead, imageLength - numRead);
                if (read == 0)
                    throw new EndOfStreamException();
                numRead += read;
            } while (numRead < imageLength); // because m_responseStream.Read doesn't always read all buffer length at onece
            MemoryStream bufferStream = new MemoryStream(m_buffer, 0, imageLength);
            //Convert to an image
            Bitmap bitmap = (Bitmap)System.Drawing.Bitmap.FromStream(bufferStream);

            if (m_image == null)
                m_image = new ImageBuffer(bitmap.Width, bitmap.Height, m_format);
            
            // Only grayscale and color targets are handled; any other format throws after the
            // bitmap has been decoded.
            switch (m_format)
            {
            	case BufferFormat.FormatGrayScale:
            		m_image.CopyToGrayscale(bitmap);
            		break;
            	case BufferFormat.FormatColor:
            		m_image.CopyToColor(bitmap);
            		break;
            	default:
            		throw new SharpVisionException("ImageBufferFormat not supported");
            }

            bitmap.Dispose();
        }

        /// <summary>
        /// Reads one byte at a time and after each byte compares the last m_boundary.Length bytes
        /// with the boundary, cast char by char to bytes. With boundary "frame", the bytes
        /// "\r\n--frame" match once p reaches 9, comparing m_buffer[4..8]. Bytes before the
        /// boundary are discarded, and the search gives up after 1048576 bytes.
        /// </summary>
        private void FindSeparator()
        {
            int p = 0;
            bool sepFound = false;
            p = 0; // check for separator
            do
            {
                int b = m_responseStream.ReadByte();
                if (b < 0)
                    throw new EndOfStreamException();
                m_buffer[p++] = (byte)b;
                if (p >= m_boundary.Length)
                {
                    sepFound = true;
                    for (int index = 0; index < m_boundary.Length; index++)
                    {
                        if (m_buffer[p - m_boundary.Length + index] != (byte)m_boundary[index])
                        {
                            sepFound = false;
                            break;
                        }
                    }
                }
            } while (!sepFound && p < MAX_BUFFER_SIZE);
            if (!sepFound)
            {
                throw new Exception("Frame separator not found");
            }
        }

        /// <summary>
        /// Reads the rest of the boundary line and the part headers up to the first CR LF CR LF (13
        /// 10 13 10). It then parses Content-length from that text without those final four bytes.
        /// </summary>
        private int ReadLengthAndType()
        {
            // Now the headers.
            int p = 0;
            bool headersFound = false;
            p = 0; // check for \r\n\r\n
            do
            {
                int b = m_responseStream.ReadByte();
                if (b < 0)
                    throw new EndOfStreamException();
                m_buffer[p++] = (byte)b;
                if (p >= 4)
                {
                    headersFound = true;
                    if (m_buffer[p - 4] != 13 || m_buffer[p - 3] != 10 || m_buffer[p - 2] != 13 || m_buffer[p - 1] != 10)
                    {
                        headersFound = false;
                    }
                }
            } while (!headersFound && p < m_buffer.Length);
            if (!headersFound)
            {
                throw new Exception("HTTP Headers not found");
            }

            // Read the length, discarding the rest of the header
            ASCIIEncoding encoding = new ASCIIEncoding();
            string headers = encoding.GetString(m_buffer, 0, p - 4);
            string contentLength;

            // Matched case-insensitively. The captured value can keep a trailing carriage return
            // or spaces, which Convert.ToInt32 accepts as trailing white space; any other text
            // makes it throw a FormatException.
            Regex regex = new Regex(@".*Content-length\s*:\s*(?<contentLength>.*)\s*(\r\n|\n|$)", RegexOptions.IgnoreCase);
            Match match = regex.Match(headers);

            if (match.Success)
            {
                contentLength = match.Groups["contentLength"].Value;
            }
            else
            {
                throw new Exception("Invalid HTTP Header : can't find Content-length");
            }

            int imageLength = Convert.ToInt32(contentLength);
            // The length must fit m_buffer, which ReadImageFromStream fills from index 0.
            if (imageLength < 0 || imageLength > m_buffer.Length)
            {
                throw new Exception("Invalid HTTP Header : Content-length out of range");
            }
            return imageLength;
        }

        #endregion
    }
}
