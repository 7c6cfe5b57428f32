/*
 * Tests SidiinInfo, which finds its data folder from argument lists saved to cmdline.bin, and
 * SidiinOutput, which writes Sidiin_out.ini into that folder. Each test saves its own cmdline.bin
 * through the base class, builds the objects, then checks folders, file lines and property values.
 * The base constructor records the existing file and folders before anything is written, and
 * Dispose restores them and removes the per-test data folder. Both test classes share the
 * "AppData" collection, so xUnit never runs them in parallel against the same cmdline.bin.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Resources;
using System.Runtime.Serialization.Formatters.Binary;
using OwsCore.Tools.Extensions.Logging;
using SIDIIN.Business;
using Xunit;

namespace SidiinTests
{
    /// <summary>
    /// Saves cmdline.bin in the user's AppData as SidiinServer's App does, and leaves that file
    /// and the folders as they were.
    /// </summary>
    public abstract class CmdLineFileTestBase : IDisposable
    {
        private static readonly string AppData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        /// <summary>
        /// DefaultFolder and CmdLineFile differ only in the case of "Sidiin", which Windows paths
        /// ignore, so both lie in one folder.
        /// </summary>
        protected static readonly string DefaultFolder = Path.Combine(AppData, @"Evvovik\sidiin");
        private static readonly string CmdLineFile = Path.Combine(AppData, @"Evvovik\Sidiin", "cmdline.bin");

        /// <summary>
        /// Ordered outer to inner so that Dispose, walking backwards, removes inner folders first:
        /// if "Evvovik" existed before but its subfolder did not, only the subfolder goes. The last
        /// two entries are one folder on Windows, so the second check finds it gone.
        /// </summary>
        private readonly string[] _folders = { Path.Combine(AppData, "Evvovik"), Path.Combine(AppData, @"Evvovik\Sidiin"), DefaultFolder };
        private readonly bool[] _folderExisted;
        private readonly byte[] _savedCmdLineFile;

        /// <summary>
        /// xUnit builds a new instance per test, so each test gets a fresh temporary folder,
        /// deleted with its contents in Dispose.
        /// </summary>
        protected readonly string DataFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        protected CmdLineFileTestBase()
        {
            _folderExisted = _folders.Select(Directory.Exists).ToArray();
            // Null means no cmdline.bin existed, so Dispose deletes the one the test saved instead
            // of restoring.
            _savedCmdLineFile = File.Exists(CmdLineFile) ? File.ReadAllBytes(CmdLineFile) : null;
            Directory.CreateDirectory(DataFolder);
        }

        protected static void SaveCmdLineFile(object content)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(CmdLineFile));
            using (var stream = File.Create(CmdLineFile))
            {
                // BinaryFormatter stores the object's type with its content, so a string[] and a
                // List<string> with the same text are saved differently; the third SidiinInfo test
                // relies on that.
                new BinaryFormatter().Serialize(stream, content);
            }
        }

        public void Dispose()
        {
            if (_savedCmdLineFile != null)
            {
                File.WriteAllBytes(CmdLineFile, _savedCmdLineFile);
            }
            else if (File.Exists(CmdLineFile))
            {
                File.Delete(CmdLineFile);
            }
            for (int i = _folders.Length - 1; i >= 0; i--)
            {
                if (!_folderExisted[i] && Directory.Exists(_folders[i]))
                {
                    Directory.Delete(_folders[i], true);
                }
            }
            Directory.Delete(DataFolder, true);
        }
    }

    [Collection("AppData")]
    public class SidiinInfoTests : CmdLineFileTestBase
    {
        /// <summary>
        /// The quoted slash form and the unquoted dash form must both yield DataFolder, the
        /// arguments around them not interfering, and the input file must be Sidiin_in.ini in that
        /// folder.
        /// </summary>
        [Theory]
        [InlineData("/datapath=\"{0}\"")]
        [InlineData("-datapath={0}")]
        public void TheDataPathComesFromTheSavedArguments(string argument)
        {
            SaveCmdLineFile(new[] { "/file=x", string.Format(argument, DataFolder), "/proxycall" });

            var sidiinInfo = new SidiinInfo(LoggerService.GetInstance());

            Assert.Equal(DataFolder, sidiinInfo.ConfigFileDirectory);
            Assert.Equal(Path.Combine(DataFolder, "Sidiin_in.ini"), sidiinInfo.SidiinInFilePath);
        }

        [Fact]
        public void WithoutADataPathTheDefaultFolderIsUsedAndCreated()
        {
            // With no data path saved, SidiinInfo must fall back to DefaultFolder and create it;
            // Dispose removes it again if it was not there before.
            SaveCmdLineFile(new[] { "/proxycall" });

            var sidiinInfo = new SidiinInfo(LoggerService.GetInstance());

            Assert.Equal(DefaultFolder, sidiinInfo.ConfigFileDirectory);
            Assert.True(Directory.Exists(DefaultFolder));
        }

        [Fact]
        public void ASavedFileOfAnotherTypeIsRefusedAndTheLiveArgumentsAreUsed()
        {
            // The saved list does name DataFolder, so getting DefaultFolder shows its content was
            // not used.
            SaveCmdLineFile(new List<string> { "/datapath=" + DataFolder });

            var sidiinInfo = new SidiinInfo(LoggerService.GetInstance());

            // The test host's own arguments name no data path.
            Assert.Equal(DefaultFolder, sidiinInfo.ConfigFileDirectory);
        }
    }

    [Collection("AppData")]
    public class SidiinOutputTests : CmdLineFileTestBase
    {
        private readonly SidiinOutput _sidiinOutput;
        private readonly string _outFile;

        /// <summary>
        /// The base constructor has already taken its snapshot when this save runs, so Dispose
        /// still restores the earlier file; the saved path sends the output into the test's own
        /// folder.
        /// </summary>
        public SidiinOutputTests()
        {
            SaveCmdLineFile(new[] { "/datapath=" + DataFolder });
            _sidiinOutput = new SidiinOutput(new SidiinInfo(LoggerService.GetInstance()));
            _outFile = Path.Combine(DataFolder, "Sidiin_out.ini");
        }

        private void FillAll()
        {
            _sidiinOutput.Config_ImageDataPathFile = "C:/Img/a.tif";
            _sidiinOutput.Config_fAutoPostProcessed = 1;
            _sidiinOutput.Patient_LastName = "Doe";
            _sidiinOutput.Patient_FirstName = "Jane";
            _sidiinOutput.Patient_Birthdate = "19800307";
            _sidiinOutput.Patient_Id = "42";
            _sidiinOutput.Info_Doc = "Dr. X";
            _sidiinOutput.Info_Regio = "11";
            _sidiinOutput.Info_Type = "X?";
            _sidiinOutput.Info_XRayTime = 120;
            _sidiinOutput.Info_TubeVoltage = 60;
            _sidiinOutput.Info_TubeCurrent = 7;
            _sidiinOutput.Info_SensorSerial = "S1";
            _sidiinOutput.Info_ErrorNr = "0";
            _sidiinOutput.Info_ErrorMsg = "none";
            // An empty value must still produce a "DebugInfo=" line in the full write.
            _sidiinOutput.Info_DebugInfo = "";
        }

        [Fact]
        public void AFullWriteHoldsTheThreeSectionsWithTheirValues()
        {
            FillAll();

            _sidiinOutput.WriteDataToSidiinOut();

            // Comparing all lines pins the exact order: Config, Patient and Info sections with
            // their keys as listed, no blank lines, and Patient_Id under the key "ID".
            Assert.Equal(new[]
            {
                "[Config]", "ImageDataPathFile=C:/Img/a.tif", "fAutoPostProcessed=1",
                "[Patient]", "LastName=Doe", "FirstName=Jane", "Birthdate=19800307", "ID=42",
                "[Info]", "Doc=Dr. X", "Regio=11", "Type=X?", "XRayTime=120", "TubeVoltage=60", "TubeCurrent=7",
                "SensorSerial=S1", "ErrorNr=0", "ErrorMsg=none", "DebugInfo="
            }, File.ReadAllLines(_outFile));
        }

        [Fact]
        public void TheNoDeviceWriteHoldsError19AndItsText()
        {
            // The expected text is read from the assembly's resources; the non-empty check keeps
            // the test from passing vacuously, since a missing resource gives null and "ErrorMsg="
            // + null would match an empty ErrorMsg line.
            var error19 = new ResourceManager("SIDIIN.Properties.Resources", typeof(SidiinOutput).Assembly).GetString("Error_19");
            Assert.False(string.IsNullOrEmpty(error19));

            _sidiinOutput.WriteNoDeviceAvailableToSidiinOut();

            // Only the first line is checked by position; the error number and text may come
            // anywhere after it.
            var lines = File.ReadAllLines(_outFile);
            Assert.Equal("[Info]", lines[0]);
            Assert.Contains("ErrorNr=19", lines);
            Assert.Contains("ErrorMsg=" + error19, lines);
        }

        [Fact]
        public void DeletingRemovesTheFileAndClearsAllButTheConfigValues()
        {
            FillAll();
            _sidiinOutput.WriteDataToSidiinOut();

            _sidiinOutput.DeleteSidiinOutIfExisting();

            Assert.False(File.Exists(_outFile));
            Assert.Null(_sidiinOutput.Patient_LastName);
            Assert.Null(_sidiinOutput.Info_ErrorNr);
            // Strings are back to null and numbers to 0, while both Config values keep what
            // FillAll set.
            Assert.Equal(0, _sidiinOutput.Info_TubeVoltage);
            Assert.Equal("C:/Img/a.tif", _sidiinOutput.Config_ImageDataPathFile);
            Assert.Equal(1, _sidiinOutput.Config_fAutoPostProcessed);
        }
    }
}
