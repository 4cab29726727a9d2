/*
 * Enumerations for viewer colors, opacity scaling, overlay placement and overlay text, selection
 * kinds and window setting presets. Most of them carry XmlEnum names, which set the exact text
 * that XmlSerializer reads and writes. Members can therefore be renamed without changing stored
 * XML, as long as their Name stays the same.
 */
using System.Xml.Serialization;

namespace DicomViewer.Infrastructure
{
    public enum Color
    {
        /// <summary>
        /// The XmlEnum Name is the exact text written and accepted during XML serialization;
        /// changing it stops values saved under the old text from deserializing.
        /// </summary>
        [XmlEnum(Name = "Blue")]
        Blue,

        [XmlEnum(Name = "Green")]
        Green,

        [XmlEnum(Name = "Red")]
        Red,
    }

    public enum OpacityMode
    {
        [XmlEnum(Name = "Linear")]
        Linear,

        [XmlEnum(Name = "Log")]
        Log,
    }

    public enum OverlayAlignment
    {
        [XmlEnum(Name = "LeftTop")]
        LeftTop,
        
        [XmlEnum(Name = "Top")]
        Top,
        
        [XmlEnum(Name = "RightTop")]
        RightTop,
        
        [XmlEnum(Name = "Right")]
        Right,
        
        [XmlEnum(Name = "RightBottom")]
        RightBottom,
        
        [XmlEnum(Name = "Bottom")]
        Bottom,
        
        [XmlEnum(Name = "LeftBottom")]
        LeftBottom,
        
        [XmlEnum(Name = "Left")]
        Left,        
    }

    public enum OverlayTextInterMode
    {
        [XmlEnum(Name = "WW")]
        WW,

        [XmlEnum(Name = "WL")]
        WL,

        [XmlEnum(Name = "ViewerMode")]
        ViewerMode,

        [XmlEnum(Name = "SliceNumber")]
        SliceNumber,

        [XmlEnum(Name = "SlicePosition")]
        SlicePosition,

        /// <summary>
        /// This member is serialized as OrientationTop rather than by its member name, and the next
        /// three members follow the same pattern, so XML files use the shorter names.
        /// </summary>
        [XmlEnum(Name = "OrientationTop")]
        OrientationCharTop,

        [XmlEnum(Name = "OrientationRight")]
        OrientationCharRight,

        [XmlEnum(Name = "OrientationBottom")]
        OrientationCharBottom,

        [XmlEnum(Name = "OrientationLeft")]
        OrientationCharLeft,

        [XmlEnum(Name = "Thickness")]
        Thickness,

        [XmlEnum(Name = "CursorValue")]
        CursorValue,

        [XmlEnum(Name = "DynamicPETImageTime")]
        DynamicPETImageTime,

        [XmlEnum(Name = "PETPixelValue")]
        PETPixelValue,

        [XmlEnum(Name = "SeriesIndex")]
        SeriesIndex,

        [XmlEnum(Name = "MA")]
        MA,

        [XmlEnum(Name = "KVP")]
        KVP,

        [XmlEnum(Name = "Age")]
        Age,

        [XmlEnum(Name = "ZoomRatio")]
        ZoomRatio,

        [XmlEnum(Name = "ModeEnd")]
        ModeEnd
    }

    public enum OverlayTextSource
    {
        [XmlEnum(Name = "DicomTag")]
        DicomTag,

        /// <summary>
        /// UserDefined is stored in XML as Customized, so any code that matches on serialized text
        /// must use that name.
        /// </summary>
        [XmlEnum(Name = "Customized")]
        UserDefined
    }

    /// <summary>
    /// This enum has no XmlEnum attributes, so XmlSerializer would write plain member names, and
    /// renaming a member changes that text.
    /// </summary>
    public enum SelectType
    {
        WWWL,
        MPR,
        PetDose,
        Opacity
    }

    public enum WindowSettingType
    {
        [XmlEnum(Name = "CT")]
        CT,

        [XmlEnum(Name = "PET")]
        PET,

        [XmlEnum(Name = "PETCT")]
        PETCT
    }
}
