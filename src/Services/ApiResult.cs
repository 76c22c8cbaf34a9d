namespace MelnoLia.Commerce.Admin.Services;

/// <summary>
/// Result wrapper for API client methods with status code support.
/// </summary>
public class ApiResult<T>
{
    public bool Success { get; set; }
    public T? Data { get; set; }
    public string? Error { get; set; }
    public int StatusCode { get; set; }

    /// <summary>
    /// Ok always reports status 200 regardless of the call's real status code.
    /// </summary>
    public static ApiResult<T> Ok(T data) => new() { Success = true, Data = data, StatusCode = 200 };
    /// <summary>
    /// Fail defaults to status 400 when the caller gives no code.
    /// </summary>
    public static ApiResult<T> Fail(string error, int statusCode = 400) => new() { Success = false, Error = error, StatusCode = statusCode };
}
