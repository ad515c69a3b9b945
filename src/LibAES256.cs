/*
 * Encrypts and decrypts strings and byte arrays with AES-256 in CBC mode under one fixed key and
 * IV, and stores the results in files. Write turns text into UTF-8 with control characters
 * removed, encrypts it and replaces the target file through a temporary file. Read loads the file,
 * decrypts it and turns the bytes back into text. Zero padding is never removed on decryption, so
 * the text readers stop at the first zero byte. The first instance to wake is exposed through the
 * static Instance field.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public class LibAES256 : MonoBehaviour
{
    public static LibAES256 Instance = null;

    /// <summary>
    /// The first instance to wake becomes Instance, and any later copy destroys its whole
    /// GameObject.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }
    }
    private byte[] Key = System.Text.Encoding.ASCII.GetBytes("REPLACE_WITH_32_BYTE_SECRET_KEY!");
    private byte[] IV = new byte[16]; // 초기화 벡터는 16 바이트의 빈 배열로 초기화
    private byte[] EncryptBytes(byte[] plainData)
    {
        using (Aes aes = Aes.Create())
        {
            aes.KeySize = 256; // 키 크기 설정  256
            aes.BlockSize = 128; // 블록 크기 설정
            aes.Key = Key; // 키 설정
            aes.IV = IV; // 초기화 벡터 설정
            aes.Mode = CipherMode.CBC; // 운영 모드 설정
            aes.Padding = PaddingMode.Zeros; // 패딩 모드 설정


            // Calculate padded length to be a multiple of block size
            int blockSize = aes.BlockSize / 8;
            // The buffer is twice the input length, rounded up to a 16-byte block. For example, 10
            // input bytes give 20, which rounds up to 32, and the unused tail stays zero. Empty
            // input gives an empty buffer and empty ciphertext.
            int paddedLength = plainData.Length * 2;
            if (paddedLength % blockSize != 0)
            {
                paddedLength = ((paddedLength + blockSize - 1) / blockSize) * blockSize;
            }

            // Create padded data
            byte[] paddedData = new byte[paddedLength];
            Array.Copy(plainData, paddedData, plainData.Length);

            using (MemoryStream ms = new MemoryStream())
            {
                using (CryptoStream cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    cs.Write(paddedData, 0, paddedData.Length);
                    cs.FlushFinalBlock(); // ensure block cipher is flushed
                    return ms.ToArray();
                }
            }
        }
    }
    public byte[] DecryptBytes(byte[] cipherData)
    {
        // 유효성 검사
        if (cipherData == null || cipherData.Length == 0)
        {
            throw new ArgumentNullException(nameof(cipherData));
        }

        // AES 객체 생성 및 설정
        using (AesManaged aesAlg = new AesManaged
        {
            KeySize = 256, // 키 크기 설정 256
            BlockSize = 128, // 블록 크기 설정
            Key = Key, // 키 설정
            IV = IV, // 초기화 벡터 설정
            Mode = CipherMode.CBC, // 운영 모드 설정
            Padding = PaddingMode.Zeros // 패딩 모드 설정
        })
        {
            // 복호화 스트림 생성
            using (ICryptoTransform decryptor = aesAlg.CreateDecryptor())
            {
                // Zero padding is not stripped here, so the result keeps trailing zero bytes,
                // which ByteToString and ByteToCleanString cut off.
                byte[] decryptedData = decryptor.TransformFinalBlock(cipherData, 0, cipherData.Length);
                return decryptedData;
            }
        }
    }
    public void Write(string path, string data)
    {
        // char.IsControl also matches line breaks and tabs, so multi-line text is read back as a
        // single line.
        string cleanData = RemoveControlChars(data);
        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(cleanData);
        byte[] encrypted = EncryptBytes(bytes);

        string directory = Path.GetDirectoryName(path);
        if (!Directory.Exists(directory))
            Directory.CreateDirectory(directory);

        // 원자적 쓰기 — 임시 파일에 쓴 뒤 rename
        string tempPath = path + ".tmp";
        using (var fs = new FileStream(tempPath, FileMode.Create, FileAccess.Write, FileShare.None))
        {
            fs.Write(encrypted, 0, encrypted.Length);
            fs.Flush(true);
        }

        // 기존 파일 제거 후 교체
        if (File.Exists(path))
            File.Delete(path);
        // File.Move throws if the destination already exists, which is why any old file is deleted
        // first.
        File.Move(tempPath, path);
    }
     
    public string Read(string path)
    {
        byte[] bytes = System.IO.File.ReadAllBytes(path);
        // Writing empty text produces an empty file. This branch returns it as an empty string
        // without calling DecryptBytes, which throws on empty input.
        if (bytes == null || bytes.Length == 0)
        {
            Debug.Log($"[LibAES256] Read: File is empty, returning empty string - {path}");
            return "";
        }
        return ByteToCleanString(DecryptBytes(bytes));
    }
    public byte[] getEncryptBytes(string data)
    {
        byte[] bytes = StringToByte(data);
        return EncryptBytes(bytes);
    }
    /// <summary>
    /// Unlike the string overload, this writes straight to the path, with no temporary file and no
    /// directory creation.
    /// </summary>
    public void Write(string path, byte[] data)
    {
        byte[] encrypted = EncryptBytes(data);
        System.IO.File.WriteAllBytes(path, encrypted);
    }
    public string ReadText(byte[] bytes)
    {
        // Unlike Read, this keeps control characters in the decoded text.
        bytes = DecryptBytes(bytes);
        return ByteToString(bytes);


    }

    private string ByteToString(byte[] data)
    {
        // Text ends at the first zero byte. This drops the zero padding but also cuts off any data
        // that itself contains a zero byte.
        int zeroIndex = Array.IndexOf(data, (byte)0);
        if (zeroIndex < 0)
            zeroIndex = data.Length;

        return System.Text.Encoding.UTF8.GetString(data, 0, zeroIndex);
    }


    private byte[] StringToByte(string str)
    {
        return System.Text.Encoding.UTF8.GetBytes(str);
    }
    private static string RemoveControlChars(string s)
    {
        return new string(s.Where(c => !char.IsControl(c)).ToArray());
    }

    private static string ByteToCleanString(byte[] data)
    {
        int zeroIndex = Array.IndexOf(data, (byte)0);
        if (zeroIndex < 0)
            zeroIndex = data.Length;

        string raw = System.Text.Encoding.UTF8.GetString(data, 0, zeroIndex);
        return RemoveControlChars(raw);
    }

}
