namespace SelreDex.Crypto.Http;

/// <summary>
/// 描述 HTTP 请求的基类。
/// </summary>
/// <remarks>
/// <para>
/// <see cref="HttpClientBase"/> 类提供可重用的 HTTP 协议的实现。
/// </para>
/// </remarks>
public abstract class HttpClientBase : IDisposable
{
    /// <summary>
    /// 获取 <see cref="HttpClientBase"/> 使用的 <see cref="System.Net.Http.HttpClient"/> 的实例。
    /// </summary>
    protected readonly System.Net.Http.HttpClient _client;

    /// <summary>
    /// 创建请求的数据
    /// </summary>
    /// <param name="path">请求地址</param>
    /// <param name="data">请求数据</param>
    protected abstract string GetGetObject(string path, object data);

    /// <summary>
    /// 创建请求的数据
    /// </summary>
    /// <param name="path">请求地址</param>
    /// <param name="data">请求数据</param>
    protected abstract System.Net.Http.HttpContent GetPostObject(string path, object data);

    /// <summary>
    /// 获取签名器
    /// </summary>
    protected ISigner Signer { get; set; }

    /// <summary>
    /// 获取加密器
    /// </summary>
    protected IObjectEncryptor Encryptor { get; set; }

    /// <summary>
    /// 转为响应的返回值
    /// </summary>
    /// <typeparam name="T">返回值的类型</typeparam>
    /// <param name="path">请求地址</param>
    /// <param name="content">响应内容</param>
    protected abstract T GetResultObject<T>(string path, string content) where T : class;

    /// <summary>
    /// 创建新的实例
    /// </summary>
    /// <param name="apiBaseUri">请求地址，默认是值 <see cref="System.Net.Http.HttpClient.BaseAddress"/>。</param>
    /// <exception cref="System.ArgumentNullException"><paramref name="apiBaseUri"/> 不允许是 <see langword="null"/>.</exception>
    protected HttpClientBase(string apiBaseUri)
    {
        // The address must parse as a URI, or the Uri constructor throws. A null address is
        // rejected first with ArgumentNullException rather than a Uri parsing error.
        this._client = new System.Net.Http.HttpClient() { BaseAddress = new Uri(apiBaseUri ?? throw new ArgumentNullException(nameof(apiBaseUri)), UriKind.RelativeOrAbsolute) };
    }

    /// <summary>
    /// 创建新的实例
    /// </summary>
    /// <param name="client">HTTP 协议客户端。</param>
    /// <exception cref="System.ArgumentNullException"><paramref name="client"/> 不允许是 <see langword="null"/>.</exception>
    protected HttpClientBase(System.Net.Http.HttpClient client)
    {
        // The supplied client is stored as is, so its BaseAddress, headers and timeout apply to
        // every request.
        this._client = client ?? throw new ArgumentNullException(nameof(client));
    }

    /// <summary>
    /// 根据失败的响应创建异常。
    /// </summary>
    /// <param name="path">请求地址</param>
    /// <param name="response">HTTP 响应</param>
    /// <param name="cancellationToken">取消标记</param>
    protected virtual async Task<HttpResponseException> ThrowResponseException(string path, System.Net.Http.HttpResponseMessage response, CancellationToken cancellationToken = default)
    {
        // Only the status code and raw body are carried over. The status-code constructor leaves
        // Code null, so callers should check HttpStatusCode.
        var code = response.StatusCode;
        var data = await response.Content.ReadAsStringAsync();
        return new HttpResponseException(code, data);
    }

    /// <summary>
    /// 通过 HTTP POST 从指定的 <paramref name="path"/> 并返回解析成 T 类型的请求结果。
    /// </summary>
    /// <typeparam name="R">返回值的类型</typeparam>
    /// <param name="path">Http 请求地址</param>
    /// <param name="data">请求数据。</param>
    /// <returns><typeparamref name="R"/> 的一个实例</returns>
    public async Task<R?> PostAsync<R>(string path, object data, CancellationToken cancellationToken = default) where R : class
    {
        // The path is joined onto the base address, keeping any path prefix it has, and a trailing
        // slash is dropped: "v3/pay/" on "https://host/api/" gives "https://host/api/v3/pay". The
        // subclass still receives the untouched path.
        var result = await _client.PostAsync((_client.BaseAddress?.AbsoluteUri ?? "").ConcatPathSegments(path), GetPostObject(path, data), cancellationToken);
        // Any status outside 200-299 throws the exception that ThrowResponseException builds, so
        // subclasses see only successful bodies.
        if (!result.IsSuccessStatusCode)
        {
            //抛出网络异常
            throw await ThrowResponseException(path, result, cancellationToken);
        }

        // The whole body is read as a string before parsing. What comes back for an empty or
        // unexpected body is up to the subclass.
        return GetResultObject<R>(path, await result.Content.ReadAsStringAsync());
    }

    public async Task<R?> GetAsync<R>(string path, object data, CancellationToken cancellationToken = default) where R : class
    {
        // The subclass returns the full relative target, query included, which then gets the same
        // joining onto the base address as in PostAsync.
        var query = GetGetObject(path, data);
        var result = await _client.GetAsync((_client.BaseAddress?.AbsoluteUri ?? "").ConcatPathSegments(query), cancellationToken);
        if (!result.IsSuccessStatusCode)
        {
            //抛出网络异常
            throw await ThrowResponseException(path, result, cancellationToken);
        }

        return GetResultObject<R>(path, await result.Content.ReadAsStringAsync());
    }

    /// <summary>
    /// 释放资源
    /// </summary>
    public void Dispose()
    {
        // This disposes the client even when it was passed in, so a shared client must not be
        // given to an instance that will be disposed.
        _client?.Dispose();
        GC.SuppressFinalize(this);
    }
}
