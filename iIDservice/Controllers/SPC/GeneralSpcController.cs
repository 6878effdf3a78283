using quaviVan.Utils;
using quaviVan.Utils.HelperFunctions;
using iIDservice.ApiKey;
using iIDservice.Models;
using iIDservice.ReaderInterfaces;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace iIDservice.Controllers.SPC
{
    /// <summary>
    /// Controller handling SPC communication with the reader.
    /// This controller is for all general SPC settings like UARTs and USB interface.
    /// </summary>
    [ApiKey]
    [Route("api/iidservice/spc")]
    public class GeneralSpcController : Controller
    {
        /// <summary>
        /// Static, so shared by all requests; they number SSE event ids per event kind and are
        /// reset only by Initialize.
        /// </summary>
        private static int m_heartbeatCounter = 0;
        private static int m_rawDataCounter = 0;
        private readonly Dictionary<object, object> emptyDictionary = new Dictionary<object, object>();
        /// <summary>
        /// Serializes writes to this request's Response between the streaming loop and the reader
        /// event handlers; it is per controller instance, so it guards this response only.
        /// </summary>
        private readonly SemaphoreSlim m_writeLock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Initialize the SPC communication layer.
        /// Input data is an object containing the necessary settings for the SPC protocol.
        /// Before using this method make sure to disable SPC auto start in the memory mapping subsystem.
        /// It will not be possible to start SPC interface if it's already started.
        /// </summary>
        /// <returns>true if the SPC communications layer was successfully initialized, false otherwise.</returns>
        /// <remarks>
        /// ***NOTE*** Currently support only SPC over USB using this application.
        /// </remarks>>
        // Example Request:
        // {
        //     "UseMssProtocol": true,
        //     "SpcDataPrefix": "",
        //     "SpcDataSufix": "\r\n"
        // }
        [Produces("application/json")]
        [Route("Initialize")]
        [HttpPost]
        [ProducesResponseType(200)]
        public async Task<ActionResult<bool>> PostInitialize(SpcProtocolParameters _spcProtocolParams)
        {
            // Reset before initializing so event ids of a new session start again at 0.
            m_heartbeatCounter = 0;
            m_rawDataCounter = 0;
            bool bResult = await SpcInterface.Instance.Initialize(_spcProtocolParams);
            return Ok(bResult);
        }

        /// <summary>
        /// Terminates the SPC communication layer.
        /// </summary>
        /// <returns>true if the SPC communications layer was successfully terminated, false otherwise.</returns>
        // Example Request:
        //
        // POST /api/iidservice/spc/Terminate
        // 
        [Produces("application/json")]
        [Route("Terminate")]
        [HttpPost]
        [ProducesResponseType(200)]
        public ActionResult<bool> PostTerminate()
        {
            bool bResult = SpcInterface.Instance.Terminate();
            return Ok(bResult);
        }

        /// <summary>
        /// Is the SPC communications layer initialized.
        /// </summary>
        /// <returns>true if the SPC communications layer was initialized, false otherwise.</returns>
        // Example Request:
        //
        // GET /api/iidservice/spc/IsInitialized
        // 
        [Produces("application/json")]
        [Route("IsInitialized")]
        [HttpGet]
        [ProducesResponseType(200)]
        public ActionResult<bool> GetIsInitialized()
        {
            bool bResult = SpcInterface.Instance.IsInitialized;
            return Ok(bResult);
        }

        /// <summary>
        /// Get the last heartbeat that was received by the reader.
        /// </summary>
        /// <returns>The most recent heartbeat.</returns>
        /// <remarks>
        /// ***NOTE*** When a script is not running no "script name" is transmitted by the reader.
        /// </remarks>>
        // Example Response:
        // {
        //     "timestamp": "2021-03-31T07:19:28.6304504Z",
        //     "readerID": 204874212,
        //     "batteryStatus": "Not_Chargeable",
        //     "scriptName": "MyScript.py"
        // }
        [Produces("application/json")]
        [Route("LastHeartbeat")]
        [HttpGet]
        [ProducesResponseType(200)]
        [ProducesResponseType(404)]
        public ActionResult<SpcHeartbeatResult> GetLastHeartbeat()
        {
            ReaderHeartbeat? lastHeartbeat = SpcInterface.Instance.LastHeartbeat;
            if (lastHeartbeat != null)
            {
                return Ok(new SpcHeartbeatResult
                {
                    ReaderID = lastHeartbeat.ReaderID,
                    ScriptName = lastHeartbeat.ScriptName,
                    BatteryStatus = lastHeartbeat.BatteryStatus.ToString(),
                    Timestamp = lastHeartbeat.Timestamp
                });
            }
            else
            {
                return NotFound(emptyDictionary);
            }
        }

        /// <summary>
        /// Retrieve sensor data from the reader.
        /// </summary>
        /// <returns>A raw response comprising of the reader heartbeat and the most recent reader response message.</returns>
        // Example Response:
        //
        // {
        //     "RawResponse": 61,46,56,34,20,75,49,64,73,73,77,4,0,63,1,0,2,0,7,6,5,4,3,4,14,224,0,0,
        //     "RequestSucceeded": true,
        //     "ModbusAnswerType": "ERROR",
        //     "ModbusServiceLayerId": [
        //       1,
        //       0
        //     ],
        //     "ErrorCode": "INTERNAL_ERROR",
        //     "ReceivedConfigData": [],
        //     "ReceivedSensorData": [],
        //     "ReaderHeartbeat": {
        //       "Timestamp": "2021-03-30T15:16:13.8976605Z",
        //       "ReaderID": 959876012,
        //       "BatteryStatus": "Not_Chargeable",
        //       "ScriptName": "MyScript.py"
        //     }
        // }
        [Produces("application/json")]
        [Route("Receive")]
        [HttpGet]
        [ProducesResponseType(200)]
        [ProducesResponseType(404)]
        public ActionResult<RawDataReceived> GetRawData()
        {
            RawDataReceived? rawData = SpcInterface.Instance.Data;
            if (rawData != null)
            {
                return Ok(rawData);
            }
            return NotFound(emptyDictionary);
        }

        /// <summary>
        /// Send a data framme to the reader via ASCII encoding.
        /// </summary>
        /// <returns>An empty object.</returns>
        [Produces("application/json")]
        [Route("SendSpcRequestASCII")]
        [HttpPost]
        [ProducesResponseType(200)]
        public ActionResult PostSendCommandASCII(string Request)
        {
            SpcInterface.Instance.SendCommandSPC(AsciiConverter.ToByteArray(Request));
            return Ok(emptyDictionary);
        }

        /// <summary>
        /// Send a data framme to the reader via HEX encoding.
        /// </summary>
        /// <returns>An empty object.</returns>
        [Produces("application/json")]
        [Route("SendSpcRequestBytes")]
        [HttpPost]
        [ProducesResponseType(200)]
        public ActionResult PostSendCommandHex(string RequestHex)
        {
            SpcInterface.Instance.SendCommandSPC(HexConverter.ToByteArray(RequestHex));
            return Ok(emptyDictionary);
        }

        /// <summary>
        /// Receive heartbeats and data updates from the reader
        /// </summary>
        // Example of a Reader Heartbeat Response:
        //
        // event: readerHeartbeat  
        // id: 0
        // data:{"timestamp":"2021-03-31T07:10:28.5871183Z","readerID":204874212,"batteryStatus":"Not_Chargeable","scriptName":"MyScript.py"}
        // 
        // Example of a Reader Raw Data Response:
        //
        // event: readerRawData
        // id: 0
        // data:{"RawResponse":[60,01,00,00,00,00,00,02,02,00,00],"RequestSucceeded":false,"ModbusAnswerType":"NO_VALID_ANSWER","ModbusServiceLayerId":[0,0],"ErrorCode":"NO_ERROR","ReceivedConfigData":[],"ReceivedSensorData":[],"ReaderHeartbeat":{"timestamp":"2021-03-30T15:28:48.9360209Z","readerID":959876012,"batteryStatus":"Not_Chargeable","scriptName":"MyScript.py"}}
        [HttpGet]
        [Route("ReceiveUpdates")]
        public async Task GetReceiveData(SpcReceiveParameters _receiveParams)
        {
            // Negative timeouts become 5000; small positive values are raised by the Math.Max
            // floors below.
            if (_receiveParams.HeartbeatTimeoutMs < 0)
                _receiveParams.HeartbeatTimeoutMs = 5000;

            Response.Headers.Add("Content-Type", "text/event-stream");
            Response.Headers.Add("Cache-Control", "no-cache");
            Response.Headers.Add("Connection", "keep-alive");
            Response.StatusCode = 200;
            await Response.WriteAsync("retry: 5000\n");
            await Response.Body.FlushAsync();

            // Handlers are attached only after the preamble is flushed, so their events follow it.
            // If SPC is not initialized, the stream ends after the retry line with no events.
            if (SpcInterface.Instance.IsInitialized)
            {
                SpcInterface.Instance.ReaderHeartbeatReceived += SSE_ReaderHeartbeatReceived;
                SpcInterface.Instance.RawDataReceived += SSE_RawDataReceived;
            }
            else
                return;

            //the reader's events write to the response from the reader's thread: they get the response only while this waits
            bool isConnected = true;
            // The lock stays held while the loop runs and is released only around each delay,
            // which is the only window in which the handlers can write.
            await m_writeLock.WaitAsync();
            try
            {
                var startTime = DateTime.Now;
                // The first heartbeat gets at least 5000 ms: HeartbeatTimeoutMs 1000 gives 5000,
                // while 8000 stays 8000.
                int heartbeatTimeout = Math.Max(_receiveParams.HeartbeatTimeoutMs, 5000);
                //wait for first heartbeat till cancelled or timeout
                while (!HttpContext.RequestAborted.IsCancellationRequested)
                {
                    var timeDelta = DateTime.Now - startTime;
                    if (timeDelta.TotalMilliseconds > heartbeatTimeout)
                    {
                        // Id -1 marks this synthetic event apart from the counter ids starting at
                        // 0. This return still runs the finally block, but it skips Terminate.
                        await Response.WriteAsync("event: readerHeartbeat\nid: -1\ndata:Connection lost\n\n");
                        await Response.Body.FlushAsync();
                        Response.Body.Close();
                        return;
                    }
                    // Each Release is followed by WaitAsync, so the lock is held at every check
                    // and when finally releases it.
                    m_writeLock.Release();
                    await Task.Delay(TimeSpan.FromMilliseconds(_receiveParams.UpdateReportIntervalMs));
                    await m_writeLock.WaitAsync();
                    if (SpcInterface.Instance.LastHeartbeat != null)
                        break; //wait for connection cancelled or timeout
                }

                //wait for heartbeat till cancelled or timeout
                heartbeatTimeout = Math.Max(_receiveParams.HeartbeatTimeoutMs, 2000);
                // In the running phase a heartbeat counts as stale after at least 2000 ms: 500
                // becomes 2000.
                while (!HttpContext.RequestAborted.IsCancellationRequested && isConnected)
                {
                    m_writeLock.Release();
                    await Task.Delay(TimeSpan.FromMilliseconds(_receiveParams.UpdateReportIntervalMs));
                    await m_writeLock.WaitAsync();
                    var lastHeartbeat = SpcInterface.Instance.LastHeartbeat; //save value before checking since it can be set to null at any time from SPC thread.
                    if (lastHeartbeat != null)
                    {
                        TimeSpan timeDelta = DateTime.Now - lastHeartbeat.Timestamp;
                        // For example, with a 2000 ms threshold a heartbeat stamped 2500 ms ago
                        // ends the stream as lost.
                        if (timeDelta.TotalMilliseconds > heartbeatTimeout)
                        {
                            isConnected = false;
                        }
                    }
                    else
                    {
                        isConnected = false;
                    }
                    if (!isConnected)
                    {
                        await Response.WriteAsync("event: readerHeartbeat\nid: -1\ndata:Connection lost\n\n");
                    }
                    // Flushes every interval, pushing out whatever the handlers wrote during the
                    // delay.
                    await Response.Body.FlushAsync();
                }
            }
            finally
            {
                // Detaching in finally keeps the handlers from writing to this response after the
                // request ends, whether by abort, timeout or exception.
                SpcInterface.Instance.ReaderHeartbeatReceived -= SSE_ReaderHeartbeatReceived;
                SpcInterface.Instance.RawDataReceived -= SSE_RawDataReceived;
                m_writeLock.Release();
            }

            if (!isConnected)
            {
                // The reader is terminated only after a heartbeat loss in the running phase, not
                // when the client disconnects.
                SpcInterface.Instance.Terminate();
            }
            Response.Body.Close();
        }

        private string GetHeartbeatStringSSE(ReaderHeartbeat _heartbeat)
        {
            var hbResult = new SpcHeartbeatResult()
            {
                ReaderID = _heartbeat.ReaderID,
                ScriptName = _heartbeat.ScriptName,
                BatteryStatus = _heartbeat.BatteryStatus.ToString(),
                Timestamp = _heartbeat.Timestamp
            };
            // camelCase names match the documented event examples.
            string jsonString = JsonSerializer.Serialize(hbResult, new JsonSerializerOptions()
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase
            });

            // Post-increment, so the first heartbeat event carries id 0.
            return String.Format("event: readerHeartbeat\nid: {0}\ndata:{1}\n\n", m_heartbeatCounter++, jsonString);
        }

        private string GetRawDataStringSSE(RawDataReceived _rawData)
        {
            string jsonString = JsonSerializer.Serialize(_rawData, new JsonSerializerOptions()
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase
            });

            return String.Format("event: readerRawData\nid: {0}\ndata:{1}\n\n", m_rawDataCounter++, jsonString);
        }

        private void SSE_ReaderHeartbeatReceived(object _sender, ReaderHeartbeat _heartbeat)
        {
            // Handlers are synchronous and run on the reader's thread, so this blocks that thread
            // until the request loop releases the lock during its delay.
            m_writeLock.Wait();
            try
            {
                // Blocking on the write keeps the lock held until the write is done. Failures,
                // such as writing to a closed response, are logged and not passed back to the
                // reader's thread.
                Response.WriteAsync(GetHeartbeatStringSSE(_heartbeat)).GetAwaiter().GetResult();
            }
            catch (Exception e)
            {
                Helpers.Tracer.Instance.LogMessage(Helpers.Tracer.Log_Type.ERROR, "SpcInstance_ReaderHeartbeatReceived: " + e.Message);
            }
            finally
            {
                m_writeLock.Release();
            }
        }

        private void SSE_RawDataReceived(object _sender, RawDataReceived _rawData)
        {
            m_writeLock.Wait();
            try
            {
                Response.WriteAsync(GetRawDataStringSSE(_rawData)).GetAwaiter().GetResult();
            }
            catch (Exception e)
            {
                Helpers.Tracer.Instance.LogMessage(Helpers.Tracer.Log_Type.ERROR, "SpcInstance_RawDataReceived: " + e.Message);
            }
            finally
            {
                m_writeLock.Release();
            }
        }

    }
}
