using System;
using System.Xml.Serialization;
using System.IO;
using System.Windows.Forms;
using System.Linq;
namespace Drararen.TestApp
{
    /// <summary>
    /// User settings stored as XML in Options.xml under the user's application data folder.
    /// XmlSerializer writes the public read/write properties and needs the public parameterless
    /// constructor.
    /// </summary>
    public class Options
    {

        bool m_saveDebugFrames;
        bool m_saveDebugLogs;
        bool m_separateImages;
        bool m_applyColorMap;
        bool m_onlyLastFrame;
        string m_debugFolder;
        float m_minHeatMapBlend;
        int m_nbHeatFrames;
        int m_nbStepsPerFrame;
        string[] m_displayedMaps;
        bool m_forgettingHeatMap;

        /// <summary>
        /// These are the defaults for a missing file. XmlSerializer builds the object with this
        /// constructor before filling it, so they also hold for any element absent from a loaded
        /// file. m_saveDebugLogs stays at false.
        /// </summary>
        public Options()
        {
            m_saveDebugFrames = false;
            m_separateImages = false;
            m_onlyLastFrame = false;
            m_applyColorMap = true;
            m_debugFolder = "";
            m_minHeatMapBlend = 0.5f;
            m_nbHeatFrames = 0;
            m_nbStepsPerFrame = 1;
            // A lone "All" makes every map displayed; see IsDisplayed.
            m_displayedMaps = new string[] { "All" };
            m_forgettingHeatMap = false;
        }

        ///<summary>Saves the options.</summary>
        public void Save()
        {
            XmlSerializer serializer = new XmlSerializer(typeof(Options));
            // Replaces any previous file.
            StreamWriter w = new StreamWriter(Path.Combine(Application.UserAppDataPath, "Options.xml"));
            serializer.Serialize(w, this);
            w.Dispose();
        }

        ///<summary>Loads the options.</summary>
        public static Options Load()
        {
            Options opt = null;
            string filePath = Path.Combine(Application.UserAppDataPath, "Options.xml");
            // Without a file the defaults are returned, and nothing is written until Save.
            if (File.Exists(filePath))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(Options));
                using (StreamReader s = new StreamReader(filePath))
                {
                    opt = serializer.Deserialize(s) as Options;
                }
            }
            else
            {
                opt = new Options();
            }
            return opt;
        }

        public bool IsDisplayed(string mapName)
        {
            // A lone "All" entry shows every map. "All" alongside other names shows only the named
            // ones.
            return DisplayedMaps.Contains(mapName) || (DisplayedMaps.Length == 1 && DisplayedMaps[0] == "All");
        }


        #region properties

        /// <summary>
        /// Saves only the last frame of the debug images
        /// </summary>
        public bool OnlyLastFrame
        {
            get { return m_onlyLastFrame; }
            set { m_onlyLastFrame = value; }
        }

        public bool SaveDebugLogs
        {
            get { return m_saveDebugLogs; }
            set { m_saveDebugLogs = value; }
        }

        public bool ForgettingHeatMap
        {
            get { return m_forgettingHeatMap; }
            set { m_forgettingHeatMap = value; }
        }

        public bool ApplyColorMap
        {
            get { return m_applyColorMap; }
            set { m_applyColorMap = value; }
        }

        /// <summary>
        /// Saves each debug frame.
        /// </summary>
        public bool SaveDebugFrames
        {
            get { return m_saveDebugFrames; }
            set { m_saveDebugFrames = value; }
        }

        public bool SeparateImages
        {
            get { return m_separateImages; }
            set { m_separateImages = value; }
        }

        /// <summary>
        /// Folder that contains debug images.
        /// </summary>
        public string DebugFolder
        {
            get { return m_debugFolder; }
            set { m_debugFolder = value; }
        }

        /// <summary>
        /// Min heat map blend.
        /// </summary>
        public float MinHeatMapBlend
        {
            get { return m_minHeatMapBlend; }
            set { m_minHeatMapBlend = value; }
        }

        /// <summary>
        /// Number of frames taken into account in the heat map computation.
        /// </summary>
        public int NbHeatFrames
        {
            get { return m_nbHeatFrames; }
            set { m_nbHeatFrames = value; }
        }

        /// <summary>
        /// Number of steps per frame. For instance, if you set it to 1 then the whole model will be computed once each frame
        /// while if you set it to 2, the model will be computed twice.
        /// </summary>
        public int NbStepsPerFrame
        {
            get { return m_nbStepsPerFrame; }
            set { m_nbStepsPerFrame = value; }
        }

        /// <summary>
        /// The maps displayed in the display tool.
        /// </summary>
        public string[] DisplayedMaps
        {
            get { return m_displayedMaps; }
            set { m_displayedMaps = value; }
        }

        #endregion
    }
}
