/*
 * Writes acquisition results as an INI-style text file with [Config], [Patient] and [Info]
 * sections, at the path that SidiinInfo supplies. Callers fill the properties and then call
 * WriteDataToSidiinOut to write them out. DeleteSidiinOutIfExisting removes an earlier file and
 * clears the patient and info values, so a later write does not carry old data. The two error
 * writers produce a file holding only an [Info] section with fixed values. Every write replaces
 * the whole file.
 */
using System.IO;
using SIDIIN.Properties;

namespace SIDIIN.Business
{
    public class SidiinOutput
    {
        /// <summary>
        /// Every write and the delete read SidiinOutFilePath from this object at the moment of the
        /// call.
        /// </summary>
        private readonly SidiinInfo _sidiinInfo;

        public SidiinOutput(SidiinInfo sidiinInfo)
        {
            _sidiinInfo = sidiinInfo;
        }

        public string Config_ImageDataPathFile { get; set; }
        public int Config_fAutoPostProcessed { get; set; }
        public string Patient_LastName { get; set; }
        public string Patient_FirstName { get; set; }
        public string Patient_Birthdate { get; set; }
        public string Patient_Id { get; set; }
        public string Info_Doc { get; set; }
        public string Info_Regio { get; set; }
        public string Info_Type { get; set; }
        public int Info_XRayTime { get; set; }
        public double Info_TubeVoltage { get; set; }
        public int Info_TubeCurrent { get; set; }
        public string Info_SensorSerial { get; set; }
        public string Info_ErrorNr { get; set; }
        public string Info_ErrorMsg { get; set; }
        public string Info_DebugInfo { get; set; }


        public void WriteDataToSidiinOut()
        {
            // new StreamWriter(path) creates or truncates the file, so the old contents are
            // replaced; the using block flushes and closes it so the file is complete when the
            // method returns.
            using (var sidiinFile = new StreamWriter(_sidiinInfo.SidiinOutFilePath))
            {
                sidiinFile.WriteLine("[Config]");
                sidiinFile.WriteLine($"ImageDataPathFile={Config_ImageDataPathFile}");
                // The int is written as its decimal value, e.g. 1 gives "fAutoPostProcessed=1".
                sidiinFile.WriteLine($"fAutoPostProcessed={Config_fAutoPostProcessed}");

                sidiinFile.WriteLine("[Patient]");
                // A null property is written as an empty value, e.g. "LastName=".
                sidiinFile.WriteLine($"LastName={Patient_LastName}");
                sidiinFile.WriteLine($"FirstName={Patient_FirstName}");
                sidiinFile.WriteLine($"Birthdate={Patient_Birthdate}");
                sidiinFile.WriteLine($"ID={Patient_Id}");

                sidiinFile.WriteLine("[Info]");
                sidiinFile.WriteLine($"Doc={Info_Doc}");
                sidiinFile.WriteLine($"Regio={Info_Regio}");
                sidiinFile.WriteLine($"Type={Info_Type}");
                sidiinFile.WriteLine($"XRayTime={Info_XRayTime}");
                // The double is formatted with the current culture, so 12.5 appears as "12,5"
                // under a culture that uses a comma as decimal separator.
                sidiinFile.WriteLine($"TubeVoltage={Info_TubeVoltage}");
                sidiinFile.WriteLine($"TubeCurrent={Info_TubeCurrent}");
                sidiinFile.WriteLine($"SensorSerial={Info_SensorSerial}");
                sidiinFile.WriteLine($"ErrorNr={Info_ErrorNr}");
                sidiinFile.WriteLine($"ErrorMsg={Info_ErrorMsg}");
                sidiinFile.WriteLine($"DebugInfo={Info_DebugInfo}");
            }
        }

        public void DeleteSidiinOutIfExisting()
        {
            var fileName = _sidiinInfo.SidiinOutFilePath;
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }
            // The values are cleared even when no file existed.
            DeleteInternalData();
        }

        /// <summary>
        /// Patient and info strings become null and numbers become zero; the two Config properties
        /// keep their values.
        /// </summary>
        private void DeleteInternalData()
        {
            Patient_LastName = null;
            Patient_FirstName = null;
            Patient_Birthdate = null;
            Patient_Id = null;
            Info_Doc = null;
            Info_Regio = null;
            Info_Type = null;
            Info_XRayTime = 0;
            Info_TubeVoltage = 0.0;
            Info_TubeCurrent = 0;
            Info_SensorSerial = null;
            Info_ErrorNr = null;
            Info_ErrorMsg = null;
            Info_DebugInfo = null;
        }

        /// <summary>
        /// Ignores all properties and writes only an [Info] section with the fixed ErrorNr 19 and
        /// the message text from Resources, replacing any existing file.
        /// </summary>
        public void WriteNoDeviceAvailableToSidiinOut()
        {
            using (var sidiinFile = new StreamWriter(_sidiinInfo.SidiinOutFilePath))
            {
                sidiinFile.WriteLine("[Info]");
                sidiinFile.WriteLine("ErrorNr=19");
                sidiinFile.WriteLine($"ErrorMsg={Resources.Error_19}");
                sidiinFile.WriteLine("DebugInfo=Exception occurred during acquisition: Acquire()");
            }
        }

        /// <summary>
        /// Same layout as the method above, with ErrorNr 99 and a debug line that points to the
        /// log.
        /// </summary>
        public void WriteUnhandledExceptionToSidiinOut()
        {
            using (var sidiinFile = new StreamWriter(_sidiinInfo.SidiinOutFilePath))
            {
                sidiinFile.WriteLine("[Info]");
                sidiinFile.WriteLine("ErrorNr=99");
                sidiinFile.WriteLine($"ErrorMsg={Resources.Error_99}");
                sidiinFile.WriteLine("DebugInfo=Unhandled Exception occurred during acquisition. See sidiin.log for further information");
            }
        }
    }
}
