/*
 * Configures the web application. It registers controllers, a Swagger document in which every
 * operation requires an ApiKey request header, permissive CORS, optional HTTPS redirection and no
 * logging providers, then lays out the request pipeline. The HTTPS choice is read here from the
 * host configuration, separately from the URL scheme Program picks. Both default to false when the
 * key is absent.
 */
using quaviVan;
using iIDservice.ApiKey;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;
using System;

namespace iIDservice
{
    public class Startup
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Startup"/> class.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;

            UseHttps = Configuration.GetValue<bool>("UseHttps");
            // PortNum is used only as the HTTPS redirect target; it is 0 when the key is absent.
            PortNumber = Configuration.GetValue<int>("PortNum");
        }

        /// <summary>
        /// Gets the configuration.
        /// </summary>
        public IConfiguration Configuration { get; }

        /// <summary>
        /// Gets a value indicating whether [use HTTPS].
        /// </summary>
        public bool UseHttps { get; }

        /// <summary>
        /// Gets the port number.
        /// </summary>
        public int PortNumber { get; }

        /// <summary>
        /// Configures the services.
        /// </summary>
        /// <param name="services">The services.</param>
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddControllers();
            services.AddMvc();
            services.AddSwaggerGen(c =>
            {
                c.SwaggerDoc("v1", new OpenApiInfo
                {
                    Title = "sydaRel®service RESTful API",
                    Version = "v1",
                    Description = "RESTful API for sydaRel® contactless readers",
                    Contact = new OpenApiContact
                    {
                        Name = "Contact Support",
                        Url = new Uri("https://www.devices.example"),
                        Email = "support@devices.example"
                    },
                    License = new OpenApiLicense
                    {
                        Name = "sydaRel® software licensing agreement",
                        Url = new Uri("https://www.devices.example/downloads/DevSamples/Libraries/sydaRel%20software%20licensing%20agreement.pdf")
                    }
                });
                // Declares the header named ApiKey as the scheme that the Swagger UI sends with
                // its requests.
                c.AddSecurityDefinition("ApiKey", new OpenApiSecurityScheme
                {
                    Type = SecuritySchemeType.ApiKey,
                    In = ParameterLocation.Header,
                    Name = "ApiKey"
                });
                // The requirement refers to the scheme by the Id "ApiKey", so the two names must
                // match. The scope list is empty because API key schemes have no scopes.
                c.AddSecurityRequirement(new OpenApiSecurityRequirement {
                    {
                        new OpenApiSecurityScheme
                        {
                            Reference = new OpenApiReference
                            {
                                Type = ReferenceType.SecurityScheme,
                                Id = "ApiKey"
                            }
                        },
                        new string[0]
                    }
                });

                // The XML documentation file is looked up under the assembly's name in the base
                // directory, so the build must produce it and deploy it next to the executable.
                string xmlCommentsPath = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ".xml";
                c.IncludeXmlComments(System.IO.Path.Combine(AppContext.BaseDirectory, xmlCommentsPath));
            });
            services.AddCors();
            if (UseHttps)
            {
                services.AddHttpsRedirection(options =>
                {
                    // Status 308 keeps the method and body on redirect, so a POST stays a POST
                    // over HTTPS.
                    options.RedirectStatusCode = 308;
                    options.HttpsPort = PortNumber;
                });
            }
            services.AddLogging(config =>
            {
                // Clearing the providers silences framework logging; the service's own messages go
                // through Tracer.
                config.ClearProviders();
            });
        }

        /// <summary>
        /// Configures the specified application.
        /// </summary>
        /// <param name="app">The application.</param>
        /// <param name="env">The env.</param>
        public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
        {
            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }
            // HSTS and the redirect are only active in HTTPS mode, matching the registration in
            // ConfigureServices.
            if (UseHttps)
            {
                app.UseHsts();
                app.UseHttpsRedirection();
            }

            app.UseCors(x => x
                .AllowAnyMethod()
                .AllowAnyHeader()
                .SetIsOriginAllowed(origin => true) // allow any origin
                .AllowCredentials()); // allow credentials

            app.UseRouting();
            app.UseAuthorization();

            // Placed after UseRouting and before UseEndpoints, so it runs for each request before
            // any controller or the Swagger JSON endpoint executes.
            app.UseMiddleware<ApiKeyMiddleware>();

            app.UseEndpoints(endpoints =>
            {
                endpoints.MapControllers();
                endpoints.MapSwagger();
            });
            // Because this is added after UseEndpoints, it only sees requests no endpoint matched.
            // The relative "v1/swagger.json" resolves against the UI's route prefix to the
            // document that MapSwagger serves.
            app.UseSwaggerUI(c =>
            {
                c.SwaggerEndpoint("v1/swagger.json", "sydaRel®service RESTful API v1");
            });
        }
    }
}
