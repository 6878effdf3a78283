/*
 * Starts the service by printing a console banner that shows the version and release date from
 * VersionInfo, then building and running a generic host that serves the Startup web pipeline.
 * Whether the listener uses HTTP or HTTPS is decided once, at startup, by reading UseHttps
 * straight from appsettings.json.
 */
using System;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;

namespace iIDservice
{
    public class Program
    {
        /// <summary>
        /// The main entry point application
        /// </summary>
        /// <param name="args">The command line arguments</param>
        public static void Main(string[] args)
        {
            Console.WriteLine("//////////////////////////////////////////////////");
            Console.WriteLine("//\t\tsydaRel®service\t\t\t//");
            Console.WriteLine("//\t\t\t\t\t\t//");
            Console.WriteLine("// Version:\t" + VersionInfo.Instance.ServiceVersion + "\t\t\t\t//");
            Console.WriteLine("// Date:\t" + VersionInfo.Instance.ServiceReleaseDate + "\t\t\t\t//");
            Console.WriteLine("// Copyright:\t© 2024, Example Devices Ltd\t//");
            Console.WriteLine("// E-Mail:\tinfo@devices.example\t\t//");
            Console.WriteLine("// Phone:\t+00 000 00000 0\t\t\t//");
            Console.WriteLine("// Address:\tExample Devices Ltd\t\t//");
            Console.WriteLine("// \t\tSample Street 1\t\t//");
            Console.WriteLine("// \t\t00000 Sample City\t\t//");
            Console.WriteLine("//////////////////////////////////////////////////");
            Console.WriteLine();
            // Run blocks until the host shuts down.
            CreateHostBuilder(args).Build().Run();
        }
        /// <summary>
        /// Creates the host builder
        /// </summary>
        /// <param name="args">The arguments</param>
        /// <returns></returns>
        public static IHostBuilder CreateHostBuilder(string[] args)
        {
            // UseWindowsService and UseSystemd only change behaviour when the process is actually
            // launched by that service manager, so the same build still runs as a plain console
            // application.
            return Host.CreateDefaultBuilder(args)
                .UseWindowsService()
                .UseSystemd()
#pragma warning disable CS0618
                .ConfigureWebHostDefaults(webBuilder =>
                {
                    // The URL is chosen before the host configuration exists, which is why
                    // UseHttps reads the JSON file itself. Only the scheme changes; the port stays
                    // the same.
                    if (UseHttps())
                    {
                        webBuilder.UseUrls("https://0.0.0.0:19813");
                        Console.WriteLine("\tWaiting for connections on https://0.0.0.0:19813");
                    }
                    else
                    {
                        webBuilder.UseUrls("http://0.0.0.0:19813");
                        Console.WriteLine("\tWaiting for connections on http://0.0.0.0:19813");
                    }
                    // Setting the content root to the executable's folder keeps file lookups
                    // independent of the working directory the service manager starts the process
                    // in.
                    webBuilder.UseContentRoot(AppContext.BaseDirectory);
                    webBuilder.UseStartup<Startup>();
                });
#pragma warning restore CS0618
        }
        /// <summary>
        /// Gets if the application should start via https
        /// </summary>
        /// <returns></returns>
        public static bool UseHttps()
        {
            // The file is not marked optional, so a missing appsettings.json makes Build throw and
            // stops startup. A missing key yields false, which means plain HTTP.
            var configuration = new ConfigurationBuilder()
                .SetBasePath(AppContext.BaseDirectory).AddJsonFile("appsettings.json")
                .Build();

            return configuration.GetValue<bool>("UseHttps");
        }
    }
}
