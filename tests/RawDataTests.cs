/*
 * Covers the survey record file and the PPK record. Records are saved, opened through a folder,
 * appended, reloaded and exported as text fields. Records whose start is overwritten with RMV are
 * skipped, and a file that is not a raw file is rejected. A folder-opened collection needs Open
 * before appendFile or loadFile, and Close at the end. The last test parses a fixed byte record
 * with PPKData.TryParse and checks each decoded field.
 */
using System;
using System.IO;
using BaseGPSData;
using BaseObsData;
using QUADATIA.Data;
using Xunit;

namespace GnssSuite.Tests
{
    /// <summary>The GPS.raw survey file and the PPK record (001).</summary>
    public class RawDataTests
    {
        /// <summary>A program's collection, opened on a folder as the collection's own code does.</summary>
        private class FolderCollection : GPSRawdataCollection
        {
            /// <summary>
            /// Exposes createFile so a test can open the collection on a folder.
            /// </summary>
            public void Open(string folder) { createFile(folder); }
        }

        /// <summary>
        /// Every record gets a 1.8 m pole height and an RTK-fixed solution. Only the name and
        /// coordinates differ.
        /// </summary>
        private static GPSRawData Record(string name, double b, double l, double h)
        {
            GPSRawData raw = new GPSRawData();
            raw.setName(name);
            raw.setObs(new BLH(b, l, h));
            raw.setTargetHeight(1.8);
            raw.setAntHType(AntHeightType.Pole);
            raw.setType(SolutionType.RTK_FIXED, false);
            return raw;
        }

        [Fact]
        public void SurveyFileIsSavedLoadedAppendedAndExported()
        {
            // A GUID-named folder keeps runs from sharing a file.
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            string path = Path.Combine(folder, GPSRawdataCollection.GPS_RAWDATA_FILE_NAME);
            GPSRawdataCollection written = new GPSRawdataCollection();
            written.add(Record("P1", 0.532325, 1.994963, 45.678));
            written.add(Record("P2", 0.532330, 1.994970, 46.5));
            Assert.True(written.saveFile(path));
            // 882 bytes: an 86-byte header plus 398 bytes for each of the two records. The RMV
            // test below writes at offset 86, the start of the first record.
            Assert.Equal(86 + 2 * 398, new FileInfo(path).Length);

            FolderCollection opened = new FolderCollection();
            opened.Open(folder);
            // The append goes to the file on disk. The following loadFile then reads all three
            // records back.
            Assert.True(opened.appendFile(Record("P3", 0.5324, 1.995, 47)));
            Assert.True(opened.loadFile());
            Assert.Equal(3, opened.size());
            Assert.Equal(new[] { "P1", "P2", "P3" }, new[] { opened.get(0).getName(), opened.get(1).getName(), opened.get(2).getName() });
            Assert.Equal(45.678, opened.get(0).getObs().H, 9);
            opened.Close();

            GPSRawdataCollection loaded = new GPSRawdataCollection();
            Assert.True(loaded.loadFile(path));
            Assert.Equal(3, loaded.size());
            GPSRawData first = loaded.get(0);
            // 0.532325 rad is about 30.49998°, which prints as 30°29'59.91299"N with the arguments
            // shown. Passing true adds a leading space and surrounding quotes.
            Assert.Equal("30°29'59.91299\"N", first.getString(FieldContent.B, 3, AngleType.DMS, false, 8));
            Assert.Equal("\" 30°29'59.91299\"N\"", first.getString(FieldContent.B, 3, AngleType.DMS, true, 8));
            Assert.Equal("Pole height", first.getString(FieldContent.MEASUREMODE, 3, AngleType.DMS, false, 8));
            Assert.Equal("RTK fixed", first.getString(FieldContent.SOLUTIONTYPE, 3, AngleType.DMS, false, 8));
            Assert.Equal("P1", first.getString(FieldContent.NAME, 3, AngleType.DMS, false, 8));
        }

