/*
 * Serves the image files of one directory as frames, in sorted path order. The constructor gathers
 * paths for seven file patterns, sorts them and loads the first file. Each GetImage copies out the
 * loaded image and then loads the next file, so Width, Height and Stride describe the image held
 * for the next call.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace SharpVision.Capture
{
    public class ImageFilesReader : ICaptureSource, IDisposable  
    {
        private BufferFormat m_format;
        private List<String> m_files;
        private int m_index;
        private ImageBuffer m_image;

        public ImageFilesReader(String path, BufferFormat format)
        {
            String[] fileTypes = new String[]{ "*.jpg", "*.jpeg", "*.bmp", "*.gif", "*.tif", "*.tiff", "*.png" };
            m_files = new List<string>();
            foreach(String fileType in fileTypes)
            {
                foreach (String file in Directory.GetFiles(path, fileType))
                    if (!m_files.Contains(file)) // on Windows "*.tif" also gives the .tiff files
                        m_files.Add(file);
            }
            // Sorted with the default string comparer on full paths, which fixes the frame order.
            m_files.Sort();
            if (m_files.Count == 0)
                throw new SharpVisionException("Directory '" + path + "' does not contain any image file...");          
            m_index = 0;
            m_format = format;
            // m_index is left at 1, the position of the file to load after this one.
            m_image = new ImageBuffer(m_files[m_index++], m_format);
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
                return m_image.Stride ; 
            }
        }

        public ImageBuffer GetImage(ImageBuffer image)
        {
            // With two files, calls 1 and 2 return files 0 and 1 and leave m_index at 3, so call 3
            // throws.
            if (m_index > m_files.Count)
                throw new EndOfStreamException();
        	image = Helper.CheckSizeAndFormat(m_image, image);
            m_image.Buffer.CopyTo(image.Buffer, 0);
            if (m_index++ < m_files.Count)
                m_image = new ImageBuffer(m_files[m_index - 1], m_format);
            return image;
        }
    	#endregion
        
        #region IDisposable Members

        public void Dispose()
        {
            m_files = null;
            m_image = null;
            m_index = 0;
        }

        ~ImageFilesReader()
        {
            Dispose();
        }

        #endregion
    }
}
