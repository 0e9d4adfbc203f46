/*
 * Contract for backend HTTP calls that deserialize the reply into T. The tests show that GET gives
 * null on a failed status or an unreadable body.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SoldaFen.Model.Twitch
{
    public interface IBackendClient
    {
        Task<T> SendGetRequest<T>(string path) where T : class;
        Task<T> SendGetRequest<T>(string path, Dictionary<string, string> queryParameters) where T : class;
        Task<T> SendJsonPostRequest<T>(string path, string content) where T : class;
        T TryDeserializeResponse<T>(string responseBody) where T : class;
    }
}
