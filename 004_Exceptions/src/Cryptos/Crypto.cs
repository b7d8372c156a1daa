/*
 * Async wrappers for Base64, MD5 hex digests and symmetric encryption to URL-escaped Base64 text.
 * Codifica encrypts through SymmetricCrypto, Base64-encodes the bytes and URL-escapes the result.
 * Decodifica runs the same steps in reverse: unescape, decode, decrypt. The legacy flag switches
 * both directions to DES with a constant IV and the legacy key, so a value must be decoded with
 * the same flag and key it was encoded with.
 */
using System;
using System.IO;
using System.Text;
using JaldaTo.Exceptions;
using System.Runtime.Versioning;
using System.Threading.Tasks;

namespace JaldaTo.Cryptos;

public  static class Crypto
{
    /// <summary>
    /// The text is encoded as UTF-8 before Base64, which is the encoding FromBase64ToString uses to
    /// restore it.
    /// </summary>
    public static async Task<string> ToBase64(string pString)
    {
        return await ToBase64(Encoding.UTF8.GetBytes(pString));
    }
        
    public static async Task<string> ToBase64(byte[] pBytes)
    {
        return await Task.Run(() => Convert.ToBase64String(pBytes));
    }
        
    public static async Task<string> ToBase64(Stream pStream)
    {
        var byteArray = await pStream.ToArray();
        return await Task.Run(() => Convert.ToBase64String(byteArray));
    }

    public static async Task<string> FromBase64ToString(string pBase64)
    {
        var encoding = new UTF8Encoding();
        var bytes = await FromBase64(pBase64);
        return encoding.GetString(bytes);
    }

    public static async Task<byte[]> FromBase64(string pBase64)
    {
        return await Task.Run(() =>
        {
            try
            {
                // Only the text after the first comma is kept, so a data URI such as
                // 'data:image/png;base64,AAAA' decodes just 'AAAA'. If there are further commas,
                // the segments after the second part are dropped.
                if (pBase64?.Contains(",") == true)
                {
                    pBase64 = pBase64?.Split(',')[1];
                }
                
                // Null is decoded as empty input. Malformed Base64 is caught below and comes back
                // as an empty array instead of an exception.
                return Convert.FromBase64String(pBase64 ?? "");
            }
            catch (FormatException)
            {
                return Array.Empty<byte>();
            }
        });
    }
        
    [UnsupportedOSPlatform("browser")]
    public static async Task<string> HashMd5(string pTexto)
    {
        // Input that IsEmpty reports as empty returns "" instead of a digest.
        if (pTexto.IsEmpty())
        {
            return "";
        }
        
        using var ms = new MemoryStream(Encoding.UTF8.GetBytes(pTexto));
        return await HashMd5(ms);
    }

 
    [UnsupportedOSPlatform("browser")]
    public static async Task<string> HashMd5FromFile(string pFile)
    {
        try
        {
            using var stream = File.OpenRead(pFile);
            return await HashMd5(stream);
        }
        catch (IOException e) when ((e.HResult & 0x0000FFFF) == 32)
        {
            return "";
        }
    }

    [UnsupportedOSPlatform("browser")]
    public static async Task<string> HashMd5(Stream pStream)
    {
        using var md5Hash = System.Security.Cryptography.MD5.Create();
        var data = await Task.Run(()=> md5Hash.ComputeHash(pStream));
        var sBuilder = new StringBuilder();

        // Each byte becomes two lowercase hex digits, so the 16-byte MD5 digest yields 32
        // characters.
        foreach (var t in data)
        {
            sBuilder.Append(t.ToString("x2"));
        }

        return sBuilder.ToString();
    }

    #region Criptografia AES - com chave avulsa

    [UnsupportedOSPlatform("browser")]
    public static Task<string> Codifica(string pValue) => Codifica(pValue, null);
        
