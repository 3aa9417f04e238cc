/*
 * Sends one file to a configured HTTP endpoint as a multipart POST, using a bearer token read from
 * SettingsService. The file is streamed through ProgressableStreamContent, which reports the
 * fraction of bytes written as the request body goes out. On success the server's response body is
 * returned as a string; otherwise it is included in the exception.
 */
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;

namespace SupervisionAssistant.VideoCompressor.Services;

/// <summary>
/// 视频上传服务 —— multipart/form-data 上传至 class-video-review API，
/// 带 Bearer Token 认证 + 发送进度报告
/// </summary>
public class UploadService
{
    private readonly SettingsService _settings;
    private readonly HttpClient _httpClient;

    public UploadService(SettingsService settings)
    {
        _settings = settings;
        // One HttpClient for the service's lifetime, with no overall timeout: a large video on a
        // normal connection can take longer than the default 100 s to send.
        _httpClient = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
    }

    /// <summary>
    /// 上传视频文件到 server。
    /// API: POST /api/class-video-review/tasks
    /// </summary>
    public async Task<string> UploadAsync(
        string filePath, string? taskName = null,
        IProgress<double>? progress = null,
        CancellationToken ct = default)
    {
        // The token check comes first, so a missing token fails before the file is opened or any
        // request is built.
        var token = _settings.GetBearerToken();
        if (string.IsNullOrEmpty(token))
            throw new InvalidOperationException("请先设置上传 Token。");

        var fileInfo = new FileInfo(filePath);
        if (!fileInfo.Exists)
            throw new FileNotFoundException("文件不存在", filePath);

        // A trailing slash is trimmed from the base, so joining it with an endpoint that starts
        // with "/" gives a single slash.
        var baseUrl = _settings.UploadBaseUrl?.TrimEnd('/') ?? "http://localhost:5141";
        var endpoint = _settings.UploadEndpoint ?? "/api/class-video-review/tasks";
        var url = baseUrl + endpoint;

        using var content = new MultipartFormDataContent();
        using var fileStream = File.OpenRead(filePath);
        var progressContent = new ProgressableStreamContent(fileStream, fileInfo.Length, progress);
        progressContent.Headers.ContentType = new MediaTypeHeaderValue("video/mp4");
        // The part is named "file", carries the original file name and always has a video/mp4
        // content type, whatever the file's extension.
        content.Add(progressContent, "file", Path.GetFileName(filePath));

        if (!string.IsNullOrEmpty(taskName))
            content.Add(new StringContent(taskName), "taskName");

        using var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = content };
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

        // With the default completion option, the response body is buffered before SendAsync
        // completes. A non-success status becomes an HttpRequestException carrying the numeric
        // code and the body.
        using var response = await _httpClient.SendAsync(request, ct);
        var result = await response.Content.ReadAsStringAsync(ct);

        if (!response.IsSuccessStatusCode)
            throw new HttpRequestException($"上传失败（HTTP {(int)response.StatusCode}）：{result}");

        return result;
    }

    /// <summary>
    /// 带进度报告的流式 HTTP Content。
    /// 覆盖 SerializeToStreamAsync 在写入过程中向 IProgress 报告字节进度。
    /// </summary>
    private class ProgressableStreamContent : HttpContent
    {
        private readonly Stream _stream;
        private readonly long _totalBytes;
        private readonly IProgress<double>? _progress;
        private const int BufferSize = 81920;

        public ProgressableStreamContent(Stream stream, long totalBytes, IProgress<double>? progress)
        {
            _stream = stream;
            _totalBytes = totalBytes;
            _progress = progress;
        }

        protected override async Task SerializeToStreamAsync(Stream stream, TransportContext? context)
        {
            var buffer = new byte[BufferSize];
            long totalRead = 0;
            int read;

            // Copies in 80 KB chunks. Progress is the fraction written so far: 40,960,000 of
            // 81,920,000 bytes reports 0.5. Nothing is reported for an empty file.
            while ((read = await _stream.ReadAsync(buffer)) > 0)
            {
                await stream.WriteAsync(buffer.AsMemory(0, read));
                totalRead += read;
                if (_totalBytes > 0)
                    _progress?.Report((double)totalRead / _totalBytes);
            }
        }

        /// <summary>
        /// Reporting the known length lets HttpClient send a Content-Length header instead of
        /// chunked encoding. The length comes from the caller's FileInfo, not from the stream.
        /// </summary>
        protected override bool TryComputeLength(out long length)
        {
            length = _totalBytes;
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) _stream.Dispose();
            base.Dispose(disposing);
        }
    }
}
