/*
 * Turns DICOM files, read with fo-dicom, into the data the viewer shows. GetAllDicomTags walks one
 * file into a tree of DicomTagInfo nodes. ReadDicomInfo pulls one file's patient, study and series
 * fields into a DicomInfo. AddDicomFiles runs ReadDicomInfo over files and folders, and AddImage
 * and NewEntry place each result under a patient and a series DicomFileDto. AddDicomFiles then
 * sorts every entry and fills in its counts, colours and tooltips. ExportAnonymous writes altered
 * copies of files.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Dicom;
using DicomViewer.Data.Dicom;
using DicomViewer.ViewModel;

namespace DicomViewer.Logic.Dicom
{
    /// <summary>
    /// Reads DICOM files for the program: the tag list of one file, the patients and series of
    /// many files, and their anonymous copies.
    /// </summary>
    public class DicomLoader
    {
        /// <summary>
        /// Background colours the guide gives the studies, one per study in load order.
        /// </summary>
        private static readonly string[] StudyColors = { "#FFE3F2FD", "#FFFFF3E0", "#FFE8F5E9", "#FFF3E5F5", "#FFFFFDE7", "#FFFCE4EC" };

        /// <summary>
        /// Every element of the file in order, the file meta group first; a sequence's items
        /// become its Children, each item a child whose own children are the item's elements.
        /// A file that is not DICOM throws a DicomFileException.
        /// </summary>
        public List<DicomTagInfo> GetAllDicomTags(string path)
        {
            // FileMetaInfo holds the file meta group apart from Dataset, so the two are
            // concatenated to show both in one list.
            DicomFile file = DicomFile.Open(path);
            return file.FileMetaInfo.Concat(file.Dataset).Select(ToTagInfo).ToList();
        }

        private static DicomTagInfo ToTagInfo(DicomItem item)
        {
            // TagID and Description come straight from the tag; only Value and Children differ
            // between a sequence and a plain element.
            var info = new DicomTagInfo { TagID = item.Tag.ToString(), Description = item.Tag.Name };
            var sequence = item as DicomSequence;
            if (sequence != null)
            {
                // A sequence shows its item count, e.g. "3 item(s)". Each item becomes a node with
                // the DICOM item tag, numbered from 1. Its children recurse through ToTagInfo, so
                // nested sequences nest to any depth.
                info.Value = sequence.Items.Count + " item(s)";
                info.Children = sequence.Items.Select((dataset, i) => new DicomTagInfo
                {
                    TagID = "(FFFE,E000)",
                    Description = "Item " + (i + 1),
                    Children = dataset.Select(ToTagInfo).ToList()
                }).ToList();
                return info;
            }
            var element = (DicomElement)item;
            // When GetString gives null, the value falls back to the raw length, e.g. a 512-byte
            // buffer shows "512 bytes".
            info.Value = element.GetString() ?? element.Buffer.Length + " bytes";
            return info;
        }

        /// <summary>
        /// The image fields of one file, or null where the file is not DICOM.
        /// </summary>
        public DicomInfo ReadDicomInfo(string path)
        {
            // Any failure to open the file, not only a DicomFileException, becomes null.
            // AddDicomFiles takes null as "not DICOM" and skips the file.
            DicomDataset dataset;
            try
            {
                dataset = DicomFile.Open(path).Dataset;
            }
            catch (Exception)
            {
                return null;
            }
            // A null SeriesDescription becomes empty. InstanceNumber uses GetDouble's default of 0
            // and is then cut to an int.
            return new DicomInfo
            {
                Path = path,
                PatientName = dataset.GetString(DicomTag.PatientName),
                PatientId = dataset.GetString(DicomTag.PatientID),
                PatientSex = dataset.GetString(DicomTag.PatientSex),
                PatientAge = dataset.GetString(DicomTag.PatientAge),
                PatientBirthDate = ParseDate(dataset.GetString(DicomTag.PatientBirthDate), null),
                StudyInstanceUid = dataset.GetString(DicomTag.StudyInstanceUID),
                StudyDescription = dataset.GetString(DicomTag.StudyDescription),
                StudyDate = ParseDate(dataset.GetString(DicomTag.StudyDate), dataset.GetString(DicomTag.StudyTime)),
                SeriesInstanceUid = dataset.GetString(DicomTag.SeriesInstanceUID),
                SeriesDescription = dataset.GetString(DicomTag.SeriesDescription) ?? "",
                SeriesDate = ParseDate(dataset.GetString(DicomTag.SeriesDate), dataset.GetString(DicomTag.SeriesTime)),
                SopInstanceUid = dataset.GetString(DicomTag.SOPInstanceUID),
                Modality = dataset.GetString(DicomTag.Modality),
                InstanceNumber = (int)dataset.GetDouble(DicomTag.InstanceNumber, 0)
            };
        }

        /// <summary>
        /// Returns null unless date is exactly yyyyMMdd. Time is optional: the fraction after '.'
        /// is dropped and the rest is padded with zeros on the right. So "0930" becomes "093000"
        /// and adds 09:30:00, "143015.123" adds 14:30:15, and an unreadable time leaves midnight.
        /// </summary>
        private static DateTime? ParseDate(string date, string time)
        {
            DateTime value;
            if (!DateTime.TryParseExact(date, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out value))
            {
                return null;
            }
            string hhmmss = (time ?? "").Split('.')[0].PadRight(6, '0');
            DateTime clock;
            return DateTime.TryParseExact(hhmmss, "HHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out clock)
                ? value.Add(clock.TimeOfDay) : value;
        }

        /// <summary>
        /// Reads each path (a file, or a folder searched with its subfolders) into patients, one
        /// entry per patient whose series hold their images in InstanceNumber order. Files that
        /// are not DICOM and files already in the list are skipped. progress gets the count of
        /// files, the number read so far and the file's path.
        /// </summary>
        public void AddDicomFiles(List<DicomFileDto> patients, IEnumerable<string> paths, Action<int, int, string> progress)
        {
            // Paths already held by any series are gathered as full paths and compared without
            // case, so adding a folder again reads only its new files.
            var loaded = new HashSet<string>(patients.SelectMany(p => p.SeriesDataList).SelectMany(s => s.SeriesDicomList)
                .Select(i => Path.GetFullPath(i.Path)), StringComparer.OrdinalIgnoreCase);
            // Folders expand to every file below them. HashSet.Add returns false for a path it
            // already holds, so this Where skips files that are already loaded. It also drops
            // repeats within this call: a file given directly and again inside a given folder is
            // read once.
            List<string> files = paths.SelectMany(p => Directory.Exists(p) ? Directory.GetFiles(p, "*", SearchOption.AllDirectories) : new[] { p })
                .Select(Path.GetFullPath).Where(f => loaded.Add(f)).ToList();

            for (int i = 0; i < files.Count; i++)
            {
                // Progress is reported before the file is read, with a 1-based position, e.g. (10,
                // 1, path) for the first of ten files. A null progress is allowed.
                progress?.Invoke(files.Count, i + 1, files[i]);
                DicomInfo info = ReadDicomInfo(files[i]);
                // Files that ReadDicomInfo cannot open are skipped without a message but still
                // count in the progress.
                if (info != null)
                {
                    AddImage(patients, info);
                }
            }

            // Every patient, old and new, is sorted and recounted here, so entries from earlier
            // calls stay consistent with the new images. studies lists Study UIDs in the order
            // first seen across all patients, which fixes each study's colour index.
            var studies = new List<string>();
            foreach (DicomFileDto patient in patients)
            {
                // Series sort by date. A series with neither a series date nor a study date has a
                // null key, which OrderBy puts first.
                patient.SeriesDataList = patient.SeriesDataList.OrderBy(s => s.SeriesDateTime).ToList();
                foreach (DicomFileDto series in patient.SeriesDataList)
                {
                    series.SeriesDicomList = series.SeriesDicomList.OrderBy(x => x.InstanceNumber).ToList();
                    // After sorting, the image with the lowest InstanceNumber stands for the
                    // series. Index 0 always exists, because AddImage creates a series only while
                    // adding an image to it.
                    series.DicomInfo = series.SeriesDicomList[0];
                    series.Path = series.DicomInfo.Path;
                    series.SopInstanceUid = series.DicomInfo.SopInstanceUid;
                    series.Count = series.SeriesDicomList.Count;
                    series.ImageCount = series.Count;
                    series.SeriesOrImageCount = series.Count.ToString();
                    if (!studies.Contains(series.DicomInfo.StudyInstanceUid))
                    {
                        studies.Add(series.DicomInfo.StudyInstanceUid);
                    }
                    // Colours cycle by study: the seventh distinct study reuses the first colour,
                    // since 6 % 6 is 0.
                    series.StudyColor = StudyColors[studies.IndexOf(series.DicomInfo.StudyInstanceUid) % StudyColors.Length];
                }
                patient.Count = patient.SeriesDataList.Count;
                patient.SeriesOrImageCount = patient.Count.ToString();
                // The patient row shows the fields of its earliest series' first image.
                patient.DicomInfo = patient.SeriesDataList[0].DicomInfo;
                // Makes one tooltip entry per study. A null date formats as empty and Trim removes
                // the leftover space. The series descriptions are joined with commas, e.g. "CT,
                // PET".
                patient.PatientTooltip = patient.SeriesDataList.GroupBy(s => s.DicomInfo.StudyInstanceUid).Select(g => new StudyTooltipDto
                {
                    StudyTitle = string.Format("{0:yyyy-MM-dd} {1}", g.First().StudyDateTime, g.First().DicomInfo.StudyDescription).Trim(),
                    StudySeriesCount = g.Count(),
                    StudySeriesDescription = string.Join(", ", g.Select(s => s.SeriesDescription))
                }).ToList();
            }
        }

        private static void AddImage(List<DicomFileDto> patients, DicomInfo info)
        {
            // Patients match on both ID and name, so the same ID with a differently spelled name
            // gives a second patient.
            DicomFileDto patient = patients.FirstOrDefault(p => p.PatientId == info.PatientId && p.PatientName == info.PatientName);
            if (patient == null)
            {
                patient = NewEntry(info);
                // Patient rows are never selectable; for series rows it depends on the modality.
                patient.CanSelected = false;
                patients.Add(patient);
            }
            // A series is looked up only within this patient, by Series Instance UID.
            DicomFileDto series = patient.SeriesDataList.FirstOrDefault(s => s.SeriesInstanceUid == info.SeriesInstanceUid);
            if (series == null)
            {
                series = NewEntry(info);
                series.SeriesInstanceUid = info.SeriesInstanceUid;
                series.SeriesDescription = info.SeriesDescription;
                series.Modality = info.Modality;
                Modality modality;
                // A missing modality, or one the enum lacks, falls back to CR; only CT and PT
                // series can be selected.
                series.ModalityType = Enum.TryParse(info.Modality, out modality) ? modality : Modality.CR;
                series.CanSelected = series.ModalityType == Modality.CT || series.ModalityType == Modality.PT;
                patient.SeriesDataList.Add(series);
            }
            series.SeriesDicomList.Add(info);
        }

        /// <summary>
        /// Serves both patient and series entries. StudyTime gets MinValue when there is no study
        /// date. SeriesDateTime falls back to the study date, so a series without its own date
        /// sorts by its study.
        /// </summary>
        private static DicomFileDto NewEntry(DicomInfo info)
        {
            return new DicomFileDto
            {
                PatientName = info.PatientName,
                PatientId = info.PatientId,
                Sex = info.PatientSex,
                PatientAge = info.PatientAge,
                PatientBirthday = info.PatientBirthDate,
                StudyDateTime = info.StudyDate,
                StudyTime = info.StudyDate ?? DateTime.MinValue,
                SeriesDateTime = info.SeriesDate ?? info.StudyDate
            };
        }

        /// <summary>
        /// Copies each file into the folder as "SOPInstanceUID.dcm" with the patient's name and ID
        /// replaced and the birth date emptied, and returns the number of files written. Files that
        /// are not DICOM are skipped.
        /// </summary>
        public int ExportAnonymous(IEnumerable<string> files, string folder, string patientName, string patientId)
        {
            // The folder is created before any file is read, even if no file ends up written.
            Directory.CreateDirectory(folder);
            int count = 0;
            foreach (string path in files)
            {
                DicomFile file;
                try
                {
                    // Only a DicomFileException skips a file; any other failure, such as a missing
                    // path, ends the loop and reaches the caller.
                    file = DicomFile.Open(path);
                }
                catch (DicomFileException)
                {
                    continue;
                }
                // AddOrUpdate sets these tags whether or not the file had them; the birth date
                // element stays but has no value.
                file.Dataset.AddOrUpdate(DicomTag.PatientName, patientName);
                file.Dataset.AddOrUpdate(DicomTag.PatientID, patientId);
                file.Dataset.AddOrUpdate(DicomTag.PatientBirthDate, "");
                // Copies are named by SOP Instance UID, or by the source file's name when that is
                // null. Two sources with the same UID write the same target, so the later copy
                // replaces the earlier.
                string name = file.Dataset.GetString(DicomTag.SOPInstanceUID) ?? Path.GetFileNameWithoutExtension(path);
                file.Save(Path.Combine(folder, name + ".dcm"));
                count++;
            }
            return count;
        }
    }
}
