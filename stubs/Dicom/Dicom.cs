// Stand-in for the outside DICOM library (stubs/Dicom), written from the program's callers: it opens
// a Part 10 file (explicit or implicit VR little endian, defined and undefined lengths, nested
// sequences, uncompressed pixel data kept as bytes), reads elements as text or numbers, adds or
// replaces an element and saves the file in the transfer syntax it was read in. Its dictionary
// holds only the tags the program shows or uses; others show as unknown.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Dicom
{
    public class DicomFileException : Exception
    {
        public DicomFileException(string message) : base(message)
        {
        }
    }

    public sealed class DicomTag : IComparable<DicomTag>
    {
        public DicomTag(ushort group, ushort element)
        {
            Group = group;
            Element = element;
        }

        public ushort Group { get; }

        public ushort Element { get; }

        internal uint Key => ((uint)Group << 16) | Element;

        /// <summary>
        /// The dictionary name, or "Unknown" for a tag the dictionary does not hold.
        /// </summary>
        public string Name => DicomDictionary.Find(this)?.Name ?? "Unknown";

        public override string ToString() => string.Format("({0:X4},{1:X4})", Group, Element);

        public override bool Equals(object obj) => obj is DicomTag other && other.Key == Key;

        public override int GetHashCode() => (int)Key;

        public int CompareTo(DicomTag other) => Key.CompareTo(other.Key);

        public static readonly DicomTag TransferSyntaxUID = new DicomTag(0x0002, 0x0010);
        public static readonly DicomTag SpecificCharacterSet = new DicomTag(0x0008, 0x0005);
        public static readonly DicomTag SOPInstanceUID = new DicomTag(0x0008, 0x0018);
        public static readonly DicomTag StudyDate = new DicomTag(0x0008, 0x0020);
        public static readonly DicomTag SeriesDate = new DicomTag(0x0008, 0x0021);
        public static readonly DicomTag StudyTime = new DicomTag(0x0008, 0x0030);
        public static readonly DicomTag SeriesTime = new DicomTag(0x0008, 0x0031);
        public static readonly DicomTag Modality = new DicomTag(0x0008, 0x0060);
        public static readonly DicomTag StudyDescription = new DicomTag(0x0008, 0x1030);
        public static readonly DicomTag SeriesDescription = new DicomTag(0x0008, 0x103E);
        public static readonly DicomTag PatientName = new DicomTag(0x0010, 0x0010);
        public static readonly DicomTag PatientID = new DicomTag(0x0010, 0x0020);
        public static readonly DicomTag PatientBirthDate = new DicomTag(0x0010, 0x0030);
        public static readonly DicomTag PatientSex = new DicomTag(0x0010, 0x0040);
        public static readonly DicomTag PatientAge = new DicomTag(0x0010, 0x1010);
        public static readonly DicomTag StudyInstanceUID = new DicomTag(0x0020, 0x000D);
        public static readonly DicomTag SeriesInstanceUID = new DicomTag(0x0020, 0x000E);
        public static readonly DicomTag InstanceNumber = new DicomTag(0x0020, 0x0013);
        public static readonly DicomTag NumberOfFrames = new DicomTag(0x0028, 0x0008);
        public static readonly DicomTag Rows = new DicomTag(0x0028, 0x0010);
        public static readonly DicomTag Columns = new DicomTag(0x0028, 0x0011);
        public static readonly DicomTag BitsAllocated = new DicomTag(0x0028, 0x0100);
        public static readonly DicomTag PixelRepresentation = new DicomTag(0x0028, 0x0103);
        public static readonly DicomTag WindowCenter = new DicomTag(0x0028, 0x1050);
        public static readonly DicomTag WindowWidth = new DicomTag(0x0028, 0x1051);
        public static readonly DicomTag RescaleIntercept = new DicomTag(0x0028, 0x1052);
        public static readonly DicomTag RescaleSlope = new DicomTag(0x0028, 0x1053);
        public static readonly DicomTag PixelData = new DicomTag(0x7FE0, 0x0010);
    }

    public class DicomDictionaryEntry
    {
        public DicomDictionaryEntry(string name, string vr)
        {
            Name = name;
            ValueRepresentation = vr;
        }

        public string Name { get; }

        public string ValueRepresentation { get; }
    }

    public static class DicomDictionary
    {
        private static readonly Dictionary<uint, DicomDictionaryEntry> entries = new Dictionary<uint, DicomDictionaryEntry>();

        static DicomDictionary()
        {
            string[] lines =
            {
                "00020000 UL File Meta Information Group Length", "00020001 OB File Meta Information Version",
                "00020002 UI Media Storage SOP Class UID", "00020003 UI Media Storage SOP Instance UID",
                "00020010 UI Transfer Syntax UID", "00020012 UI Implementation Class UID",
                "00080005 CS Specific Character Set", "00080008 CS Image Type", "00080016 UI SOP Class UID",
                "00080018 UI SOP Instance UID", "00080020 DA Study Date", "00080021 DA Series Date",
                "00080030 TM Study Time", "00080031 TM Series Time", "00080050 SH Accession Number",
                "00080060 CS Modality", "00080070 LO Manufacturer", "00080080 LO Institution Name",
                "00081030 LO Study Description", "0008103E LO Series Description",
                "00081140 SQ Referenced Image Sequence", "00081150 UI Referenced SOP Class UID",
                "00081155 UI Referenced SOP Instance UID", "00100010 PN Patient's Name", "00100020 LO Patient ID",
                "00100030 DA Patient's Birth Date", "00100040 CS Patient's Sex", "00101010 AS Patient's Age",
                "00180050 DS Slice Thickness", "0020000D UI Study Instance UID", "0020000E UI Series Instance UID",
                "00200010 SH Study ID", "00200011 IS Series Number", "00200013 IS Instance Number",
                "00200032 DS Image Position (Patient)", "00200037 DS Image Orientation (Patient)",
                "00280002 US Samples per Pixel", "00280004 CS Photometric Interpretation",
                "00280008 IS Number of Frames", "00280010 US Rows", "00280011 US Columns",
                "00280030 DS Pixel Spacing", "00280100 US Bits Allocated", "00280101 US Bits Stored",
                "00280102 US High Bit", "00280103 US Pixel Representation", "00281050 DS Window Center",
                "00281051 DS Window Width", "00281052 DS Rescale Intercept", "00281053 DS Rescale Slope",
                "00540016 SQ Radiopharmaceutical Information Sequence", "7FE00010 OW Pixel Data",
            };
            foreach (string line in lines)
            {
                entries[uint.Parse(line.Substring(0, 8), NumberStyles.HexNumber)] = new DicomDictionaryEntry(line.Substring(12), line.Substring(9, 2));
            }
        }

        public static DicomDictionaryEntry Find(DicomTag tag)
        {
            DicomDictionaryEntry entry;
            return entries.TryGetValue(tag.Key, out entry) ? entry : null;
        }
    }

    public abstract class DicomItem
    {
        protected DicomItem(DicomTag tag, string vr)
        {
            Tag = tag;
            ValueRepresentation = vr;
        }

        public DicomTag Tag { get; }

        public string ValueRepresentation { get; }
    }

    public class DicomElement : DicomItem
    {
        private static readonly string[] TextVRs = { "AE", "AS", "CS", "DA", "DS", "DT", "IS", "LO", "LT", "PN", "SH", "ST", "TM", "UC", "UI", "UR", "UT" };

        public DicomElement(DicomTag tag, string vr, byte[] buffer) : base(tag, vr)
        {
            Buffer = buffer;
        }

        public byte[] Buffer { get; }

        /// <summary>
        /// Text values as text, numbers as text (several values joined by '\'), and null for a
        /// binary value.
        /// </summary>
        public string GetString()
        {
            if (TextVRs.Contains(ValueRepresentation))
            {
                // Text is always decoded as UTF-8 in this stub, whatever Specific Character Set
                // says, whereas the real Dicom library decodes by that character set.
                return Encoding.UTF8.GetString(Buffer).TrimEnd(' ', '\0');
            }
            int size;
            Func<int, object> read;
            switch (ValueRepresentation)
            {
                case "US": size = 2; read = i => BitConverter.ToUInt16(Buffer, i); break;
                case "SS": size = 2; read = i => BitConverter.ToInt16(Buffer, i); break;
                case "UL": size = 4; read = i => BitConverter.ToUInt32(Buffer, i); break;
                case "SL": size = 4; read = i => BitConverter.ToInt32(Buffer, i); break;
                case "FL": size = 4; read = i => BitConverter.ToSingle(Buffer, i); break;
                case "FD": size = 8; read = i => BitConverter.ToDouble(Buffer, i); break;
                default: return null;
            }
            return string.Join("\\", Enumerable.Range(0, Buffer.Length / size)
                .Select(i => Convert.ToString(read(i * size), CultureInfo.InvariantCulture)));
        }
    }

    public class DicomSequence : DicomItem
    {
        public DicomSequence(DicomTag tag) : base(tag, "SQ")
        {
        }

        public List<DicomDataset> Items { get; } = new List<DicomDataset>();
    }

    /// <summary>
    /// The items of a data set, kept in tag order.
    /// </summary>
    public class DicomDataset : IEnumerable<DicomItem>
    {
        private readonly SortedDictionary<uint, DicomItem> items = new SortedDictionary<uint, DicomItem>();

        public void Add(DicomItem item)
        {
            // A second item with the same tag silently replaces the first in this stub, whereas
            // the real library's Add throws for a tag already present.
            items[item.Tag.Key] = item;
        }

        public bool Contains(DicomTag tag) => items.ContainsKey(tag.Key);

        public string GetString(DicomTag tag)
        {
            DicomItem item;
            // A missing tag gives null in this stub, whereas the real library's GetString throws.
            return items.TryGetValue(tag.Key, out item) ? (item as DicomElement)?.GetString() : null;
        }

        /// <summary>
        /// The first value of a numeric or number-string element, or defaultValue where the
        /// element is missing, empty or not a number.
        /// </summary>
        public double GetDouble(DicomTag tag, double defaultValue)
        {
            double value;
            string text = GetString(tag)?.Split('\\')[0].Trim();
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        public byte[] GetBytes(DicomTag tag)
        {
            DicomItem item;
            return items.TryGetValue(tag.Key, out item) ? (item as DicomElement)?.Buffer : null;
        }

        /// <summary>
        /// Adds a text element or replaces the one with the same tag; the value representation
        /// comes from the element it replaces, else from the dictionary.
        /// </summary>
        public void AddOrUpdate(DicomTag tag, string value)
        {
            DicomItem old;
            string vr = items.TryGetValue(tag.Key, out old) ? old.ValueRepresentation : DicomDictionary.Find(tag)?.ValueRepresentation ?? "LO";
            // The value is encoded as UTF-8 regardless of the data set's character set, unlike the
            // real library, which encodes with that character set.
            byte[] bytes = Encoding.UTF8.GetBytes(value ?? "");
            if (bytes.Length % 2 == 1)
            {
                Array.Resize(ref bytes, bytes.Length + 1);
                bytes[bytes.Length - 1] = vr == "UI" ? (byte)0 : (byte)' ';
            }
            Add(new DicomElement(tag, vr, bytes));
        }

        public IEnumerator<DicomItem> GetEnumerator() => items.Values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class DicomFile
    {
        public const string ImplicitVRLittleEndian = "1.2.840.10008.1.2";
        public const string ExplicitVRLittleEndian = "1.2.840.10008.1.2.1";

        private static readonly string[] LongVRs = { "OB", "OD", "OF", "OL", "OV", "OW", "SQ", "SV", "UC", "UN", "UR", "UT", "UV" };

        private const uint UndefinedLength = 0xFFFFFFFF;

        public DicomDataset FileMetaInfo { get; } = new DicomDataset();

        public DicomDataset Dataset { get; } = new DicomDataset();

        private bool Implicit => FileMetaInfo.GetString(DicomTag.TransferSyntaxUID) == ImplicitVRLittleEndian;

        /// <summary>
        /// Opens a Part 10 file; a file without the "DICM" prefix, a big-endian or deflated
        /// transfer syntax, compressed pixel data or a cut-off file is refused with a
        /// DicomFileException.
        /// </summary>
        public static DicomFile Open(string path)
        {
            using (var reader = new BinaryReader(File.OpenRead(path)))
            {
                if (reader.BaseStream.Length < 132)
                {
                    throw new DicomFileException("Not a DICOM file: " + path);
                }
                reader.BaseStream.Position = 128;
                if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "DICM")
                {
                    throw new DicomFileException("Not a DICOM file: " + path);
                }
                var file = new DicomFile();
                try
                {
                    while (reader.BaseStream.Position + 4 <= reader.BaseStream.Length && PeekGroup(reader) == 0x0002)
                    {
                        file.FileMetaInfo.Add(ReadItem(reader, false));
                    }
                    string syntax = file.FileMetaInfo.GetString(DicomTag.TransferSyntaxUID);
                    // Only explicit VR big endian and deflated syntaxes are refused by name in
                    // this stub; the real library reads both.
                    if (syntax == "1.2.840.10008.1.2.2" || syntax == "1.2.840.10008.1.2.1.99")
                    {
                        throw new DicomFileException("Transfer syntax not supported: " + syntax);
                    }
                    ReadDataset(reader, file.Dataset, file.Implicit, reader.BaseStream.Length);
                }
                catch (EndOfStreamException)
                {
                    throw new DicomFileException("The DICOM file ends early: " + path);
                }
                return file;
            }
        }

        private static ushort PeekGroup(BinaryReader reader)
        {
            ushort group = reader.ReadUInt16();
            reader.BaseStream.Position -= 2;
            return group;
        }

        private static void ReadDataset(BinaryReader reader, DicomDataset dataset, bool isImplicit, long end)
        {
            while (reader.BaseStream.Position < end)
            {
                DicomItem item = ReadItem(reader, isImplicit);
                if (item == null)
                {
                    return;
                }
                dataset.Add(item);
            }
        }

        /// <summary>
        /// Reads one element; null at an item delimiter, which ends an item of undefined length.
        /// </summary>
        private static DicomItem ReadItem(BinaryReader reader, bool isImplicit)
        {
            var tag = new DicomTag(reader.ReadUInt16(), reader.ReadUInt16());
            string vr;
            uint length;
            if (tag.Group == 0xFFFE)
            {
                length = reader.ReadUInt32();
                return null;
            }
            if (isImplicit)
            {
                // In implicit VR files, any tag outside this stub's small dictionary is read as
                // UN, whereas the real library's full dictionary supplies its actual VR.
                vr = DicomDictionary.Find(tag)?.ValueRepresentation ?? "UN";
                length = reader.ReadUInt32();
            }
            else
            {
                vr = Encoding.ASCII.GetString(reader.ReadBytes(2));
                if (LongVRs.Contains(vr))
                {
                    reader.ReadUInt16();
                    length = reader.ReadUInt32();
                }
                else
                {
                    length = reader.ReadUInt16();
                }
            }
            if (vr == "SQ" || (length == UndefinedLength && vr == "UN"))
            {
                return ReadSequence(reader, tag, length, isImplicit);
            }
            if (length == UndefinedLength)
            {
                // Encapsulated pixel data is refused in this stub, whereas the real library reads
                // it as fragments.
                throw new DicomFileException("Compressed pixel data is not supported");
            }
            byte[] buffer = reader.ReadBytes((int)length);
            if (buffer.Length < length)
            {
                throw new EndOfStreamException();
            }
            return new DicomElement(tag, vr, buffer);
        }

        private static DicomSequence ReadSequence(BinaryReader reader, DicomTag tag, uint length, bool isImplicit)
        {
            var sequence = new DicomSequence(tag);
            long end = length == UndefinedLength ? long.MaxValue : reader.BaseStream.Position + length;
            while (reader.BaseStream.Position < end)
            {
                ushort group = reader.ReadUInt16();
                ushort element = reader.ReadUInt16();
                uint itemLength = reader.ReadUInt32();
                if (group != 0xFFFE || element == 0xE0DD)
                {
                    break;
                }
                var item = new DicomDataset();
                ReadDataset(reader, item, isImplicit, itemLength == UndefinedLength ? long.MaxValue : reader.BaseStream.Position + itemLength);
                sequence.Items.Add(item);
            }
            return sequence;
        }

        /// <summary>
        /// Writes the file with a new group length, in the transfer syntax it was read in;
        /// sequences and their items are written with undefined lengths.
        /// </summary>
        public void Save(string path)
        {
            var meta = new MemoryStream();
            var metaWriter = new BinaryWriter(meta);
            foreach (DicomItem item in FileMetaInfo.Where(i => i.Tag.Element != 0x0000))
            {
                WriteItem(metaWriter, item, false);
            }
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write(new byte[128]);
                writer.Write(Encoding.ASCII.GetBytes("DICM"));
                WriteItem(writer, new DicomElement(new DicomTag(0x0002, 0x0000), "UL", BitConverter.GetBytes((uint)meta.Length)), false);
                writer.Write(meta.ToArray());
                foreach (DicomItem item in Dataset)
                {
                    WriteItem(writer, item, Implicit);
                }
            }
        }

        private static void WriteItem(BinaryWriter writer, DicomItem item, bool isImplicit)
        {
            writer.Write(item.Tag.Group);
            writer.Write(item.Tag.Element);
            var element = item as DicomElement;
            uint length = element != null ? (uint)element.Buffer.Length : UndefinedLength;
            if (isImplicit)
            {
                writer.Write(length);
            }
            else
            {
                writer.Write(Encoding.ASCII.GetBytes(item.ValueRepresentation));
                if (LongVRs.Contains(item.ValueRepresentation))
                {
                    writer.Write((ushort)0);
                    writer.Write(length);
                }
                else
                {
                    writer.Write((ushort)length);
                }
            }
            if (element != null)
            {
                writer.Write(element.Buffer);
                return;
            }
            foreach (DicomDataset dataset in ((DicomSequence)item).Items)
            {
                WriteDelimiter(writer, 0xE000, UndefinedLength);
                foreach (DicomItem child in dataset)
                {
                    WriteItem(writer, child, isImplicit);
                }
                WriteDelimiter(writer, 0xE00D, 0);
            }
            WriteDelimiter(writer, 0xE0DD, 0);
        }

        private static void WriteDelimiter(BinaryWriter writer, ushort element, uint length)
        {
            writer.Write((ushort)0xFFFE);
            writer.Write(element);
            writer.Write(length);
        }
    }
}
