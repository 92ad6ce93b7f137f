// Stand-in for unity-webp (WebP image decoding into a Texture2D): not available here, so the game's scripts run on this plain version.
// Nothing is drawn here, so no pixels are decoded: a valid WebP header gives a blank texture of the image's size,
// and a blank asset's empty bytes (missing art) a blank texture of the stand-in's plain size.
using UnityEngine;

namespace WebP
{
    public enum Error
    {
        Success = 0,
        InvalidHeader = 1,
        InvalidParam = 2,
        DecodingError = 3,
        AllocError = 4,
    }

    public static class Texture2DExt
    {
        public static Texture2D CreateTexture2DFromWebP(byte[] lData, bool lMipmaps, bool lLinear, out Error lError)
        {
            int width, height;
            // no bytes: a blank asset, the placeholder of missing art, is a blank image of the stand-in's plain size
            if (lData != null && lData.Length == 0)
            {
                lError = Error.Success;
                return Engine.BlankImage("");
            }
            if (!GetSize(lData, out width, out height))
            {
                lError = Error.InvalidHeader;
                return null;
            }
            lError = Error.Success;
            return new Texture2D(width, height);
        }

        /// <summary>Reads the image size from a RIFF/WEBP header (lossy VP8, lossless VP8L or extended VP8X).</summary>
        public static bool GetSize(byte[] d, out int width, out int height)
        {
            width = height = 0;
            if (d == null || d.Length < 30) return false;
            if (d[0] != 'R' || d[1] != 'I' || d[2] != 'F' || d[3] != 'F' || d[8] != 'W' || d[9] != 'E' || d[10] != 'B' || d[11] != 'P') return false;
            if (d[12] == 'V' && d[13] == 'P' && d[14] == '8' && d[15] == ' ')
            {
                if (d[23] != 0x9d || d[24] != 0x01 || d[25] != 0x2a) return false;
                width = (d[26] | d[27] << 8) & 0x3fff;
                height = (d[28] | d[29] << 8) & 0x3fff;
            }
            else if (d[12] == 'V' && d[13] == 'P' && d[14] == '8' && d[15] == 'L')
            {
                if (d[20] != 0x2f) return false;
                uint bits = (uint)(d[21] | d[22] << 8 | d[23] << 16 | d[24] << 24);
                width = (int)(bits & 0x3fff) + 1;
                height = (int)((bits >> 14) & 0x3fff) + 1;
            }
            else if (d[12] == 'V' && d[13] == 'P' && d[14] == '8' && d[15] == 'X')
            {
                width = (d[24] | d[25] << 8 | d[26] << 16) + 1;
                height = (d[27] | d[28] << 8 | d[29] << 16) + 1;
            }
            else
            {
                return false;
            }
            return width > 0 && height > 0;
        }
    }
}
