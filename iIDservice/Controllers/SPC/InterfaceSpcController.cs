using iIDservice.Models;
using iIDservice.ReaderInterfaces;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;

namespace iIDservice.Controllers.SPC
{
    [ApiKey.ApiKey]
    [Route("api/iidservice/spc/interface")]
    public class InterfaceSpcController : Controller
    {
        private readonly Dictionary<object, object> emptyDictionary = new Dictionary<object, object>();

        /// <summary>
        /// Gibt alle aktuellen Einstellungen des InterfaceSPC Readers an
        /// </summary>
        /// <returns>Antwort</returns>
        /// <response code="200">Einstellungen</response>
        /// <response code="404">Interface nicht gefunden</response>      
        [Produces("application/json")]
        [Route("CurrentSettings")]
        [HttpGet]
        [ProducesResponseType(200)]
        [ProducesResponseType(404)]
        public ActionResult<object> GetCurrentSettings()
        {
            var currentParameters = SpcInterface.Instance.InterfaceParameters;
            // Only PortName and PortType are checked here; a field counts as valid when its
            // message contains "OK".
            Dictionary<string, string> result = SpcInterfaceParameters.ValidateParameters(currentParameters);

            // Stored settings that fail validation are reported as 404 instead of being returned.
            if (result["PortName"].Contains("OK") && result["PortType"].Contains("OK"))
            {
                return Ok(currentParameters);
            }
            return NotFound(this.emptyDictionary);
        }       

        /// <summary>
        /// Stellt die Portverbindungseinstellungen des InterfaceSPC Readers ein
        /// </summary>
        /// <param name="input" example="{ &quot;PortName&quot;: &quot;COM1&quot;, &quot;PortType&quot;: &quot;SERIAL&quot; } ">Eingabe</param>
        /// <returns>Antwort</returns>
        /// <response code="200">Erfolg</response>
        /// <response code="400">Ungültige Portverbindung</response>        
        [Produces("application/json")]
        [Route("CurrentSettings")]
        [HttpPost]
        [ProducesResponseType(200)]
        [ProducesResponseType(400)]
        public ActionResult<object> PostCurrentSettings(SpcInterfaceParameters input)
        {
            // Validation runs first; on failure the singleton keeps its previous parameters and
            // all messages go back as the 400 body.
            Dictionary<string, string> result = SpcInterfaceParameters.ValidateParameters(input);

            if (result["PortName"].Contains("OK") && result["PortType"].Contains("OK"))
            {
                SpcInterface.Instance.InterfaceParameters = input;
                // Answers with the input as given, not a value read back from the singleton.
                return Ok(input);
            }
            return BadRequest(result);
        }

        /// <summary>
        /// Gibt alle möglichen Einstellungsoptionen des InterfaceSPC Readers an
        /// </summary>
        /// <returns>Antwort</returns>
        /// <response code="200">Möglichkeiten</response> 
        /// <response code="404">Fehler bei Anfertigung der Möglichkeiten</response>      
        [Produces("application/json")]
        [Route("PossibleSettings")]
        [HttpGet]
        [ProducesResponseType(200)]
        [ProducesResponseType(404)]
        public ActionResult<object> GetPossibleSettings()
        {
            Dictionary<string, object> possibleInputs = SpcInterfaceParameters.CreatePossibleInputs();
            // A null options table is reported as 404 with {}.
            if (possibleInputs == null)
            {
                return NotFound(this.emptyDictionary);
            }
            return Ok(possibleInputs);
        }
    }
}
