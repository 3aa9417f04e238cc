/*
 * Keeps a few upload and encoding settings in a JSON file under the user's local application data
 * folder. The file is loaded lazily into one cached object on first access. Every setter changes
 * the cache and rewrites the whole file immediately, and getters fall back to defaults for missing
 * fields. The bearer token is stored only as a DPAPI-encrypted Base64 string scoped to the current
 * Windows user.
 */
using System.IO;
using System.Text;
using System.Text.Json;

namespace SupervisionAssistant.VideoCompressor.Services;

/// <summary>
/// 视频压缩模块独立设置服务 —— 持久化存储上传 Token、上传地址等配置，
/// 存储在 %LocalAppData%/SupervisionAssistant/ 目录下
/// </summary>
public class SettingsService
{
    private static readonly string SettingsDir = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "SupervisionAssistant");

    private class SettingsData
    {
        public string? UploadBaseUrl { get; set; }
        public string? UploadEndpoint { get; set; }
        public string? EncryptedBearerToken { get; set; }
        public bool? HardwareAcceleration { get; set; }
    }

    private static readonly string SettingsPath = Path.Combine(SettingsDir, "settings.json");

    /// <summary>
    /// Null until the first EnsureLoaded call. After that the file is never re-read, so changes
    /// made to it by another process are not seen by this instance.
    /// </summary>
    private SettingsData? _cache;

    public string UploadBaseUrl
    {
        get => EnsureLoaded().UploadBaseUrl ?? "http://localhost:5141";
        set { EnsureLoaded().UploadBaseUrl = value; Save(); }
    }

    public string UploadEndpoint
    {
        get => EnsureLoaded().UploadEndpoint ?? "/api/class-video-review/tasks";
        set { EnsureLoaded().UploadEndpoint = value; Save(); }
    }

    public string? GetBearerToken()
    {
        var encrypted = EnsureLoaded().EncryptedBearerToken;
        if (string.IsNullOrEmpty(encrypted)) return null;
        try
        {
            // Unprotect succeeds only for the same Windows user that protected the data. Bad
            // Base64 or a failed decryption returns null, the same as having no token.
            var bytes = System.Security.Cryptography.ProtectedData.Unprotect(
                Convert.FromBase64String(encrypted), null,
                System.Security.Cryptography.DataProtectionScope.CurrentUser);
            return Encoding.UTF8.GetString(bytes);
        }
        catch { return null; }
    }

    public void SetBearerToken(string token)
    {
        var encrypted = System.Security.Cryptography.ProtectedData.Protect(
            Encoding.UTF8.GetBytes(token), null,
            System.Security.Cryptography.DataProtectionScope.CurrentUser);
        EnsureLoaded().EncryptedBearerToken = Convert.ToBase64String(encrypted);
        Save();
    }

    public void ClearBearerToken()
    {
        EnsureLoaded().EncryptedBearerToken = null;
        Save();
    }

    public bool HardwareAcceleration
    {
        get => EnsureLoaded().HardwareAcceleration ?? true; // 默认开启（读取时缺失字段用 true）
        set { EnsureLoaded().HardwareAcceleration = value; Save(); }
    }

    private SettingsData EnsureLoaded()
    {
        if (_cache is not null) return _cache;

        if (!Directory.Exists(SettingsDir)) Directory.CreateDirectory(SettingsDir);

        // A corrupt or unreadable file is ignored and replaced by defaults, and the next Save
        // overwrites it.
        if (File.Exists(SettingsPath))
        {
            try
            {
                var json = File.ReadAllText(SettingsPath);
                _cache = JsonSerializer.Deserialize<SettingsData>(json) ?? new SettingsData();
                return _cache;
            }
            catch { /* corrupt file, start fresh */ }
        }

        _cache = new SettingsData();
        return _cache;
    }

    private void Save()
    {
        if (!Directory.Exists(SettingsDir)) Directory.CreateDirectory(SettingsDir);
        // Serializes the whole cache. Every caller runs EnsureLoaded first, so _cache is set here.
        var json = JsonSerializer.Serialize(_cache, new JsonSerializerOptions { WriteIndented = true });
        File.WriteAllText(SettingsPath, json);
    }
}
