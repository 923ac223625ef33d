// Stand-in for AndroidX ExifInterface: reads the orientation and the GPS position from the Exif block
// of a JPEG file.
using System;
using System.Collections.Generic;
using System.IO;

namespace AndroidX.ExifInterface.Media
{
    public class ExifInterface : Java.Lang.Object
    {
        public const string TagOrientation = "Orientation";
        public const int OrientationNormal = 1;

        private const int OrientationTag = 0x0112;
        private const int GpsIfdTag = 0x8825;

        private readonly Dictionary<int, object> ifd0 = new Dictionary<int, object>();
        private readonly Dictionary<int, object> gps = new Dictionary<int, object>();

        public ExifInterface(Java.IO.FileDescriptor fileDescriptor)
        {
            using var stream = new FileStream(fileDescriptor.FilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            Read(stream);
        }

        public int GetAttributeInt(string tag, int defaultValue)
        {
            // Any tag but the orientation gives defaultValue in this stub, unlike AndroidX
            // ExifInterface, which returns the integer value of any tag it has read.
            if (tag == TagOrientation && ifd0.TryGetValue(OrientationTag, out var v) && v is long[] n && n.Length > 0)
            {
                return (int)n[0];
            }
            return defaultValue;
        }

        /// <summary>Latitude and longitude in degrees (south and west negative), or null without a GPS position.</summary>
        public double[] GetLatLong()
        {
            if (gps.TryGetValue(2, out var lat) && gps.TryGetValue(4, out var lon) && lat is double[] la && lon is double[] lo && la.Length == 3 && lo.Length == 3)
            {
                double latitude = la[0] + la[1] / 60 + la[2] / 3600;
                double longitude = lo[0] + lo[1] / 60 + lo[2] / 3600;
                if (gps.TryGetValue(1, out var ns) && ns as string == "S")
                {
                    latitude = -latitude;
                }
                if (gps.TryGetValue(3, out var ew) && ew as string == "W")
                {
                    longitude = -longitude;
                }
                return new[] { latitude, longitude };
            }
            return null;
        }

        /// <summary>Finds the APP1 Exif segment of a JPEG and reads IFD0 and the GPS IFD.</summary>
        private void Read(Stream stream)
        {
            var reader = new BinaryReader(stream);
            // Only a JPEG is parsed here, so any other file leaves both tables empty: the
            // orientation comes back as the default and GetLatLong as null. AndroidX ExifInterface
            // also reads Exif data from formats such as PNG, WebP and HEIF.
            if (stream.Length < 4 || reader.ReadByte() != 0xFF || reader.ReadByte() != 0xD8)
            {
                return;
            }
            while (stream.Position + 4 <= stream.Length)
            {
                if (reader.ReadByte() != 0xFF)
                {
                    return;
                }
                int marker = reader.ReadByte();
                if (marker == 0xD9 || marker == 0xDA)
                {
                    return;
                }
                int length = (reader.ReadByte() << 8) | reader.ReadByte();
                if (length < 2 || stream.Position + length - 2 > stream.Length)
                {
                    return;
                }
                var segment = reader.ReadBytes(length - 2);
                if (marker == 0xE1 && segment.Length > 14 && segment[0] == 'E' && segment[1] == 'x' && segment[2] == 'i' && segment[3] == 'f' && segment[4] == 0 && segment[5] == 0)
                {
                    ReadTiff(new ArraySegment<byte>(segment, 6, segment.Length - 6).ToArray());
                    return;
                }
            }
        }

        private void ReadTiff(byte[] tiff)
        {
            bool little = tiff[0] == 'I' && tiff[1] == 'I';
            if (!little && !(tiff[0] == 'M' && tiff[1] == 'M'))
            {
                return;
            }
            int U16(int at) => at + 2 > tiff.Length ? 0 : little ? tiff[at] | (tiff[at + 1] << 8) : (tiff[at] << 8) | tiff[at + 1];
            long U32(int at) => at + 4 > tiff.Length ? 0 : little
                ? (uint)(tiff[at] | (tiff[at + 1] << 8) | (tiff[at + 2] << 16) | (tiff[at + 3] << 24))
                : (uint)((tiff[at] << 24) | (tiff[at + 1] << 16) | (tiff[at + 2] << 8) | tiff[at + 3]);

            void ReadIfd(int offset, Dictionary<int, object> into)
            {
                if (offset <= 0 || offset + 2 > tiff.Length)
                {
                    return;
                }
                int count = U16(offset);
                for (int i = 0; i < count; i++)
                {
                    int entry = offset + 2 + i * 12;
                    if (entry + 12 > tiff.Length)
                    {
                        return;
                    }
                    int tag = U16(entry);
                    int type = U16(entry + 2);
                    int n = (int)U32(entry + 4);
                    int size = type switch { 1 or 2 or 7 => 1, 3 => 2, 4 => 4, 5 => 8, _ => 0 };
                    if (size == 0 || n < 0 || n > 1000)
                    {
                        continue;
                    }
                    int data = size * n <= 4 ? entry + 8 : (int)U32(entry + 8);
                    if (data < 0 || data + size * n > tiff.Length)
                    {
                        continue;
                    }
                    switch (type)
                    {
                        case 2:
                            into[tag] = System.Text.Encoding.ASCII.GetString(tiff, data, n).TrimEnd('\0');
                            break;
                        case 5:
                            var rationals = new double[n];
                            for (int k = 0; k < n; k++)
                            {
                                long den = U32(data + k * 8 + 4);
                                rationals[k] = den == 0 ? 0 : (double)U32(data + k * 8) / den;
                            }
                            into[tag] = rationals;
                            break;
                        default:
                            var values = new long[n];
                            for (int k = 0; k < n; k++)
                            {
                                values[k] = size == 1 ? tiff[data + k] : size == 2 ? U16(data + k * 2) : U32(data + k * 4);
                            }
                            into[tag] = values;
                            break;
                    }
                }
            }

            ReadIfd((int)U32(4), ifd0);
            if (ifd0.TryGetValue(GpsIfdTag, out var g) && g is long[] gpsOffset && gpsOffset.Length > 0)
            {
                ReadIfd((int)gpsOffset[0], gps);
            }
        }
    }
}
