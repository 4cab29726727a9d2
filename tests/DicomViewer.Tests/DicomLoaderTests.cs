/*
 * Checks DicomLoader on small files written by TestFiles: the tag tree of one file, explicit
 * against implicit VR encoding, grouping a folder into patients and series, and anonymous export.
 * Each test works in a fresh folder from TestFiles.NewFolder. Every file is written with the same
 * four pixel values as a 2 by 2 image.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dicom;
using DicomViewer.Data.Dicom;
using DicomViewer.Logic.Dicom;
using DicomViewer.ViewModel;
using Xunit;

namespace DicomViewer.Tests
{
    public class DicomLoaderTests
    {
        /// <summary>
        /// Four 16-bit values, a negative one included, fill a 2 by 2 image, so the pixel data
        /// element reads as 8 bytes.
        /// </summary>
        private static readonly short[] Pixels = { -5, 0, 7, 1200 };

        [Fact]
        public void GetAllDicomTagsNestsSequenceItemsAndRefusesOtherFiles()
        {
            string folder = TestFiles.NewFolder();
            string path = Path.Combine(folder, "seq.dcm");
            TestFiles.Write(path, true, "Doe^Jane", "1.2.3.9", 1, Pixels, 2, 2, refUid: "1.2.3.4.5");
            string text = Path.Combine(folder, "text.dcm");
            // 300 characters with no DICOM preamble or prefix, so GetAllDicomTags must refuse the
            // file despite its .dcm name.
            File.WriteAllText(text, new string('x', 300));

            List<DicomTagInfo> tags = new DicomLoader().GetAllDicomTags(path);

            // The referenced image sequence holds one item whose (0008,1155) child carries refUid.
            // Sequences therefore come back two levels deep: sequence, then item, then element.
            DicomTagInfo sequence = tags.Single(t => t.TagID == "(0008,1140)");
            Assert.Equal("(0008,1155)", sequence.Children[0].Children[0].TagID);
            Assert.Equal("1.2.3.4.5", sequence.Children[0].Children[0].Value);
            Assert.Equal("Patient's Name", tags.Single(t => t.TagID == "(0010,0010)").Description);
            Assert.Equal("2", tags.Single(t => t.TagID == "(0028,0010)").Value);
            Assert.Equal("8 bytes", tags.Single(t => t.TagID == "(7FE0,0010)").Value);
            // The top-level list must already be in tag order, compared as strings.
            Assert.Equal(tags.Select(t => t.TagID).OrderBy(t => t), tags.Select(t => t.TagID));
            Assert.Throws<DicomFileException>(() => new DicomLoader().GetAllDicomTags(text));
        }

        [Fact]
        public void ImplicitFileReadsTheSameValuesAsExplicit()
        {
            string folder = TestFiles.NewFolder();
            TestFiles.Write(Path.Combine(folder, "e.dcm"), true, "Doe^Jane", "1.2.3.9", 4, Pixels, 2, 2, refUid: "1.2.3.4.5");
            TestFiles.Write(Path.Combine(folder, "i.dcm"), false, "Doe^Jane", "1.2.3.9", 4, Pixels, 2, 2, refUid: "1.2.3.4.5");
            var loader = new DicomLoader();

            List<DicomTagInfo> explicitTags = loader.GetAllDicomTags(Path.Combine(folder, "e.dcm"));
            List<DicomTagInfo> implicitTags = loader.GetAllDicomTags(Path.Combine(folder, "i.dcm"));

            // Group 0002 is the file meta information, which names the transfer syntax and so
            // differs between the two files. Every other tag must give the same ID and value, in
            // the same order.
            var dataset = explicitTags.Where(t => !t.TagID.StartsWith("(0002")).ToList();
            Assert.Equal(dataset.Select(t => t.TagID + t.Value), implicitTags.Where(t => !t.TagID.StartsWith("(0002")).Select(t => t.TagID + t.Value));
            Assert.Equal("1.2.3.4.5", implicitTags.Single(t => t.TagID == "(0008,1140)").Children[0].Children[0].Value);
            DicomInfo info = loader.ReadDicomInfo(Path.Combine(folder, "i.dcm"));
            Assert.Equal(4, info.InstanceNumber);
            Assert.Equal("Doe^Jane", info.PatientName);
        }

        [Fact]
        public void LoadingGroupsFilesIntoPatientsAndSeriesOnce()
        {
            string folder = TestFiles.NewFolder();
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            TestFiles.Write(Path.Combine(folder, "a3.dcm"), true, "Doe^Jane", "1.2.3.10", 3, Pixels, 2, 2);
            TestFiles.Write(Path.Combine(folder, "a1.dcm"), false, "Doe^Jane", "1.2.3.10", 1, Pixels, 2, 2);
            TestFiles.Write(Path.Combine(folder, "sub", "a2.dcm"), true, "Doe^Jane", "1.2.3.10", 2, Pixels, 2, 2);
            TestFiles.Write(Path.Combine(folder, "b1.dcm"), true, "Doe^Jane", "1.2.3.11", 1, Pixels, 2, 2, modality: "PT");
            File.WriteAllText(Path.Combine(folder, "readme.txt"), "not DICOM");
            var patients = new List<DicomFileDto>();
            var loader = new DicomLoader();
            int read = 0;

            // Five files are found, including the one in sub and the text file, so the last
            // progress value is 5.
            loader.AddDicomFiles(patients, new[] { folder }, (max, value, path) => read = value);
            // Loading the same folder again, plus a file already in it and with no progress
            // callback, must add nothing: one patient, two series, three CT instances.
            loader.AddDicomFiles(patients, new[] { folder, Path.Combine(folder, "a1.dcm") }, null);

            Assert.Equal(5, read);
            DicomFileDto patient = Assert.Single(patients);
            Assert.Equal(2, patient.SeriesDataList.Count);
            DicomFileDto ct = patient.SeriesDataList.Single(s => s.SeriesInstanceUid == "1.2.3.10");
            // The instances were written in the order 3, 1, 2 across two folders, yet they come
            // back sorted by instance number. The series path is that of the first instance.
            Assert.Equal(new[] { 1, 2, 3 }, ct.SeriesDicomList.Select(i => i.InstanceNumber));
            Assert.Equal(3, ct.Count);
            Assert.Equal(ct.SeriesDicomList[0].Path, ct.Path);
            Assert.Equal(Modality.PT, patient.SeriesDataList.Single(s => s.SeriesInstanceUid == "1.2.3.11").ModalityType);
            Assert.Single(patient.PatientTooltip);
        }

        [Fact]
        public void AnonymousExportReplacesThePatientAndKeepsThePixels()
        {
            string folder = TestFiles.NewFolder();
            string source = Path.Combine(folder, "a.dcm");
            TestFiles.Write(source, false, "Doe^Jane", "1.2.3.12", 1, Pixels, 2, 2);
            string target = Path.Combine(folder, "out");

            // File.Exists filters out the missing file, so only one file is exported and the
            // returned count is 1.
            int count = new DicomLoader().ExportAnonymous(new[] { source, Path.Combine(folder, "missing.txt") }.Where(File.Exists), target, "Anon", "X1");

            Assert.Equal(1, count);
            DicomFile exported = DicomFile.Open(Directory.GetFiles(target).Single());
            Assert.Equal("Anon", exported.Dataset.GetString(DicomTag.PatientName));
            Assert.Equal("X1", exported.Dataset.GetString(DicomTag.PatientID));
            // The birth date must read as empty in the export, while the pixel bytes must equal
            // those of the source.
            Assert.Equal("", exported.Dataset.GetString(DicomTag.PatientBirthDate));
            Assert.Equal(DicomFile.Open(source).Dataset.GetBytes(DicomTag.PixelData), exported.Dataset.GetBytes(DicomTag.PixelData));
            Assert.Equal("1.2.3", exported.Dataset.GetString(DicomTag.StudyInstanceUID));
        }
    }
}
