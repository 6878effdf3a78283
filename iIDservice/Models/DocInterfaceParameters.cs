/*
 * Describes the reader connection settings a client can send, lists the choices a client may pick
 * from, and checks a submitted set against those choices. CreatePossibleInputs reads the port
 * names the host currently offers and pairs them with fixed name-to-code maps for port type and
 * interface type. ValidateParameters queries the same port list and returns one OK or ERROR entry
 * for each field it checks.
 */
using quaviVan.Utils;
using iIDservice.Helpers;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace iIDservice.Models
{
    /// <summary>
    /// The defaults describe a USB connection (port type 4) on the HF interface. A ProtocolType of
    /// -1 leaves the protocol to be derived from the interface type when DocInterface stores the
    /// settings.
    /// </summary>
    public class DocInterfaceParameters
    {
        /// <summary>
        /// Gets or sets the name of the port.
        /// </summary>
        public string PortName { get; set; } = "COM1";
        /// <summary>
        /// Gets or sets the type of the port.
        /// </summary>
        [Required]
        public int PortType { get; set; } = 4;
        /// <summary>
        /// Gets or sets the type of the interface.
        /// </summary>
        [Required]
        public int InterfaceType { get; set; } = SystemFamilyConstants.Interface_1356;
        /// <summary>
        /// Gets or sets the type of the protocol.
        /// </summary>
        public int ProtocolType { get; set; } = -1;

        /// <summary>
        /// Creates the possible inputs.
        /// </summary>
        /// <returns></returns>
        internal static Dictionary<string, object> CreatePossibleInputs()
        {
            var possibleInputs = new Dictionary<string, object>();

            try
            {
                possibleInputs.Add("PortName", InterfaceCommunicationSettings.GetAvailablePortNames());
                // These codes are the same ones ValidateParameters accepts for PortType: 0, 2 and
                // 4.
                possibleInputs.Add("PortType", new Dictionary <string, int> { { "Serial", 0 }, { "Bluetooth", 2 }, { "USB", 4 } });
                possibleInputs.Add("InterfaceType", new Dictionary<string, int> { { "HF", SystemFamilyConstants.Interface_1356 }, { "UHF", SystemFamilyConstants.Interface_868 } });
            }
            catch (Exception e)
            {
                // Any failure while querying ports discards the partly filled map, so callers get
                // either all three entries or null.
                possibleInputs = null;
                Tracer.Instance.LogMessage(Tracer.Log_Type.INFORMATION, "DocInterfaceParameters.CreatePossibleInputs: " + e.Message);
            }
            return possibleInputs;
        }

        /// <summary>
        /// Validates the parameters.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns></returns>
        internal static Dictionary<string, string> ValidateParameters(DocInterfaceParameters input)
        {
            // The input is dereferenced without a check, so callers must pass a non-null object.
            // Each key is added exactly once per call.
            Dictionary<string, string> valRes = new Dictionary<string, string>();

            bool IsPortOk = false;
            // The port list is queried again on every call, so a port that has gone away since the
            // client loaded the choices fails here. A null PortName never matches.
            foreach(var name in InterfaceCommunicationSettings.GetAvailablePortNames())
            {
                if (input.PortName != null && name.Equals(input.PortName))
                {
                    IsPortOk = true;
                    break;
                }
            }
            // Port type 4 passes whatever the name. For example, PortType 0 with "COM9" missing
            // from the list gives PortName ERROR and PortType OK.
            if (!IsPortOk && input.PortType != 4) valRes.Add("PortName", "ERROR"); else valRes.Add("PortName", "OK");
            switch (input.PortType)
            {
                case 2:
                    valRes.Add("PortType", "OK");
                    break;
                case 0:
                    valRes.Add("PortType", "OK");
                    break;
                case 4:
                    valRes.Add("PortType", "OK");
                    valRes["PortName"] = "OK";
                    break;
                default:
                    valRes.Add("PortType", "ERROR");
                    break;
            }
            // ProtocolType is not checked. Only the two interface constants pass.
            switch (input.InterfaceType)
            {
                case SystemFamilyConstants.Interface_868:
                case SystemFamilyConstants.Interface_1356:
                    valRes.Add("InterfaceType", "OK");
                    break;
                default:
                    valRes.Add("InterfaceType", "ERROR");
                    break;
            }
            return valRes;
        }
    }
}
