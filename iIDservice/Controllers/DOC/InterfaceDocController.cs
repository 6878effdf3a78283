using iIDservice.Models;
using iIDservice.ReaderInterfaces;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;

namespace iIDservice.Controllers.DOC
{
    [ApiKey.ApiKey]
    [Route("api/iidservice/doc/interface")]
    public class InterfaceDocController: Controller
    {
        private readonly Dictionary<object, object> emptyDictionary = new Dictionary<object, object>();

        /// <summary>
        /// Gibt alle aktuellen Einstellungen des InterfaceDOC Readers an
        /// </summary>
        /// <returns>Antwort</returns>
        /// <response code="200">Einstellungen</response>
        /// <response code="404">Interface nicht gefunden</response>
        [Produces("application/json")]
        [Route("CurrentSettings")]
        [HttpGet]
        [ProducesResponseType(200)]
        [ProducesResponseType(404)]
        public ActionResult<DocInterfaceParameters> GetCurrentSettings()
        {
            var currentParameters = DocInterface.Instance.InterfaceParameters;
            // ValidateParameters returns one message per field; a field counts as valid when its
            // message contains "OK".
            Dictionary<string, string> result = DocInterfaceParameters.ValidateParameters(currentParameters);

            // Stored settings that fail validation are reported as 404 instead of being returned
            // as if usable.
            if (result["PortName"].Contains("OK") && result["PortType"].Contains("OK") 
                && result["InterfaceType"].Contains("OK"))
            {
                return Ok(currentParameters);
            }
            return NotFound(this.emptyDictionary);
        }

        /// <summary>
        /// Stellt die Parameter des InterfaceDOCs bezüglich Portverbindung und Frequenzband ein
        /// </summary>
        /// <param name="input" example="{ &quot;PortName&quot;: &quot;COM8&quot;, &quot;PortType&quot;: &quot;VCP&quot;, &quot;InterfaceType&quot;: &quot;UHF_CRR41001&quot; } ">Eingabe</param>
        /// <returns>Antwort</returns>
        /// <response code="200">Erfolg</response>
        /// <response code="400">Ungültige Portverbindung</response>
        /// <response code="400">Ungültiges Frequenzband</response>
        /// <response code="400">Ungültiges Formatpaar</response>
        [Produces("application/json")]
        [Route("CurrentSettings")]
        [HttpPost]
        [ProducesResponseType(200)]
        [ProducesResponseType(400)]
        public ActionResult<DocInterfaceParameters> PostCurrentSettings(DocInterfaceParameters input)
        {
            // Validation runs before anything is stored. If any of the three fields fails, the
            // singleton keeps its previous parameters and all messages are returned as the 400
            // body.
            Dictionary<string, string> result = DocInterfaceParameters.ValidateParameters(input);

            if (result["PortName"].Contains("OK") && result["PortType"].Contains("OK")
                 && result["InterfaceType"].Contains("OK"))
            {
                DocInterface.Instance.InterfaceParameters = input;
                // Answers with the value read back from the singleton rather than the input.
                return Ok(DocInterface.Instance.InterfaceParameters);
            }
            return BadRequest(result);
        }

        /// <summary>
        /// Gibt alle möglichen Einstellungsoptionen des InterfaceDOC Readers an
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
            Dictionary<string, object> possibleInputs = DocInterfaceParameters.CreatePossibleInputs();
            // A null options table is reported as 404 with {}.
            if (possibleInputs == null)
            {
                return NotFound(this.emptyDictionary);
            }
            return Ok(possibleInputs);
        }
    }
}