    [UnsupportedOSPlatform("browser")]
    public static async Task<string> Codifica(string pValue, byte[]? key = null, bool legacy = false)
    {
        if (pValue.IsEmpty())
            return "";

        var cryptoType = SymetricCryptoType.AES;
        byte[]? iv = null;
        // Legacy mode uses DES, a constant IV and the legacy key. Because the IV is fixed,
        // SymmetricCrypto does not prepend it, so the output layout differs from AES mode.
        if (legacy)
        {
            cryptoType = SymetricCryptoType.DES;
            iv = LegacyFixedIV();
        }
            
        // The encrypted bytes are Base64-encoded and then URL-escaped, so the result can sit in a
        // URL and Decodifica can undo each step.
        return  UrlEncode(await ToBase64(await SymmetricCrypto.Encrypt(cryptoType, pValue, key ?? DefaultKey(legacy), iv)));
    }

    [UnsupportedOSPlatform("browser")]
    public static Task<string> Decodifica(string cryptoBase64Text) => Decodifica(cryptoBase64Text, null);
        
    [UnsupportedOSPlatform("browser")]
    public static async Task<string> Decodifica(string cryptoBase64Text, byte[]? key = null, bool legacy = false)
    {
        if (cryptoBase64Text.IsEmpty())
            return "";

        // Any failure, from unescaping through decryption, is rethrown as ValmelorException with
        // the received text and the original error stored in Data.
        try
        {
            cryptoBase64Text = UrlDecode(cryptoBase64Text);
            var cryptoByte = await FromBase64(cryptoBase64Text);
            var cryptoType = SymetricCryptoType.AES;
            byte[]? iv = null;
            if (legacy)
            {
                cryptoType = SymetricCryptoType.DES;
                iv = LegacyFixedIV();
            }

            return await SymmetricCrypto.Decrypt(cryptoType, cryptoByte, key ?? DefaultKey(legacy), iv);
        }
        catch (Exception e)
        {
            throw new ValmelorException("Não foi possível decodificar o valor fornecido: [" + cryptoBase64Text + "]")
            {
                Data =
                {
                    {"TextoRecebido", cryptoBase64Text},
                    {"Error", e.ToString()},
                }
            };
        }
    }

    /// <summary>
    /// The constants decode to the sizes each algorithm needs: 8 bytes for DES and 32 bytes for
    /// AES-256.
    /// </summary>
    private static byte[] DefaultKey(bool legacy = false)
    {
        // 256 bits = 256/8 = 32 bytes.
        // base64 8 characters represents 6 bytes.
        // 32 bytes * 8 = 256 / 6 = (42+2/3)  = arredonda pra 44
        // The legacy DES key must not be a weak key (such as 8 zero bytes), which .NET refuses.
        return legacy
            ? Convert.FromBase64String("AQIDBAUGBwg=")
            : Convert.FromBase64String("AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA=");
    }
        
    /// <summary>
    /// These are 8 bytes, the DES block size, matching SizeRandomIVDES in SymmetricCrypto.
    /// </summary>
    private static byte[] LegacyFixedIV()
    {
        return Convert.FromBase64String("D28TLjXCzfk=");
    }

    #endregion
        
    #region Url

    /// <summary>
    ///   Convert a string in to the safe escaped data equivalent
    ///   Replaces characters that are not allowed.
    /// </summary>
    /// <example>
    ///   Converts +, /, =
    /// </example>
    /// <param name = "pString">string to be encoded</param>
    /// <returns>Formatted characters for the operating system</returns>
    public static string UrlEncode(string pString)
    {
        // EscapeDataString percent-encodes reserved characters, turning '+' into '%2B', '/' into
        // '%2F' and '=' into '%3D'.
        pString = Uri.EscapeDataString(pString);
        return pString;
    }

    /// <summary>
    ///  Convert a safe escaped data and re-convert to the base64 operating system form
    /// </summary>
    /// <param name = "pString">string to be decoded</param>
    /// <returns>Formatted characters for the operating system</returns>
    public static string UrlDecode(string pString)
    {
        // Unlike form decoding, this leaves '+' as '+', which Base64 needs, and text without
        // escapes passes through unchanged.
        pString = Uri.UnescapeDataString(pString);
        return pString;
    }
    #endregion
}