        [Fact]
        public void NewSurveyFileTakesAppendsAfterALoad()
        {
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            string path = Path.Combine(folder, GPSRawdataCollection.GPS_RAWDATA_FILE_NAME);
            FolderCollection opened = new FolderCollection();
            opened.Open(folder);
            Assert.True(opened.appendFile(Record("P1", 0.5, 2.0, 10)));
            // Loading the file does not end appending: later appendFile calls still add to the
            // same file.
            Assert.True(opened.loadFile(path));
            // 24 copies of a multibyte character cannot fit in a 24-byte field. The loaded name
            // must be a prefix of the original, and the description after it must stay whole.
            GPSRawData named = Record(new string('测', 24), 0.5, 2.0, 11);
            named.setDescription("tree");
            GPSRawData described = Record("P3", 0.5, 2.0, 12);
            // The leading 'a' shifts the multibyte characters onto odd byte offsets. A cut at a
            // fixed byte count would then split a character.
            described.setDescription("a" + new string('树', 25));
            Assert.True(opened.appendFile(named));
            Assert.True(opened.appendFile(described));
            opened.Close();

            GPSRawdataCollection loaded = new GPSRawdataCollection();
            Assert.True(loaded.loadFile(path));
            Assert.Equal(3, loaded.size());
            // A name longer than its 24 bytes is cut at a whole character and leaves the description alone.
            Assert.StartsWith(loaded.get(1).getName(), named.getName());
            Assert.Equal("tree", loaded.get(1).getDescription());
            // So is a description longer than its 60 bytes.
            string description = loaded.get(2).getDescription();
            // At least 20 characters must survive, and they must be a prefix of the original,
            // compared ordinally.
            Assert.True(description.Length >= 20);
            Assert.StartsWith(description, described.getDescription(), StringComparison.Ordinal);
        }

        [Fact]
        public void RemovedOrForeignRecordsAreSkipped()
        {
            string path = Path.GetTempFileName();
            GPSRawdataCollection written = new GPSRawdataCollection();
            written.add(Record("P1", 0.5, 2.0, 10));
            written.add(Record("P2", 0.5, 2.0, 11));
            Assert.True(written.saveFile(path));
            byte[] bytes = File.ReadAllBytes(path);
            // Writes RMV over the first three bytes of the first record.
            System.Text.Encoding.ASCII.GetBytes("RMV").CopyTo(bytes, 86);
            File.WriteAllBytes(path, bytes);

            GPSRawdataCollection loaded = new GPSRawdataCollection();
            Assert.True(loaded.loadFile(path));
            Assert.Equal(1, loaded.size());
            Assert.Equal("P2", loaded.get(0).getName());

            File.WriteAllText(path, "not a raw file at all");
            Assert.False(new GPSRawdataCollection().loadFile(path));
            // A file without a valid header gives version 0.
            Assert.Equal(0, new GPSRawdataCollection().readVersion(path));
        }

        [Fact]
        public void PpkRecordIsDecoded()
        {
            // The dash-separated hex text is turned into bytes. TryParse reads them from offset 0,
            // and the asserts below check each decoded field.
            byte[] bytes = Array.ConvertAll("04-00-00-00-E8-07-00-00-05-00-00-00-11-00-00-00-03-00-00-00-04-00-00-00-05-00-00-00-00-00-00-00-00-80-3E-40-00-00-00-00-00-90-5C-40-00-00-00-00-00-00-45-40-0F-00-0C-00-19-00-12-00".Split('-'), h => Convert.ToByte(h, 16));
            Assert.True(PPKData.TryParse(bytes, 0, out PPKData ppk));
            Assert.Equal(4, ppk.PosType);
            Assert.Equal(new DateTime(2024, 5, 17, 3, 4, 5), ppk.StoreTime);
            Assert.Equal(new[] { 30.5, 114.25, 42 }, new[] { ppk.BLH84.B, ppk.BLH84.L, ppk.BLH84.H });
            Assert.Equal(1.5f, ppk.Dop);
            Assert.Equal(12, ppk.SatNum);
            Assert.Equal(2.5f, ppk.Hrms);
            Assert.Equal(1.8f, ppk.Prms);
        }
    }
}
