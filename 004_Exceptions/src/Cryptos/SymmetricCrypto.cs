/*
 * Encrypts UTF-8 text and decrypts it back with AES or DES, using algorithm instances that are
 * created once and kept. When no IV is supplied, Encrypt draws a random IV and prepends it to the
 * ciphertext, and Decrypt splits it off again by the algorithm's IV size. With a fixed IV, both
 * sides work on bare ciphertext, so the fixedIV argument must match at both ends.
 */
using System;
using System.IO;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using static System.Buffer;

namespace JaldaTo.Cryptos;

//https://www.codeproject.com/Tips/1051842/Encryption-and-Decryption-using-AES-or-DES
//https://mcmap.net/q/17310/-algorithms-for-generating-cryptographic-keys-were-not-available-in-the-fips-only-mode


[UnsupportedOSPlatform("browser")]
public static class SymmetricCrypto
{
    /// <summary>
    /// These are created lazily by GetAlgorithmAsync and shared by every call. Key and IV are
    /// passed explicitly to each CreateEncryptor or CreateDecryptor call.
    /// </summary>
    private static SymmetricAlgorithm? _algorithmDes;
    private static SymmetricAlgorithm? _algorithmAes;

    /// <summary>
    /// The IV lengths equal the block sizes: 16 bytes for AES and 8 for DES.
    /// </summary>
    const int SizeRandomIVAES = 16;
    const int SizeRandomIVDES = 8;


    #region Encrypt

    public static async Task<byte[]> Encrypt(SymetricCryptoType tipo, string texto, byte[] key, byte[]? fixedIV = null)
    {
        var algorithm = await GetAlgorithmAsync(tipo);
        var iv = fixedIV ?? GenerateRandomIV(algorithm, tipo);
        using var encryptor = await CreateEncryptor(algorithm, key, iv);
            
        var crypted = await Encrypt(encryptor, texto);
        // Example with AES: 5 text bytes pad to one 16-byte block, and prefixing the 16-byte IV
        // gives 32 bytes.
        if (fixedIV == null)
        {
            var cryptedBuffer = new byte[iv.Length + crypted.Length];
            BlockCopy(iv, 0, cryptedBuffer, 0, iv.Length);
            BlockCopy(crypted, 0, cryptedBuffer, iv.Length, crypted.Length);
            crypted = cryptedBuffer;
        }

        return crypted;
    }
        
    #endregion

    #region Decrypt

    public static async Task<string> Decrypt(SymetricCryptoType tipo, byte[] cryptoByte, byte[] key, byte[]? fixedIV = null)
    {
        var iv = fixedIV;
        if (iv == null)
        {
            // The first GetSizeIV bytes are the IV and the rest is ciphertext. Input shorter than
            // the IV size makes the array length negative and throws.
            iv = new byte[GetSizeIV(tipo)];
            BlockCopy(cryptoByte, 0,iv,0, GetSizeIV(tipo));
            var textoSegmentado = new byte[cryptoByte.Length - (GetSizeIV(tipo))];
            BlockCopy(cryptoByte, GetSizeIV(tipo),textoSegmentado,0,textoSegmentado.Length);
            cryptoByte = textoSegmentado;
        }
        
        using var decryptor = await CreateDecryptor(await GetAlgorithmAsync(tipo), key, iv);
        return await Decrypt(decryptor, cryptoByte);
    }
        
        
    #endregion
        

    private static async Task<SymmetricAlgorithm> GetAlgorithmAsync(SymetricCryptoType tipo)
    {
        if (tipo == SymetricCryptoType.AES)
        {
            // The ??= operator creates the instance only on first use. Any type other than AES
            // falls through to DES.
            return _algorithmAes ??= Aes.Create();
        }

        return _algorithmDes ??= DES.Create();
    }
    

    
    private static async Task<ICryptoTransform> CreateEncryptor(this SymmetricAlgorithm algorithm, byte[] key, byte[] iv)
    {
        return algorithm.CreateEncryptor(key, iv);
    }
        
    
    private static async Task<ICryptoTransform> CreateDecryptor(this SymmetricAlgorithm algorithm, byte[] key, byte[] iv)
    {
        return algorithm.CreateDecryptor(key, iv);
    }

    private static async Task<byte[]> Encrypt(this ICryptoTransform encryptor, string texto )
    {
        var bytes = Encoding.UTF8.GetBytes(texto);
        using var _memoryStream = new MemoryStream();
        using var _cryptoStream = new CryptoStream(_memoryStream, encryptor, CryptoStreamMode.Write);
        await _cryptoStream.WriteAsync(bytes, 0, bytes.Length);
        // FlushFinalBlockAsync writes the padded last block before the memory stream is read.
        // Without it, the output would lack that block.
        await _cryptoStream.FlushFinalBlockAsync();
        return _memoryStream.ToArray();
    }
        
    private static async Task<string>  Decrypt(this ICryptoTransform decryptor, byte[] cryptoByte )
    {
        using var _memoryStream = new MemoryStream(cryptoByte, 0, cryptoByte.Length);
        using var _cryptoStream = new CryptoStream(_memoryStream, decryptor, CryptoStreamMode.Read);
        using var _streamReader = new StreamReader(_cryptoStream);
        // StreamReader defaults to UTF-8, which matches the encoding Encrypt used.
        return await _streamReader.ReadToEndAsync();
    }
        
    private static byte[] GenerateRandomIV(this SymmetricAlgorithm pAlgorithm, SymetricCryptoType tipo)
    {
        return LibRandom.GetBytes(GetSizeIV(tipo));
    }

    private static int GetSizeIV(SymetricCryptoType tipo)
    {
        return tipo == SymetricCryptoType.AES ? SizeRandomIVAES : SizeRandomIVDES;
    }
}
