/*
 * Builds DICOM Part 10 files byte by byte for tests, each holding one small 16-bit signed image.
 * Write assembles the dataset elements in ascending tag order, then writes the preamble, the file
 * meta group and the dataset to disk. Text pads values to even length, Element adds a header, and
 * Header picks the implicit or explicit layout. The meta group is always explicit VR, whichever
 * encoding the dataset uses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace DicomViewer.Tests
{
    /// <summary>
    /// Writes small Part 10 files for the tests, in explicit or implicit VR little endian.
    /// </summary>
    internal static class TestFiles
    {
        public static string NewFolder()
        {
            // A fresh GUID subfolder per call keeps test runs apart; nothing here deletes it.
            string folder = Path.Combine(Path.GetTempPath(), "dicomviewer-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// One 16-bit signed image; rescale slope 1 and the given intercept. With a sequence, a
        /// Referenced Image Sequence of undefined length holds one item that names refUid.
        /// </summary>
        public static void Write(string path, bool explicitVr, string patient, string series, int instance, short[] pixels, int rows, int columns,
            double intercept = 0, string modality = "CT", string refUid = null)
        {
            // Elements are added in ascending tag order, so the optional sequence (0008,1140) must
            // come after (0008,103E) and before the (0010,xxxx) elements.
            var data = new List<byte[]>
            {
                Text(0x0008, 0x0018, "UI", series + "." + instance, explicitVr),
                Text(0x0008, 0x0060, "CS", modality, explicitVr),
                Text(0x0008, 0x103E, "LO", "Series " + series, explicitVr),
            };
            if (refUid != null)
            {
                byte[] item = Text(0x0008, 0x1155, "UI", refUid, explicitVr);
                // The item also has undefined length, so it ends with an item delimiter (E00D) and
                // then a sequence delimiter (E0DD), both of length zero.
                data.Add(Header(0x0008, 0x1140, "SQ", 0xFFFFFFFF, explicitVr)
                    .Concat(Delimiter(0xE000, 0xFFFFFFFF)).Concat(item).Concat(Delimiter(0xE00D, 0)).Concat(Delimiter(0xE0DD, 0)).ToArray());
            }
            data.Add(Text(0x0010, 0x0010, "PN", patient, explicitVr));
            data.Add(Text(0x0010, 0x0020, "LO", patient + "-ID", explicitVr));
            data.Add(Text(0x0010, 0x0030, "DA", "19700101", explicitVr));
            // The fixed study UID puts every written file in the same study.
            data.Add(Text(0x0020, 0x000D, "UI", "1.2.3", explicitVr));
            data.Add(Text(0x0020, 0x000E, "UI", series, explicitVr));
            data.Add(Text(0x0020, 0x0013, "IS", instance.ToString(), explicitVr));
            data.Add(Element(0x0028, 0x0010, "US", BitConverter.GetBytes((ushort)rows), explicitVr));
            data.Add(Element(0x0028, 0x0011, "US", BitConverter.GetBytes((ushort)columns), explicitVr));
            data.Add(Element(0x0028, 0x0100, "US", BitConverter.GetBytes((ushort)16), explicitVr));
            // Pixel Representation 1 marks the samples as signed, matching the short values.
            data.Add(Element(0x0028, 0x0103, "US", BitConverter.GetBytes((ushort)1), explicitVr));
            data.Add(Text(0x0028, 0x1052, "DS", intercept.ToString(System.Globalization.CultureInfo.InvariantCulture), explicitVr));
            data.Add(Text(0x0028, 0x1053, "DS", "1", explicitVr));
            // BitConverter writes each short in host byte order, so a 2x2 image gives an 8-byte OW
            // value.
            data.Add(Element(0x7FE0, 0x0010, "OW", pixels.SelectMany(BitConverter.GetBytes).ToArray(), explicitVr));

            // The transfer syntax UID tells a reader which dataset encoding follows, explicit or
            // implicit VR little endian.
            byte[] meta = Element(0x0002, 0x0001, "OB", new byte[] { 0, 1 }, true)
                .Concat(Text(0x0002, 0x0010, "UI", explicitVr ? "1.2.840.10008.1.2.1" : "1.2.840.10008.1.2", true)).ToArray();
            using (var stream = File.Create(path))
            {
                // A 128-byte zero preamble followed by "DICM" marks the Part 10 format.
                stream.Write(new byte[128], 0, 128);
                Write(stream, Encoding.ASCII.GetBytes("DICM"));
                // The group length counts only the meta bytes after this element.
                Write(stream, Element(0x0002, 0x0000, "UL", BitConverter.GetBytes((uint)meta.Length), true));
                Write(stream, meta);
                data.ForEach(d => Write(stream, d));
            }
        }

        private static void Write(Stream stream, byte[] bytes)
        {
            stream.Write(bytes, 0, bytes.Length);
        }

        private static byte[] Text(ushort group, ushort element, string vr, string value, bool explicitVr)
        {
            // Values must have even length: UI is padded with a NUL and other VRs with a space, so
            // "1.2.3" becomes 6 bytes.
            byte[] bytes = Encoding.ASCII.GetBytes(value.Length % 2 == 1 ? value + (vr == "UI" ? "\0" : " ") : value);
            return Element(group, element, vr, bytes, explicitVr);
        }

        private static byte[] Element(ushort group, ushort element, string vr, byte[] value, bool explicitVr)
        {
            return Header(group, element, vr, (uint)value.Length, explicitVr).Concat(value).ToArray();
        }

        /// <summary>
        /// Both parts of the tag are written as little-endian ushorts.
        /// </summary>
        private static byte[] Header(ushort group, ushort element, string vr, uint length, bool explicitVr)
        {
            var bytes = new List<byte>();
            bytes.AddRange(BitConverter.GetBytes(group));
            bytes.AddRange(BitConverter.GetBytes(element));
            if (!explicitVr)
            {
                // Implicit VR has no VR field, only a 32-bit length.
                bytes.AddRange(BitConverter.GetBytes(length));
                return bytes.ToArray();
            }
            bytes.AddRange(Encoding.ASCII.GetBytes(vr));
            // These VRs take two reserved zero bytes and a 32-bit length; other VRs take a 16-bit
            // length.
            if (vr == "OB" || vr == "OW" || vr == "SQ")
            {
                bytes.AddRange(new byte[2]);
                bytes.AddRange(BitConverter.GetBytes(length));
            }
            else
            {
                bytes.AddRange(BitConverter.GetBytes((ushort)length));
            }
            return bytes.ToArray();
        }

        private static byte[] Delimiter(ushort element, uint length)
        {
            // Delimiters use group FFFE and never carry a VR, even in explicit VR.
            return BitConverter.GetBytes((ushort)0xFFFE).Concat(BitConverter.GetBytes(element)).Concat(BitConverter.GetBytes(length)).ToArray();
        }
    }
}
