// Stand-in for UnityEngine.ImageConversion (Unity engine), written from the game's calls.
using System;

namespace UnityEngine
{
    public static class ImageConversion
    {
        // Keeps the bytes and takes the size from a PNG or JPEG header when there is one.
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            if (tex == null)
            {
                throw new ArgumentNullException(nameof(tex));
            }
            if (data == null || data.Length == 0)
            {
                return false;
            }
            // Unity decodes the image into the texture's pixels; here only a copy of the bytes is
            // kept, for EncodeToPNG to return.
            tex.encodedData = (byte[])data.Clone();
            if (TryReadPngSize(data, out int width, out int height) || TryReadJpegSize(data, out width, out height))
            {
                tex.width = width;
                tex.height = height;
            }
            // Any non-empty data counts as loaded here, even when it is neither PNG nor JPEG and
            // the size stays as it was; Unity returns false for data it cannot decode.
            return true;
        }

        // The bytes given to LoadImage, or else a PNG holding only the texture's size.
        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            if (tex == null)
            {
                throw new ArgumentNullException(nameof(tex));
            }
            if (tex.encodedData != null)
            {
                return (byte[])tex.encodedData.Clone();
            }
            // Unity encodes the texture's pixels, but this PNG has only an IHDR and an IEND chunk
            // and no image data, so no pixels can be read from it.
            byte[] header = new byte[13];
            WriteBigEndian(header, 0, tex.width);
            WriteBigEndian(header, 4, tex.height);
            header[8] = 8;
            header[9] = 6;
            byte[] signature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
            byte[] ihdr = Chunk("IHDR", header);
            byte[] iend = Chunk("IEND", new byte[0]);
            byte[] png = new byte[signature.Length + ihdr.Length + iend.Length];
            signature.CopyTo(png, 0);
            ihdr.CopyTo(png, signature.Length);
            iend.CopyTo(png, signature.Length + ihdr.Length);
            return png;
        }

        private static byte[] Chunk(string type, byte[] data)
        {
            byte[] chunk = new byte[12 + data.Length];
            WriteBigEndian(chunk, 0, data.Length);
            for (int i = 0; i < 4; i++)
            {
                chunk[4 + i] = (byte)type[i];
            }
            data.CopyTo(chunk, 8);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 8 + data.Length; i++)
            {
                crc ^= chunk[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
                }
            }
            WriteBigEndian(chunk, 8 + data.Length, (int)~crc);
            return chunk;
        }

        private static void WriteBigEndian(byte[] data, int offset, int value)
        {
            data[offset] = (byte)(value >> 24);
            data[offset + 1] = (byte)(value >> 16);
            data[offset + 2] = (byte)(value >> 8);
            data[offset + 3] = (byte)value;
        }

        private static bool TryReadPngSize(byte[] data, out int width, out int height)
        {
            width = 0;
            height = 0;
            byte[] signature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
            if (data.Length < 24)
            {
                return false;
            }
            for (int i = 0; i < signature.Length; i++)
            {
                if (data[i] != signature[i])
                {
                    return false;
                }
            }
            width = ReadBigEndian(data, 16);
            height = ReadBigEndian(data, 20);
            return true;
        }

        private static bool TryReadJpegSize(byte[] data, out int width, out int height)
        {
            width = 0;
            height = 0;
            if (data.Length < 4 || data[0] != 0xFF || data[1] != 0xD8)
            {
                return false;
            }
            int index = 2;
            while (index + 9 < data.Length)
            {
                if (data[index] != 0xFF)
                {
                    index++;
                    continue;
                }
                byte marker = data[index + 1];
                int length = (data[index + 2] << 8) | data[index + 3];
                bool startOfFrame = marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC;
                if (startOfFrame)
                {
                    height = (data[index + 5] << 8) | data[index + 6];
                    width = (data[index + 7] << 8) | data[index + 8];
                    return true;
                }
                index += 2 + length;
            }
            return false;
        }

        private static int ReadBigEndian(byte[] data, int offset)
        {
            return (data[offset] << 24) | (data[offset + 1] << 16) | (data[offset + 2] << 8) | data[offset + 3];
        }
    }
}
