/*
 * Renders text as a QR code with ZXing and returns it as a Unity Texture2D or Sprite.
 */
using UnityEngine;
using ZXing;
using ZXing.QrCode;
using UnityEngine.UI;
public class QRCodeCreate : MonoBehaviour
{
    public RawImage Test;
    public Texture2D GenerateQRCodeTexture(string text, int width, int height)
    {
        var writer = new BarcodeWriter
        {
            Format = BarcodeFormat.QR_CODE,
            Options = new QrCodeEncodingOptions
            {
                DisableECI = true,
                CharacterSet = "UTF-8",
                Width = width,
                Height = height,
                Margin = 0
            }
        };
        // The texture uses the same width and height as the encoder options, so the returned pixel
        // array fills it exactly. Margin 0 leaves no quiet zone around the code.
        Texture2D texture = new Texture2D(width, height);
        Color32[] color = writer.Write(text);
        texture.SetPixels32(color);
        texture.Apply();
        return texture;
    }
    private Sprite Texture2DToSprite(Texture2D texture)
    {
        if (texture == null)
        {
            Debug.LogError("Texture2D is null. Cannot convert to Sprite.");
            return null;
        }
        // The pivot sits at the center, and a null texture is logged and yields null.
        return Sprite.Create(texture,new Rect(0,0,texture.width, texture.height),Vector2.one*.5f);
    }
    public Sprite GenerateQRCodeSprite(string text, int width, int height)
    {
        Texture2D texture = GenerateQRCodeTexture(text, width, height);
        return Texture2DToSprite(texture);
    }

    public Texture2D GenerateQR(string text)
    {
        // The size is fixed at 512 by 512 pixels.
        return GenerateQRCodeTexture(text, 512, 512);
    }
}
