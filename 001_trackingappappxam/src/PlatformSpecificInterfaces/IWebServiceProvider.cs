using System.Linq;
using System.Threading.Tasks;
using trackingapp_appxam.Models;

namespace trackingapp_appxam.PlatformSpecificInterfaces
{
    /// <summary>
    /// Handles webservice interactions.
    /// </summary>
    public interface IWebServiceProvider
    {
        /// <summary>
        /// Gets the base url of the webserver.
        /// </summary>
        /// <returns>The base url.</returns>
        string GetBaseUrl();

        /// <summary>
        /// Gets a web file from the backend server.
        /// </summary>
        /// <param name="fileName">The file name.</param>
        /// <returns>File content.</returns>
        Task<string> GetWebFileContent(string fileName);
    }
}
