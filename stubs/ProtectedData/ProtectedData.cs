// 替身：Windows DPAPI（System.Security.Cryptography.ProtectedData）在 Linux 上的替代实现，仅供测试项目使用。
// 只含 SettingsService 调用的成员。用 AES-GCM 加密，密钥在首次使用时随机生成，
// 保存在用户本地应用数据目录下、仅当前用户可读写的文件中；不是用该密钥加密的数据解密时抛出 CryptographicException。
using System.Runtime.Versioning;

namespace System.Security.Cryptography;

/// <summary>
/// 数据保护范围（替身只有一把按用户保存的密钥，两种范围共用）
/// </summary>
public enum DataProtectionScope
{
    CurrentUser,
    LocalMachine
}

/// <summary>
/// 按用户加密 / 解密数据
/// </summary>
[UnsupportedOSPlatform("windows")]
public static class ProtectedData
{
    private const int NonceSize = 12;
    private const int TagSize = 16;

    private static readonly string KeyPath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
        "ProtectedDataStub", "key");

    private static readonly Lazy<byte[]> Key = new(LoadOrCreateKey);

    /// <summary>加密：输出为 nonce + tag + 密文；optionalEntropy 作为附加认证数据</summary>
    public static byte[] Protect(byte[] userData, byte[]? optionalEntropy, DataProtectionScope scope)
    {
        // A null userData fails here with NullReferenceException in this stub, whereas the real
        // ProtectedData.Protect throws ArgumentNullException; Unprotect below has the same
        // difference for null encryptedData.
        var result = new byte[NonceSize + TagSize + userData.Length];
        var nonce = result.AsSpan(0, NonceSize);
        RandomNumberGenerator.Fill(nonce);
        using var aes = new AesGcm(Key.Value, TagSize);
        aes.Encrypt(nonce, userData, result.AsSpan(NonceSize + TagSize), result.AsSpan(NonceSize, TagSize), optionalEntropy);
        return result;
    }

    /// <summary>解密：数据被改动或不是用本用户密钥加密时抛出 CryptographicException</summary>
    public static byte[] Unprotect(byte[] encryptedData, byte[]? optionalEntropy, DataProtectionScope scope)
    {
        if (encryptedData.Length < NonceSize + TagSize)
            throw new CryptographicException("数据不是受保护的格式");
        var plain = new byte[encryptedData.Length - NonceSize - TagSize];
        using var aes = new AesGcm(Key.Value, TagSize);
        aes.Decrypt(encryptedData.AsSpan(0, NonceSize), encryptedData.AsSpan(NonceSize + TagSize),
            encryptedData.AsSpan(NonceSize, TagSize), plain, optionalEntropy);
        return plain;
    }

    private static byte[] LoadOrCreateKey()
    {
        if (File.Exists(KeyPath))
            return File.ReadAllBytes(KeyPath);

        Directory.CreateDirectory(Path.GetDirectoryName(KeyPath)!);
        var key = RandomNumberGenerator.GetBytes(32);
        using var stream = new FileStream(KeyPath, new FileStreamOptions
        {
            Mode = FileMode.CreateNew,
            Access = FileAccess.Write,
            UnixCreateMode = UnixFileMode.UserRead | UnixFileMode.UserWrite
        });
        stream.Write(key);
        return key;
    }
}
