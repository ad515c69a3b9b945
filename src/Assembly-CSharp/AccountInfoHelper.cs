/*
 * Fetches the account record for the stored user ID and copies its nation, ID and nickname into
 * public fields, then builds a QR-code sprite for a page address. GetAccountInfo is a coroutine
 * that posts a one-field multipart form through the shared request manager and hands it both
 * callbacks. The success callback parses the reply as JSON.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine.UI;

public class AccountInfoHelper : MonoBehaviour
{
    /// <summary>
    /// Filled by GetAccountInfoSuccess. On a failed request the empty failure handler leaves them
    /// unchanged.
    /// </summary>
    public string mb_nation; public string mb_id; public string mb_nick;
    
    public IEnumerator GetAccountInfo()
    {
        string url = "https://device-service.example/callemex/device/CALLEMEX.GetAccountInfo.php";
        string userID = ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.UserID);
        List<IMultipartFormSection> formData = new List<IMultipartFormSection>();
        formData.Add(new MultipartFormDataSection("mb_id", userID));
        yield return UnityWebRequestManager.Instance.PostRequest(url, formData, GetAccountInfoSuccess, GetAccountInfoFail);

        string url2 = "https://device-service.example/shop/mypage.php";
        GenerateQRCode_Image(url2, 260);

    }

    private void GetAccountInfoSuccess(string value)
    {
        Debug.Log("Account Info GetAccount Success : " + value);
        var jsonData = JObject.Parse(value);
        // If a key is missing, the indexer returns null and ToString throws, so the remaining
        // fields are not assigned.
        mb_nation = jsonData["mb_nation"].ToString();
        mb_id = jsonData["mb_id"].ToString();
        mb_nick = jsonData["mb_nick"].ToString();
    }

    private void GetAccountInfoFail(string value)
    {
    }

    /// <summary>
    /// Encodes text at error-correction level Q and renders a PNG at 20 pixels per module with
    /// quiet zones. LoadImage resizes the texture to the PNG's own size, so a 21-module code
    /// becomes (21+8)*20 = 580 pixels square, whatever size is passed.
    /// </summary>
    public Sprite GenerateQRCode_Image(string text, int size)
    {
        var qrCodeGenerator = new QRCoder.QRCodeGenerator();
        var qrCodeData = qrCodeGenerator.CreateQrCode(text, QRCoder.QRCodeGenerator.ECCLevel.Q);
        var qrCodeImage = new QRCoder.PngByteQRCode(qrCodeData);
        byte[] bytes = qrCodeImage.GetGraphic(20, true);

        Texture2D texture = new Texture2D(size, size);
        texture.LoadImage(bytes);

        return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
    }

}
