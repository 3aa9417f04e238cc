// 替身：审核服务器（class-video-review）的本机替代品，不是真实服务器。
// 只实现压缩工具调用的一个接口：POST /api/class-video-review/tasks（multipart：file + taskName，Bearer Token 认证），
// 文件与任务名保存在 UploadDir 下的任务目录中。
// 启动：dotnet run --project stubs/UploadServer -- --urls http://127.0.0.1:5141 --Token <token> --UploadDir <folder>
using Microsoft.AspNetCore.Http.Features;

var builder = WebApplication.CreateBuilder(args);
// 解除请求大小限制，100 MB 以上的压缩结果也能上传
builder.WebHost.ConfigureKestrel(options => options.Limits.MaxRequestBodySize = null);
builder.Services.Configure<FormOptions>(options => options.MultipartBodyLengthLimit = long.MaxValue);
var app = builder.Build();

var token = app.Configuration["Token"] ?? throw new InvalidOperationException("缺少配置 Token");
var uploadDir = app.Configuration["UploadDir"] ?? throw new InvalidOperationException("缺少配置 UploadDir");

app.MapPost("/api/class-video-review/tasks", async (HttpRequest request) =>
{
    if (request.Headers.Authorization.ToString() != $"Bearer {token}")
        return Results.Json(new { error = "Token 无效" }, statusCode: StatusCodes.Status401Unauthorized);

    var file = request.HasFormContentType ? (await request.ReadFormAsync()).Files.GetFile("file") : null;
    if (file is null)
        return Results.BadRequest(new { error = "缺少 file 部分" });

    var taskName = request.Form["taskName"].ToString();
    var id = Guid.NewGuid().ToString("N");
    var taskDir = Path.Combine(uploadDir, id);
    Directory.CreateDirectory(taskDir);
    var fileName = Path.GetFileName(file.FileName);
    await using (var target = File.Create(Path.Combine(taskDir, fileName)))
        await file.CopyToAsync(target);
    await File.WriteAllTextAsync(Path.Combine(taskDir, "taskName.txt"), taskName);

    return Results.Ok(new { id, taskName, fileName, size = file.Length });
});

app.Run();
