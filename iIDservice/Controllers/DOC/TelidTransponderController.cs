using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using quaviVan.Utils;
using iIDservice.Models;
using iIDservice.ReaderInterfaces;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace iIDservice.Controllers.DOC
{
    [ApiKey.ApiKey]
    [Route("api/iidservice/doc/[controller]")]
    public class TelidTransponderController: Controller
    {
        /// <summary>
        /// Lets a 404 still return a JSON body, {}, instead of none.
        /// </summary>
        private readonly Dictionary<object, object> emptyDictionary = new Dictionary<object, object>();

        /// <summary>
        /// Liefert einmalig die Sensorinformation eines TELID-Sensortransponders aus
        /// </summary>
        /// <returns>Antwort</returns>
        /// <response code="200">Erfolg</response>
        /// <response code="404">Fehler bei der Abfrage des Transponders</response>
        [Produces("application/json")]
        [Route("GetSensorData")] // GET api/iidservice/doc/TelidTransponder/GetSensorData
        [HttpGet]
        [ProducesResponseType(200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<TELIDSensorResultInfo>> GetSensorData()
        {
            object result = await DocInterface.Instance.GetSensor();
            if (result != null)
            {
                return Ok(result);
            }
            return NotFound(this.emptyDictionary);
        }

        /// <summary>
        /// Liefert mittels SSEs auf zyklische Weise die Sensorinformation eines TELID-Sensortransponders aus
        /// </summary>
        /// <param name="_parameters">Parameter</param>
        /// <returns>Antwort</returns>
        /// <response code="200">Erfolg</response>
        [HttpGet]
        [Route("GetSensorDataCycle")]
        public async Task GetSensorDataCycleMillis(CycleParameters _parameters)
        {
            // Headers must be set before the first write, which starts the response.
            this.Response.Headers.Add("Content-Type", "text/event-stream");
            this.Response.Headers.Add("Cache-Control", "no-cache");
            this.Response.Headers.Add("Connection", "keep-alive");
            this.Response.StatusCode = 200;
            // retry directive definiert die Client-seitige neuverbindungszeit im Falle von unerwarteten
            // Trennungen, empfohlene reconnection time 5 Sekunden, hier 5000 Millisekunden
            // Pflicht diese vor anderen Non-Comment-Nachrichten an den Clienten zuschicken
            await this.Response.WriteAsync("retry: 5000\n");

            // Counts sends, not successes; a NumTries of zero or less sends only the completed
            // event.
            int countTries = 0;
            while (!this.HttpContext.RequestAborted.IsCancellationRequested)
            {
                if (countTries >= _parameters.NumTries)
                {
                    break;
                }
                // If GetSensor returns null, only this blank line goes out; it has no data field,
                // so the client gets no message, but the try still counts.
                string toSend = "\n\n"; // event is dispatched after two successive newlines

                ////////////////////////////////////////////////////////////////////////
                /// Sensor
                object result = await DocInterface.Instance.GetSensor();
                if (result != null)
                {
                    // JSON must stay on one line, because a newline inside it would end the data
                    // field early.
                    string json = JsonSerializer.Serialize(result, new JsonSerializerOptions
                    {
                        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
                    });
                    
                    // Construct valid event source format
                    toSend = $"data:{json}" + toSend;
                }               
                ////////////////////////////////////////////////////////////////////////
              

                var bytes = Encoding.UTF8.GetBytes(toSend);
                await this.Response.Body.WriteAsync(bytes, 0, bytes.Length);
                // Flush so each event reaches the client now rather than when the buffer fills.
                await this.Response.Body.FlushAsync();

                countTries++;

                // The delay follows every send, the last included: 10 tries at 500 ms take about 5
                // s plus query time.
                await Task.Delay(TimeSpan.FromMilliseconds(_parameters.IntervalMs));
            }

            // Named end marker; a client listening for completed can close instead of reconnecting
            // after the 5000 ms retry.
            await this.Response.WriteAsync("event: completed\ndata:\n\n");
            this.Response.Body.Close();
        }
    }
}
