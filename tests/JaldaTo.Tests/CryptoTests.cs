/*
 * Tests Crypto's base64 and MD5 helpers on text, streams and files, and the Codifica/Decodifica
 * round trip with a random-IV AES default, an explicit key and a legacy fixed-IV mode, along with
 * the raw SymmetricCrypto output size.
 */
using System.Text;
using JaldaTo.Cryptos;
using JaldaTo.Exceptions;

namespace JaldaTo.Tests;

public class CryptoTests
{
    [Fact]
    public async Task Base64_and_md5_of_text_stream_and_file()
    {
        // "ção" is five UTF-8 bytes, which make two base64 groups: eight characters, ending in one
        // "=".
        Assert.Equal("w6fDo28=", await Crypto.ToBase64("ção"));
        Assert.Equal("w6fDo28=", await "ção".ToBase64());
        // The data-URI prefix up to "base64," is stripped before decoding.
        Assert.Equal("ção", await Crypto.FromBase64ToString("data:text/plain;base64,w6fDo28="));
        // Input that is not base64 gives an empty result instead of an exception.
        Assert.Empty(await Crypto.FromBase64("não é base64"));
        Assert.Equal("AQID", await Crypto.ToBase64(new MemoryStream(new byte[] { 1, 2, 3 })));

        // MD5 of "abc", written as lowercase hex.
        Assert.Equal("900150983cd24fb0d6963f7d28e17f72", await Crypto.HashMd5("abc"));
        // Empty input gives an empty string, not the MD5 of nothing.
        Assert.Equal("", await Crypto.HashMd5(""));
        Assert.Equal("900150983cd24fb0d6963f7d28e17f72", await Crypto.HashMd5(new MemoryStream(Encoding.UTF8.GetBytes("abc"))));
        var file = Path.GetTempFileName();
        try
        {
            await File.WriteAllTextAsync(file, "abc");
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", await Crypto.HashMd5FromFile(file));
        }
        finally
        {
            File.Delete(file);
        }
    }

    [Fact]
    public async Task Codifica_round_trips_with_aes_and_legacy_des()
    {
        const string texto = "senha secreta ç/+=";
        var a = await Crypto.Codifica(texto);
        var b = await Crypto.Codifica(texto);
        Assert.NotEqual(a, b); // random IV in front
        // The output has no "+", even though the plain text contains one.
        Assert.DoesNotContain("+", a);
        Assert.Equal(texto, await Crypto.Decodifica(a));
        Assert.Equal(texto, await Crypto.Decodifica(b));

        var key = new byte[32];
        key[0] = 9;
        var withKey = await Crypto.Codifica(texto, key);
        Assert.Equal(texto, await Crypto.Decodifica(withKey, key));
        // Decoding with the default key fails on text encoded with another key, and this surfaces
        // as ValmelorException.
        await Assert.ThrowsAsync<ValmelorException>(() => Crypto.Decodifica(withKey));
        var falha = await Assert.ThrowsAsync<ValmelorException>(() => Crypto.Decodifica("xyz", key));
        // The failure's Data values must not contain the key in base64.
        Assert.DoesNotContain(Convert.ToBase64String(key), string.Join("|", falha.Data.Values.Cast<object>()));

        var legacy1 = await Crypto.Codifica(texto, null, legacy: true);
        var legacy2 = await Crypto.Codifica(texto, null, legacy: true);
        Assert.Equal(legacy1, legacy2); // fixed IV
        Assert.Equal(texto, await Crypto.Decodifica(legacy1, null, legacy: true));
        // Empty text encodes to empty text.
        Assert.Equal("", await Crypto.Codifica(""));

        var raw = await SymmetricCrypto.Encrypt(SymetricCryptoType.AES, "x", new byte[32]);
        Assert.Equal(32, raw.Length); // 16 IV + one 16-byte block
        // GetBytes(n) returns exactly n bytes.
        Assert.Equal(16, LibRandom.GetBytes(16).Length);
    }
}
