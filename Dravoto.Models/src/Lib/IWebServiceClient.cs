/*
 * Client contract that holds a root URL and returns a version string asynchronously.
 */
using System.Threading.Tasks;

namespace Dravoto.Models.Lib
{
    public interface IWebServiceClient
    {
        string RootUrl { get; set; }
        Task<string> GetVersion();
    }
}
