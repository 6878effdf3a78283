using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using quaviVan.Utils;
using quaviVan.Utils.HelperFunctions;
using iIDservice.Models;
using iIDservice.ReaderInterfaces;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Primitives;

namespace iIDservice.Controllers.DOC
{
    /// <summary>
    /// Every action forwards to the DocInterface.Instance singleton, so state such as Timeout or
    /// the initialized hardware is shared by all callers of this controller.
    /// </summary>
    [ApiKey.ApiKey]
    [Route("api/iidservice/doc")]
    public class GeneralDocController: Controller
    {
        /// <summary>
        /// Body for 404 responses, so clients always get the JSON object {} rather than an empty
        /// body.
        /// </summary>
        private readonly Dictionary<object, object> emptyDictionary = new Dictionary<object, object>();

        /// <summary>
        /// Stellt den Timeout bezüglich Transponderfunktionsaufrufe des DOC Readers ein 
        /// </summary>
        /// <param name="value" example="2000">Eingabe in Millisekunden</param>
        /// <returns>Antwort</returns>
        /// <response code="200">Timeout erfolgreich eingestellt</response>
        [Produces("application/json")]
        [Route("Timeout")]
        [HttpPost]
        [ProducesResponseType(200)]
        public ActionResult<bool> SetTimeout(int value)
        {
            // No range check here: zero or negative values reach the reader interface unchanged.
            DocInterface.Instance.Timeout = value;
            return Ok(true);
        }

        /// <summary>
        /// Gibt den aktuellen Timeout bezüglich Transponderfunktionsaufrufe des DOC Readers an
        /// </summary>
        /// <returns>Antwort</returns>
        /// <response code="200">Timeoutzeit</response>         
        [Produces("application/json")]
        [Route("Timeout")]
        [HttpGet]
        [ProducesResponseType(200)]
        public ActionResult<int> GetTimeout()
        {
            return Ok(DocInterface.Instance.Timeout);
        }

        /// <summary>
        /// Initialisiert die Hardware des DOC Readers
        /// </summary>
        /// <returns>Antwort</returns>
        /// <response code="200">gab true bei Erfolg und false bei Nichterfolg zurück</response>   
        [Produces("application/json")]
        [Route("Initialize")]
        [HttpPost]
        [ProducesResponseType(200)]
        public async Task<ActionResult<bool>> PostInitialize()
        {
            // A failed initialization still answers 200 with false, not an error status.
            var result = await DocInterface.Instance.Initialize();
            return Ok(result);
        }

        /// <summary>
        /// Beendet die Hardware des DOC Readers
        /// </summary>
        /// <returns>Antwort</returns>
        /// <response code="200">true bei Erfolg, sonst false</response> 
        [Produces("application/json")]
        [Route("Terminate")]
        [HttpPost]
        [ProducesResponseType(200)]
        public ActionResult<bool> PostTerminate()
        {
            var result = DocInterface.Instance.Terminate();
            return Ok(result);
        }

        /// <summary>
        /// Gibt an, ob der DOC Reader verbunden ist
        /// </summary>
        /// <returns>Antwort</returns>
        /// <response code="200">true bei Verbindung, sonst false</response> 
        [Produces("application/json")]
        [Route("IsConnected")]
        [HttpGet]
        [ProducesResponseType(200)]
        public ActionResult<bool> GetIsConnected()
        {
            var value = DocInterface.Instance.IsConnected;
            return Ok(value);
        }

