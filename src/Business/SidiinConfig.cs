/*
 * Loads one acquisition session's settings from the INI file whose path SidiinInfo supplies, and
 * exposes them as read-only properties. The constructor sets a few defaults, checks that the file
 * and its folder exist, converts the INI to XML through IIniToXmlConverter, and reads the Logon,
 * Config, Patient and Info sections with XPath. If no usable image folder is configured, the
 * folder of the INI file is used and may be written back into that file. Validation runs last and
 * throws if the data is unusable. The public InitializeFromFile repeats the same load from the
 * same path.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Xml;
using OwsCore.Tools;
using OwsCore.Tools.Exceptions;
using OwsCore.Tools.Extensions.Configuration.Contracts;
using OwsCore.Tools.Extensions.Logging.Contracts;

namespace SIDIIN.Business
{
    public class SidiinConfig
    {
        private readonly SidiinInfo _sidiinInfo;
        private const string FileformatTif = "tif";
        private const string FileformatTifWithPoint = ".tif";
        private const string FileformatBmp = "bmp";
        private const string FileformatBmpWithPoint = ".bmp";
        private readonly IIniToXmlConverter _iniToXmlConverter;
        private readonly ILogger _logger;
        private string _configImageDataPath;
        private DateTime? _patient_Birthdate;

        /// <summary>
        /// Info_Type, Info_Regio and Patient_Id are set before loading because their current values
        /// become the defaults when the file lacks those settings.
        /// </summary>
        public SidiinConfig(IIniToXmlConverter iniToXmlConverter, ILoggerService loggerService, SidiinInfo sidiinInfo)
        {
            _iniToXmlConverter = iniToXmlConverter;
            _logger = loggerService.GetLogger(GetType());
            _sidiinInfo = sidiinInfo;
            Info_Type = "X?";
            Info_Regio = string.Empty;
            Patient_Id = string.Empty;
            InitializeFromFile(_sidiinInfo.SidiinInFilePath);
        }

        public string Logon_ClientName { get; private set; }
        public string Logon_ClientCode { get; private set; }
        /// <summary>
        /// A non-blank value has backslashes turned into forward slashes, e.g. "C:\Img\In" is
        /// stored as "C:/Img/In"; null or blank values are stored unchanged.
        /// </summary>
        public string Config_ImageDataPath
        {
            get
            {
                return _configImageDataPath;
            }
            private set
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    _configImageDataPath = value.Replace("\\", "/");
                }
                else
                {
                    _configImageDataPath = value;
                }
            }
        }
        public int Config_fDoAutoPostProc { get; private set; }
        public bool Config_fAssure8Bit { get; private set; }
        public string Config_FileFormat { get; private set; }
        public string Patient_LastName { get; private set; }
        public string Patient_FirstName { get; private set; }
        public DateTime? Patient_Birthdate
        {
            get
            {
                return _patient_Birthdate;
            }
            set
            {
                _patient_Birthdate = value;
            }
        }
        public string Patient_Id { get; private set; }
        public string Info_Doc { get; private set; }
        public string Info_Regio { get; private set; }
        public string Info_Type { get; private set; }
        public int Info_XRayTime { get; private set; }
        public int Info_TubeVoltage { get; private set; }
        public int Info_TubeCurrent { get; private set; }

        /// <summary>
        /// Every exception in this block is handled the same way: it is logged, shown in a stop
        /// message box, and followed by App.EndSidiinApplication(0). This includes exceptions from
        /// Path.GetDirectoryName itself. Path.GetDirectoryName returns null for a root path, and
        /// Directory.Exists(null) is false, so that case reports a missing folder.
        /// </summary>
        private void ShutdownIfConfigFileDoesNotExist()
        {
            try
            {
                string dirName = Path.GetDirectoryName(_sidiinInfo.SidiinInFilePath);
                if (!Directory.Exists(dirName))
                {
                    throw new OwsMissingFolderException(string.Format("Directory for Sidiin_in.ini '{0}' does not exist, Sidiin will shut down.", dirName));
                }
                if (!File.Exists(_sidiinInfo.SidiinInFilePath))
                {
                    throw new OwsMissingFileException(string.Format("Input File '{0}' does not exist, Sidiin will shut down.", _sidiinInfo.SidiinInFilePath));
                }
            }
            catch (Exception e)
            {
                _logger.Error("Exception while reading input file Sidiin_in.ini :" + e.Message);
                MessageBox.Show(e.Message,
                                ApplicationInfo.Title,
                                MessageBoxButton.OK,
                                MessageBoxImage.Stop);
                App.EndSidiinApplication(0);
            }
        }

        /// <summary>
        /// The existence check must run before Convert, which reads the file. Several settings pass
        /// their own property as the default, so on a repeated load a missing setting keeps its
        /// earlier value.
        /// </summary>
        private void InitializeFromFile(string configFilePath)
        {
            ShutdownIfConfigFileDoesNotExist();
            XmlDocument xmlConfig = _iniToXmlConverter.Convert(configFilePath);

            string xpathSection = @"//configuration/section[@name = 'Logon']/";
            Logon_ClientName = GetValueFromXmlDoc(xmlConfig, xpathSection, "ClientName", Logon_ClientName);
            Logon_ClientCode = GetValueFromXmlDoc(xmlConfig, xpathSection, "ClientCode", Logon_ClientCode);

            xpathSection = @"//configuration/section[@name = 'Config']/";
            Config_ImageDataPath = GetValueFromXmlDoc(xmlConfig, xpathSection, "ImageDataPath", Config_ImageDataPath);
            Config_fDoAutoPostProc = GetValueFromXmlDoc(xmlConfig, xpathSection, "fDoAutoPostProc", Config_fDoAutoPostProc);
            // Only the integer 1 turns this flag on; "true" fails integer parsing, gives 0, and
            // leaves the flag off.
            int val = GetValueFromXmlDoc(xmlConfig, xpathSection, "fAssure8Bit", 0);
            Config_fAssure8Bit = val == 1;

            Config_FileFormat = GetFileFormat(xmlConfig, xpathSection);

            xpathSection = @"//configuration/section[@name = 'Patient']/";
            Patient_LastName = GetValueFromXmlDoc(xmlConfig, xpathSection, "LastName", string.Empty);
            // Blank names are replaced by fixed placeholder names. Together with the birthdate
            // fallback below, this means the name and birthdate checks in IsPatientValid are
            // always met after loading.
            if (string.IsNullOrWhiteSpace(Patient_LastName))
            {
                Patient_LastName = "SidiinPatientLastName";
            }
            Patient_FirstName = GetValueFromXmlDoc(xmlConfig, xpathSection, "FirstName", string.Empty);
            if (string.IsNullOrWhiteSpace(Patient_FirstName))
            {
                Patient_FirstName = "SidiinPatientFirstName";
            }
            Patient_Id = GetValueFromXmlDoc(xmlConfig, xpathSection, "ID", Patient_Id);
            DateTime dateVal;
            // A missing setting yields "19000101". A value such as "19850312" parses to 12 March
            // 1985, while "1985-03-12" fails the exact format and falls back to 1 January 1900.
            bool isFormatCorrect = DateTime.TryParseExact(GetValueFromXmlDoc(xmlConfig, xpathSection, "Birthdate", "19000101"),
                                                          "yyyyMMdd",
                                                          CultureInfo.InvariantCulture,
                                                          DateTimeStyles.None,
                                                          out dateVal);
            Patient_Birthdate = isFormatCorrect ? dateVal : new DateTime(1900, 1, 1);

            xpathSection = @"//configuration/section[@name = 'Info']/";
            Info_Doc = GetValueFromXmlDoc(xmlConfig, xpathSection, "Doc", string.Empty);
            Info_Regio = GetValueFromXmlDoc(xmlConfig, xpathSection, "Regio", Info_Regio);
            Info_Type = GetValueFromXmlDoc(xmlConfig, xpathSection, "Type", Info_Type);
            Info_XRayTime = GetValueFromXmlDoc(xmlConfig, xpathSection, "XRayTime", Info_XRayTime);
            Info_TubeVoltage = GetValueFromXmlDoc(xmlConfig, xpathSection, "TubeVoltage", Info_TubeVoltage);
            Info_TubeCurrent = GetValueFromXmlDoc(xmlConfig, xpathSection, "TubeCurrent", Info_TubeCurrent);
            
            // When the configured folder is blank or does not exist, the property is reset to the
            // INI file's folder. If the INI already has an ImageDataPath line, the file is left
            // unchanged even though the property now differs from it.
            if (string.IsNullOrWhiteSpace(Config_ImageDataPath) || !Directory.Exists(Config_ImageDataPath))
            {
                SetupImagePathInConfigIfMissing(configFilePath);
            }

            Validate();
        }

        /// <summary>
        /// Only tif and bmp are accepted, with or without a leading dot and in any case. Anything
        /// else, or a missing setting, becomes ".tif". The result always starts with a dot and is
        /// lower case, e.g. "BMP" becomes ".bmp" and "png" becomes ".tif".
        /// </summary>
        private string GetFileFormat(XmlDocument xmlConfig, string xPathBase)
        {
            string fileFormatVal = GetValueFromXmlDoc(xmlConfig, xPathBase, "FileFormat", FileformatTifWithPoint);
            if ((string.Compare(fileFormatVal, FileformatTif, StringComparison.InvariantCultureIgnoreCase) != 0) &&
                (string.Compare(fileFormatVal, FileformatTifWithPoint, StringComparison.InvariantCultureIgnoreCase) != 0) &&
                (string.Compare(fileFormatVal, FileformatBmp, StringComparison.InvariantCultureIgnoreCase) != 0) &&
                (string.Compare(fileFormatVal, FileformatBmpWithPoint, StringComparison.InvariantCultureIgnoreCase) != 0))
            {
                fileFormatVal = FileformatTifWithPoint;
            }
            if (!fileFormatVal.StartsWith("."))
            {
                fileFormatVal = "." + fileFormatVal;
            }
            fileFormatVal = fileFormatVal.ToLowerInvariant();
            return fileFormatVal;
        }

        /// <summary>
        /// The property is set to the INI's folder before the scan, and the setter turns it into
        /// forward slashes. For example, "C:\Data\Sidiin_in.ini" gives "C:/Data", and the line
        /// written is "ImageDataPath=C:/Data". Lines are matched by lower-cased prefix, so a line
        /// with leading spaces is not recognized.
        /// </summary>
        private void SetupImagePathInConfigIfMissing(string configInFile)
        {
            Config_ImageDataPath = Path.GetDirectoryName(configInFile);
            string[] lines = File.ReadAllLines(configInFile);
            bool isConfigSectionFound = false;
            foreach (string line in lines)
            {
                // exit, imageDataPath already set.
                if (line.ToLowerInvariant().StartsWith("imagedatapath"))
                {
                    return;
                }
                if (line.ToLowerInvariant().StartsWith("[config]"))
                {
                    isConfigSectionFound = true;
                }
            }
            if (isConfigSectionFound)
            {
                // The output array has exactly one extra slot, which holds the new setting placed
                // directly after the [Config] header line.
                var outLines = new string[lines.Length + 1];
                int i = 0;
                for (int j = 0; j < lines.Length; j++)
                {
                    outLines[i] = lines[j];
                    i++;
                    if (lines[j].ToLowerInvariant().StartsWith("[config]"))
                    {
                        outLines[i] = "ImageDataPath=" + Config_ImageDataPath;
                        i++;
                    }
                }
                File.WriteAllLines(configInFile, outLines);
            }
            else
            {
                // Without a [Config] header, a new section holding only the image path is added at
                // the end of the file.
                var lst = new string[lines.Length + 2];
                for (int i = 0; i < lines.Length; i++)
                {
                    lst[i] = lines[i];
                }
                lst[lines.Length] = "[Config]";
                lst[lines.Length + 1] = "ImageDataPath=" + Config_ImageDataPath;
                File.WriteAllLines(configInFile, lst);
            }
        }

        private string GetValueFromXmlDoc(XmlDocument xmlDoc, string xpath, string propertyName, string defaultValue)
        {
            xpath += "setting[@name = '" + propertyName + "']";
            XmlNode node = xmlDoc.SelectSingleNode(xpath);
            if (node != null && node.Attributes != null && node.Attributes["value"] != null)
            {
                return node.Attributes["value"].Value;
            }
            return defaultValue;
        }

        /// <summary>
        /// bool.TryParse accepts "true" or "false" in any case; other text such as "1" returns the
        /// default.
        /// </summary>
        private bool GetValueFromXmlDoc(XmlDocument xmlDoc, string xpath, string propertyName, bool defaultValue)
        {
            xpath += "setting[@name = '" + propertyName + "']";
            XmlNode node = xmlDoc.SelectSingleNode(xpath);
            bool res;
            if (node != null && node.Attributes != null && node.Attributes["value"] != null && bool.TryParse(node.Attributes["value"].Value, out res))
            {
                return res;
            }
            return defaultValue;
        }

        /// <summary>
        /// Text that is not a whole number, such as "abc" or "2.5", returns the default instead of
        /// throwing.
        /// </summary>
        private int GetValueFromXmlDoc(XmlDocument xmlDoc, string xpath, string propertyName, int defaultValue)
        {
            xpath += "setting[@name = '" + propertyName + "']";
            XmlNode node = xmlDoc.SelectSingleNode(xpath);
            int res;
            if (node != null && node.Attributes != null && node.Attributes["value"] != null && int.TryParse(node.Attributes["value"].Value, out res))
            {
                return res;
            }
            return defaultValue;
        }

        /// <summary>
        /// Only the exact yyyyMMdd form is accepted, read with the invariant culture; anything else
        /// returns the default.
        /// </summary>
        private DateTime? GetValueFromXmlDoc(XmlDocument xmlDoc, string xpath, string propertyName, DateTime? defaultValue)
        {
            xpath += "setting[@name = '" + propertyName + "']";
            XmlNode node = xmlDoc.SelectSingleNode(xpath);
            DateTime res;
            if (node != null
                && node.Attributes != null
                && node.Attributes["value"] != null
                && DateTime.TryParseExact(node.Attributes["value"].Value,
                                          "yyyyMMdd",
                                          CultureInfo.InvariantCulture,
                                          DateTimeStyles.None,
                                          out res))
            {
                return res;
            }
            return defaultValue;
        }

        /// <summary>
        /// This runs inside the constructor, so a failure here means the SidiinConfig object is
        /// never created.
        /// </summary>
        private void Validate()
        {
            if (string.IsNullOrWhiteSpace(Config_ImageDataPath) ||
                string.IsNullOrWhiteSpace(Config_FileFormat) || !IsPatientValid())
            {
                throw new OwsInvalidArgumentException("[Validate] Invalid initialization data: Check image data, file format and patient data!");
            }
        }

        /// <summary>
        /// A non-empty patient ID is enough on its own; without one, both names and a birthdate are
        /// required.
        /// </summary>
        private bool IsPatientValid()
        {
            if (string.IsNullOrEmpty(Patient_Id))
            {
                if (string.IsNullOrEmpty(Patient_FirstName) || string.IsNullOrEmpty(Patient_LastName) || !Patient_Birthdate.HasValue)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Runs the whole load again from the same path, including the existence check, the
        /// possible INI rewrite and validation.
        /// </summary>
        public void InitializeFromFile()
        {
            InitializeFromFile(_sidiinInfo.SidiinInFilePath);
        }
    }
}
