using iIDservice.ApiKey;
using Microsoft.AspNetCore.Mvc;

namespace iIDservice.Controllers
{
    /// <summary>
    /// Controller providing general information about the current iIDservice API.
    /// </summary>
    [ApiKey]
    [Route("api/iidservice")]
    public class VersionController : Controller
    {
        /// <summary>
        /// Returns an object containing versioning information about this service.
        /// </summary>
        /// <returns>An object containing version information for this service.</returns>
        [Produces("application/json")]
        [Route("Version")]
        [HttpGet]
        [ProducesResponseType(200)]
        public ActionResult<VersionInfo> GetVersion()
        {
            // The same VersionInfo.Instance object is returned on every call, so nothing here
            // builds version data per request.
            return base.Ok(VersionInfo.Instance);
        }
    }
}
