/*
 * Tests EncryptionHelper after Init with a key and salt. It checks round trips for strings, byte
 * arrays and ints, that a different additional key does not recover the text, that use before Init
 * throws, and how empty input passes through.
 */
using System.Security.Cryptography;
using RacingLeagueTools.WEB.Shared.Helpers;
using Xunit;

namespace RacingLeagueTools.Tests.WebShared;

public class EncryptionHelperTests
{
    private static EncryptionHelper CreateHelper()
    {
        var helper = new EncryptionHelper();
        helper.Init("key-const", "salt-const");
        return helper;
    }

    [Fact]
    public void StringsBytesAndIntsRoundTrip()
    {
        var helper = CreateHelper();

        // Each type decrypts through its own method, and the string cipher differs from the plain
        // text.
        var cipher = helper.Encrypt("league database");
        Assert.NotEqual("league database", cipher);
        Assert.Equal("league database", helper.Decrypt(cipher));
        Assert.Equal(new byte[] { 1, 2, 250 }, helper.DecryptToBytesArray(helper.Encrypt(new byte[] { 1, 2, 250 })));
        Assert.Equal(4711, helper.DecryptToIntValue(helper.Encrypt(4711)));
    }

    [Fact]
    public void AnotherAdditionalKeyDoesNotGiveThePlainTextBack()
    {
        var helper = CreateHelper();
        helper.SetEncryptionKeyAdditional("user-1");
        var cipher = helper.Encrypt("secret text");

        helper.SetEncryptionKeyAdditional("user-2");
        string decrypted;
        // Decrypting under another additional key may either throw CryptographicException or
        // return other text, and both pass. The catch turns the throw into null.
        try
        {
            decrypted = helper.Decrypt(cipher);
        }
        catch (CryptographicException)
        {
            decrypted = null;
        }
        Assert.NotEqual("secret text", decrypted);
    }

    [Fact]
    public void UseBeforeInitThrows()
    {
        var helper = new EncryptionHelper();
        // Both directions throw InvalidOperationException until Init has set the key and salt.
        Assert.Throws<InvalidOperationException>(() => helper.Encrypt("text"));
        Assert.Throws<InvalidOperationException>(() => helper.Decrypt("text"));
    }

    [Fact]
    public void EmptyInputPassesThrough()
    {
        var helper = CreateHelper();
        // An empty string encrypts to empty, while empty bytes and zero give null. Decrypting
        // empty text as an int gives 0, and blank text as bytes gives null.
        Assert.Equal("", helper.Encrypt(""));
        Assert.Null(helper.Encrypt(Array.Empty<byte>()));
        Assert.Null(helper.Encrypt(0));
        Assert.Equal(0, helper.DecryptToIntValue(""));
        Assert.Null(helper.DecryptToBytesArray(" "));
    }
}
