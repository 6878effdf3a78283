using System;
using System.Reflection;

namespace iIDservice
{
    /// <summary>
    /// class providing the version information of the iIDservice as well as the used C# library
    /// The version number of the sydaRelService is immutable!
    /// It consists of 2 parts, separated by a "." (dot)
    ///     The first part represents an incompatible change in the RESTful API (e.g. changing/removing a route in the API or adding new parameters wich are requiered for a function which were not used before)
    ///     The second part represents a compatible change (e.g. new route, new optional parameters to a route, bugfixes (also mentioning which bugs are fixed in the release notes of the specific release))
    /// </summary>
    public class VersionInfo
    {
        /// <summary>
        /// Eagerly created singleton; the private constructor leaves Instance as the only access.
        /// </summary>
        private static readonly VersionInfo mInstance = new VersionInfo();

        /// <summary>
        /// Prevents a default instance of the <see cref="VersionInfo"/> class from being created.
        /// </summary>
        private VersionInfo()
        {
        }

        /// <summary>
        /// Gets the instance of the Version Info.
        /// </summary>
        public static VersionInfo Instance
        {
            get
            {
                return mInstance;
            }
        }

        /// <summary>
        /// Gets the library version.
        /// </summary>
        public string LibraryVersion
        {
            get
            {
                return quaviVan.Version.LibraryVersion;
            }
        }

        /// <summary>
        /// Gets the service release date.
        /// </summary>
        private DateTime ServiceReleaseDateTime
        {
            get
            {
                // Expects an informational version such as "1.2+build" followed by 14 digits in
                // yyyyMMddHHmmss; anything after them makes parsing fail.
                var informationalVersionAttribute = (AssemblyInformationalVersionAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyInformationalVersionAttribute));
                if (informationalVersionAttribute?.InformationalVersion != null)
                {
                    string version = informationalVersionAttribute.InformationalVersion;
                    int buildIndex = version.IndexOf("+build");

                    // Requiring an index above 0 also rejects a marker at the very start, since a
                    // version part must precede it.
                    if (buildIndex > 0)
                    {
                        version = version.Substring(buildIndex + "+build".Length);

                        if (DateTime.TryParseExact(version, "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime dtime))
                            return dtime;
                    }
                }

                // A missing attribute, a missing marker or an unparsable stamp yields
                // DateTime.MinValue, so ServiceReleaseDate then reads "0001-01".
                return default;
            }
        }
        /// <summary>
        /// Gets the service release date.
        /// </summary>
        public string ServiceReleaseDate
        {
            get
            {
                // Only year and month are exposed; the day and time from the stamp are dropped.
                return ServiceReleaseDateTime.ToString("yyyy-MM");
            }
        }

        /// <summary>
        /// Gets the service version.
        /// </summary>
        public string ServiceVersion
        {
            get
            {
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }
    }
}
