/*
 * Defines the XmlSerializer model for the profile files and the ProfileManager that loads them.
 * Several root types share the element name Profiles, so the type asked of CommonXmlSerializer
 * decides how a file is read: WindowProfiles for the window/level file, ClutProfile for each
 * colour lookup file. XML names often differ from property names; for example, WL maps to
 * WindowCenter and WW to WindowWidth. DicomTag keeps group and element numbers as ushort but
 * writes them as 0x-prefixed hex strings.
 */
using DicomViewer.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace DicomViewer.Infrastructure
{
    /// <summary>
    /// Derived types inherit the UI name, serialized as a Name element rather than under the
    /// property name.
    /// </summary>
    public abstract class ProfileSettingBase
    {
        /// <summary>
        /// The name of setting displayed in UI.
        /// </summary>
        [XmlElement(ElementName="Name")]
        public string DisplayName { get; set; }
    }

    public class WindowSetting : ProfileSettingBase
    {
        /// <summary>
        /// Type is read from an attribute, while centre and width come from the child elements WL
        /// and WW.
        /// </summary>
        [XmlAttribute(AttributeName="Type")]
        public WindowSettingType Type { get; set; }

        [XmlElement(ElementName = "WL")]
        public double WindowCenter { get; set; }

        [XmlElement(ElementName = "WW")]
        public double WindowWidth { get; set; }
    }

    [XmlRoot(ElementName="Profiles")]
    public class WindowProfiles
    {
        /// <summary>
        /// The list starts empty rather than null, so a file without a Settings element yields an
        /// empty list.
        /// </summary>
        private List<WindowSetting> settings = new List<WindowSetting>();
        [XmlArray("Settings")]
        [XmlArrayItem("WindowSetting")]
        public List<WindowSetting> Settings
        {
            get { return this.settings; }
            set { this.settings = value; }
        }
    }

    public class DoseRange
    {
        /// <summary>
        /// Each range is one element whose display text and bounds are all attributes.
        /// </summary>
        [XmlAttribute(AttributeName="DisPlay")]
        public string DisPlay { get; set; }

        [XmlAttribute(AttributeName="Min")]
        public double Min { get; set; }

        [XmlAttribute(AttributeName="Max")]
        public double Max { get; set; }
    }

    /// <summary>
    /// Groups the ranges that apply to one unit, named by the UnitName attribute.
    /// </summary>
    public class DoseRangesWithUnit
    {
        [XmlAttribute(AttributeName = "UnitName")]
        public string UnitName { get; set; }

        List<DoseRange> doseRanges = new List<DoseRange>();
        [XmlArray("Ranges")]
        [XmlArrayItem("DoseRange")]
        public List<DoseRange> Ranges
        {
            get { return doseRanges; }
            set { doseRanges = value; }
        }
    }

    [XmlRoot(ElementName="Profiles")]
    public class PetDoseRangeProfiles
    {
        private List<DoseRangesWithUnit> rangesWithUnit = new List<DoseRangesWithUnit>();

        [XmlArray("RangesWithUnit")]
        [XmlArrayItem("DoseRangesWithUnit")]
        public List<DoseRangesWithUnit> RangesWithUnit
        {
            get { return rangesWithUnit; }
            set { rangesWithUnit = value; }
        }
    }

    public class OpacitySetting : ProfileSettingBase
    {
        [XmlElement(ElementName = "Opacity")]
        public OpacityMode Opacity { get; set; }
    }

    [XmlRoot(ElementName="Profiles")]
    public class OpacityProfiles
    {
        private List<OpacitySetting> settings = new List<OpacitySetting>();
        [XmlArray("Settings")]
        [XmlArrayItem("OpacitySetting")]
        public List<OpacitySetting> Settings
        {
            get { return this.settings; }
            set { this.settings = value; }
        }
    }

    /// <summary>
    /// One lookup entry: a colour under the Key element and integers written as integer items
    /// inside Mapping.
    /// </summary>
    public class ColorMapping
    {
        [XmlElement(ElementName="Key")]
        public Color Color { get; set; }

        private List<int> mapping = new List<int>();
        [XmlArray("Mapping")]
        [XmlArrayItem("integer")]
        public List<int> Mapping
        {
            get { return mapping; }
            set { mapping = value; }
        }
    }

    /// <summary>
    /// Each .clut file deserializes into one ClutProfile, whose Name element gives its display name
    /// and whose Settings hold its colour mappings.
    /// </summary>
    [XmlRoot(ElementName="Profiles")]
    public class ClutProfile : ProfileSettingBase
    {
        // @note Maximum number of color mapping(CLUT) profiles supported for the application. 
        const int maxClutProfileNum = 3;
        /// <summary>
        /// The constant only sets the list's starting capacity. List&lt;T&gt; still grows past
        /// three if a file holds more entries.
        /// </summary>
        private List<ColorMapping> settings = new List<ColorMapping>(maxClutProfileNum);
        [XmlArray("Settings")]
        [XmlArrayItem("ClutSetting")]
        public List<ColorMapping> Settings
        {
            get { return this.settings; }
            set { this.settings = value; }
        }
    }

    public class OverlayPosition
    {
        [XmlAttribute("Alignment")]
        public OverlayAlignment Alignment { get; set; }

        [XmlAttribute("Row")]
        public int Row { get; set; }

        [XmlAttribute("Column")]
        public int Column { get; set; }
    }

    public class DicomTag
    {
        [XmlIgnore]
        public ushort DicomGroupNum { get; set; }

        [XmlAttribute("Group")]
        public string HexDicomGroupNumString
        {
            get
            {
                // X4 pads to four upper-case hex digits, so group 16 is written as 0x0010.
                return string.Format(@"0x{0}", DicomGroupNum.ToString("X4"));
            }
            set
            {
                // Text that contains 0x loses its first two characters before parsing, and other
                // text is read as bare hex, so both 0x0028 and 0028 give 40. Values above FFFF
                // throw OverflowException, and non-hex text throws FormatException.
                DicomGroupNum = ushort.Parse((value.Contains("0x") ? value.Substring(2) : value),
                    System.Globalization.NumberStyles.HexNumber);
            }
        }

        [XmlIgnore]
        public ushort DicomElementNum { get; set; }
        [XmlAttribute("Element")]
        public string HexDicomElementNumString
        {
            get
            {
                return string.Format(@"0x{0}", DicomElementNum.ToString("X4"));
            }
            set
            {
                // Parsed the same way as the group number, e.g. 0x0010 gives 16.
                DicomElementNum = ushort.Parse((value.Contains("0x") ? value.Substring(2) : value),
                    System.Globalization.NumberStyles.HexNumber);
            }
        }
    }

    /// <summary>
    /// Source is an attribute, while Text and DicomTag are child elements that stay null after
    /// loading when absent.
    /// </summary>
    public class OverlayText
    {
        [XmlAttribute("TextSource")]
        public OverlayTextSource Source { get; set; }

        [XmlAttribute("Prefix")]
        public string Prefix { get; set; }

        [XmlAttribute("Suffix")]
        public string Suffix { get; set; }

        [XmlElement(ElementName = "Text")]
        public string Text { get; set; }

        [XmlElement(ElementName = "DicomTag")]
        public DicomTag DicomTag { get; set; }
    }

    public class OverlayColor
    {
        [XmlAttribute("Red")]
        public ushort Red { get; set; }

        [XmlAttribute("Green")]
        public ushort Green { get; set; }

        [XmlAttribute("Blue")]
        public ushort Blue { get; set; }
    }

    public class OverlayFont
    {
        [XmlAttribute("Size")]
        public ushort FontSize { get; set; }

        [XmlElement(ElementName = "Color")]
        public OverlayColor FontColor { get; set; }
    }

    public class OverlayInteraction
    {
        [XmlAttribute("Enabled")]
        public bool Interactive { get; set; }

        [XmlAttribute("Mode")]
        public OverlayTextInterMode InterMode { get; set; }
    }

    /// <summary>
    /// One overlay item, where ID is read from ItemID and InterRegion from Region. Nested objects
    /// stay null when their element is absent.
    /// </summary>
    public class OverlaySetting
    {
        [XmlElement(ElementName = "OverlayName")]
        public string OverlayName { get; set; }

        [XmlElement(ElementName = "ItemID")]
        public int ID { get; set; }

        [XmlElement(ElementName = "Position")]
        public OverlayPosition Position { get; set; }

        [XmlElement(ElementName = "OverlayText")]
        public OverlayText Text { get; set; }

        [XmlElement(ElementName = "Font")]
        public OverlayFont Font { get; set; }

        [XmlElement(ElementName = "Interaction")]
        public OverlayInteraction Interaction { get; set; }

        [XmlElement(ElementName="Region")]
        public int InterRegion { get; set; }
    }

    [XmlRoot(ElementName="Profiles")]
    public class OverlayProfile : ProfileSettingBase
    {
        /// <summary>
        /// Items are read from OverlayItemSetting elements inside Settings, and the profile's own
        /// name from Name.
        /// </summary>
        private List<OverlaySetting> settings = new List<OverlaySetting>();
        [XmlArray("Settings")]
        [XmlArrayItem("OverlayItemSetting")]
        public List<OverlaySetting> Settings
        {
            get { return this.settings; }
            set { this.settings = value; }
        }
    }

    /// <summary>
    /// Plain name/value pair with no XML mapping. Here it is only built by GetUnitValueList.
    /// </summary>
    public class UnitValue
    {
        public string Name { get; set; }
        public int Value { get; set; }
    }

    /// <summary>
    /// Manager to get all profiles from repository.
    /// </summary>
    public class ProfileManager
    {
        /// <summary>
        /// Both paths lie in the program's own folder, where the build copies Profiles, whatever
        /// the current directory is.
        /// </summary>
        public static readonly string WindowProfilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Profiles/WLWW.xml");
        /// <summary>
        /// Folder that GetClutProfiles scans for .clut files.
        /// </summary>
        public static readonly string ClutProfileFolderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Profiles/LookupTable");

        public static WindowProfiles GetWindowProfiles()
        {
            // Reads the whole window/level file on every call; the result is not cached.
            return CommonXmlSerializer.DeserializeFromFile<WindowProfiles>(WindowProfilePath);
        }

        public static List<UnitValue> GetUnitValueList()
        {
            // A new list is built on each call, so a caller's changes never reach later calls. The
            // Value numbers do not follow list order.
            return new List<UnitValue>()
            {
                new UnitValue { Name = "kBq/ml (uptake)", Value = 1 },
                new UnitValue { Name = "cm2/ml (SUVbsa)", Value = 5 },
                new UnitValue { Name = "g/ml (SUVbw)", Value = 3 },
                new UnitValue { Name = "g/ml* (SUL)", Value = 4 }
            };
        }

        public static IList<ClutProfile> GetClutProfiles()
        {
            DirectoryInfo clutFilesFolder = new DirectoryInfo(ClutProfileFolderPath);
            // A missing folder gives null, while an existing folder with no .clut files gives an
            // empty list, so callers must handle both.
            if (clutFilesFolder.Exists)
            {
                // Sorting by file name gives a fixed order, for example a.clut before b.clut. Each
                // file is deserialized only when ToList enumerates it.
                return clutFilesFolder.GetFiles("*.clut")
                    .OrderBy(fi => fi.Name)
                    .Select(fi => CommonXmlSerializer.DeserializeFromFile<ClutProfile>(fi.FullName))
                    .ToList();
            }
            return null;
        }
    }
}
