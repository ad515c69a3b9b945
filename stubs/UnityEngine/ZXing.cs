// Stand-in for the Unity engine (not available here): ZXing's Unity BarcodeWriter, whose Write returns Color32 pixels;
// all encoding is done by ZXing.Net.
using UnityEngine;
using ZXing.Common;
using ZXing.Rendering;

namespace ZXing
{
    public class BarcodeWriter : BarcodeWriter<Color32[]>
    {
        public BarcodeWriter()
        {
            Renderer = new Color32Renderer();
        }
    }
}

namespace ZXing.Rendering
{
    // Black modules on white, rows bottom-up as Unity textures store them.
    public class Color32Renderer : IBarcodeRenderer<Color32[]>
    {
        public Color32 Foreground { get; set; } = new Color32(0, 0, 0, 255);
        public Color32 Background { get; set; } = new Color32(255, 255, 255, 255);

        public Color32[] Render(BitMatrix matrix, BarcodeFormat format, string content) => Render(matrix, format, content, null);

        public Color32[] Render(BitMatrix matrix, BarcodeFormat format, string content, EncodingOptions options)
        {
            var result = new Color32[matrix.Width * matrix.Height];
            int offset = matrix.Height - 1;
            for (int y = 0; y < matrix.Height; y++)
            {
                for (int x = 0; x < matrix.Width; x++)
                {
                    result[matrix.Width * (offset - y) + x] = matrix[x, y] ? Foreground : Background;
                }
            }
            return result;
        }
    }
}