        /// <summary>
        /// Gibt die Reader-ID und Revision-ID bestehend aus String der Read-Only-Kennung und Hexstring der Revisions-ID des DOC Readers an
        /// </summary>
        /// <returns>Antwort</returns>
        /// <response code="200">Informationen</response>   
        /// <response code="404">Reader-ID konnte nicht bestimmt werden</response> 
        [Produces("application/json")]
        [Route("ReaderInfo")]
        [HttpGet]
        [ProducesResponseType(200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<ReaderIDInfo>> GetReaderID()
        {
            var result =  await DocInterface.Instance.ReaderID();

            // A null result means the reader ID could not be determined, which maps to 404 with
            // {}.
            if (result != null)
            {
                return Ok(result);
            }
            return NotFound(this.emptyDictionary);
        }

        /// <summary>
        /// Führt eine RFID-Transponderidentifikation / RFID-Transponderinventarisierung aus
        /// </summary>
        /// <returns>Antwort</returns>
        /// <response code="200">Informationen</response>   
        /// <response code="404">Keine Transponder detektiert</response>  
        [Produces("application/json")]
        [Route("Identify")]
        [HttpGet]
        [ProducesResponseType(200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<object>> GetIdentify()
        {
            var result = await DocInterface.Instance.Identify();
            if (result != null)
            {
                // The raw result is passed on as object; its shape depends on the configured
                // interface type.
                return Ok(GetIdentifyResultDictionary(result));
            }
            return NotFound(this.emptyDictionary);
        }

        /// <summary>
        /// Liest den Speicher des Transponders gemäß acht verschiedenen Lesemodi per Inventarisierung
        /// </summary>
        /// <returns>Antwort</returns>
        /// <response code="200">true bei Erfolg, sonst false</response>  
        /// <response code="404">Fehler beim Speicherlesevorgang, oder kein Transponder unter der Antenne des Readers</response> 
        [Produces("application/json")]
        [Route("ReadBytes")]
        [HttpGet]
        [ProducesResponseType(200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<ReadBytesResult>> GetReadBytes(ReadBytesParameters _readParams)
        {
            // A null result covers both a failed read and no transponder in the field; only then
            // is 404 returned.
            var result = await DocInterface.Instance.ReadBytes(_readParams);
            if (result != null)
            {
                // The request parameters are echoed back next to the hex data, so a client can
                // match the data to the page and range it asked for.
                var rslt = new ReadBytesResult() {
                    Data = HexConverter.FromByteArray(result),
                    FromByte = _readParams.FromByte,
                    LengthBytes = _readParams.LengthBytes,
                    PageNum = _readParams.PageNum,
                    TagID = _readParams.TagID
                };

                return Ok(rslt);
            }
            return NotFound(this.emptyDictionary);
        }

        /// <summary>
        /// Beschreibt den Speicher des Transponders gemäß zwei verschiedenen Schreibmodi ausgehend von einer Inventarisierung
        /// </summary>
        /// <returns>Antwort</returns>
        /// <response code="200">true bei Erfolg, sonst false</response>  
        /// <response code="404">Fehler beim Speicherlesevorgang, oder kein Transponder unter der Antenne des Readers</response>   
        [Produces("application/json")]
        [Route("WriteBytes")]
        [HttpPost]
        [ProducesResponseType(200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<WriteBytesResult>> PostWriteData(WriteBytesParameters _writeParams)
        {
            var result = await DocInterface.Instance.WriteBytes(_writeParams);
            // WriteBytes only reports success or failure, so the written data in the answer is
            // taken from the request.
            if (result)
            {
                var rslt = new WriteBytesResult()
                {
                    TagID = _writeParams.TagID,
                    Data = _writeParams.Data,
                    FromByte = _writeParams.FromByte,
                    PageNum = _writeParams.PageNum
                };

                return Ok(rslt);                
            }
            return NotFound(this.emptyDictionary);
        }

        /// <summary>
        /// Führt auf zyklische Weise ohne Stoppmöglichkeit eine RFID-Transponderidentifikation / RFID-Transponderinventarisierung  unter Verwendung von SSEs aus
        /// </summary>
        /// <param name="_parameters">Parameter</param>
        /// <returns>Antwort</returns>
        /// <response code="200">Erfolg</response>
        [HttpGet]
        [Route("IdentifyCycle")]
        public async Task GetIdentifyCycleMillis(CycleParameters _parameters)
        {
            // Headers have to be set before the first write below, because once the body is
            // written the response has started and the headers can no longer be changed.
            this.Response.Headers.Add("Content-Type", "text/event-stream");
            this.Response.Headers.Add("Cache-Control", "no-cache");
            this.Response.Headers.Add("Connection", "keep-alive");
            this.Response.StatusCode = 200;
            // retry directive definiert die Client-seitige neuverbindungszeit im Falle von unerwarteten
            // Trennungen, empfohlene reconnection time 5 Sekunden, hier 5000 Millisekunden
            // Pflicht diese vor anderen Non-Comment-Nachrichten an den Clienten zuschicken
            await this.Response.WriteAsync("retry: 5000\n");
            await this.Response.Body.FlushAsync();

            // NumTries of zero or less means no limit: the loop then runs until the client
            // disconnects, and countTries never advances.
            int countTries = 0; 
            while (!this.HttpContext.RequestAborted.IsCancellationRequested)
            {
                if (_parameters.NumTries > 0 && countTries >= _parameters.NumTries)
                {
                    break;
                }

                // Without a result only this blank line is sent; with an empty data buffer it
                // dispatches no event but still writes to the connection each cycle.
                string toSend = "\n\n"; // event is dispatched after two successive newlines

                ///////////////////////////////////////////////////////////////////////////
                /// Identify
                var result = await DocInterface.Instance.Identify();

                if (result != null)
                {               
                    // Construct valid event source format
                    toSend = $"data:{JsonSerializer.Serialize(GetIdentifyResultDictionary(result))}" + toSend;
                }                
                //////////////////////////////////////////////////////////////////


                var bytes = Encoding.ASCII.GetBytes(toSend);
                // JsonSerializer's default encoder escapes non-ASCII characters, so ASCII encoding
                // loses nothing from the JSON.
                await this.Response.Body.WriteAsync(bytes, 0, bytes.Length);
                // Flushing each cycle delivers the event right away instead of when the buffer
                // fills.
                await this.Response.Body.FlushAsync();

                if (_parameters.NumTries > 0)
                {
                    countTries++;
                }

                // The delay also runs after the last counted try. With NumTries 3 and IntervalMs
                // 1000 that is three identifies and about 3 s of waiting before "completed". An
                // abort is noticed only at the next loop check.
                await Task.Delay(TimeSpan.FromMilliseconds(_parameters.IntervalMs));
            }

            // A named final event lets clients tell a finished run from a dropped connection,
            // after which an SSE client would reconnect after the 5000 ms retry.
            await this.Response.WriteAsync("event: completed\ndata:\n\n");
            this.Response.Body.Close();
        }

        /// <summary>
        /// Builds the JSON shape per interface type: HF gives one TagID, UHF gives a list with PC,
        /// UII, antenna and RSSI per tag. Any other type yields only interfaceType.
        /// </summary>
        private Dictionary<string, object> GetIdentifyResultDictionary(object _identifyResult)
        {
            Dictionary<string, object> result = new Dictionary<string, object>()
            {
                { "interfaceType", DocInterface.Instance.InterfaceType }
            };

            // HF detection
            if (DocInterface.Instance.InterfaceType == (int)quaviVan.DocInterfaceControl.DocInterface.InterfaceTypes.HF_CRR33001)
            {
                var hfScanResult = _identifyResult as HfScanResultInfo;
                result.Add("scanResult", new Dictionary<string, object>() {
                    {"TagID", hfScanResult.TagID_Hex }
                });
            }

            // UHF detection
            if (DocInterface.Instance.InterfaceType == (int)quaviVan.DocInterfaceControl.DocInterface.InterfaceTypes.UHF_CRR41001)
            {            
                List<Dictionary<string, object>> tagInfo = new List<Dictionary<string, object>>();
                var uhfScanResult = _identifyResult as UhfScanResultInfo;
                foreach (var element in uhfScanResult.TagInfoList)
                {
                    var tagInfoElement = new Dictionary<string, object>()
                    {
                        { "TagID", new Dictionary<string, object>() {
                            { "PC", HexConverter.FromByteArray(element.UII.PC) },
                            { "UII", element.UII.UII_Hex } } },
                        { "antennaNumber", element.AntennaNumber }
                    };               

                    // System.Text.Json throws on NaN by default, so a missing RSSI is sent as its
                    // string form instead of a number.
                    if (!double.IsNaN(element.RSSI))
                    {
                        tagInfoElement.Add("RSSI", element.RSSI);
                    }
                    else
                    {
                        tagInfoElement.Add("RSSI", element.RSSI.ToString());
                    }


                    tagInfo.Add(tagInfoElement);
                }
                result.Add("scanResult", tagInfo);
            }
            return result;
        }
    }
}
