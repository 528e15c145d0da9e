/*
 * Creates HttpClient instances; the handler argument is optional and defaults to null.
 */
namespace Zenlelio.Micro.SuiteInstaller.Base;
public interface IHttpClientFactory
{
    HttpClient CreateHttpClient(HttpMessageHandler handler = null);
}
