using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using quaviVan.Utils;
using quaviVan.Utils.HelperFunctions;

namespace iIDservice.Models
{
    /// <summary>
    /// Defines available methods of communication to the reader over SPC as well as necessary parameters to do so.
    /// </summary>
    public class SpcInterfaceParameters
    {
        /// <summary>
        /// Specification of the port name where the reader is connected as a <see cref="string"/>.
        /// The COM port (Windows) or the USB port (OSX) resembles a serial port, the interface type is the serial interface type.
        /// </summary>
        public string PortName { get; set; } = "COM1";

        /// <summary>
        /// Which kind of interface to use.
        /// Currently serial, bluetooth or USB port are supported.
        /// </summary>
        [Required]
        public int PortType { get; set; } = 4;

        /// <summary>
        /// Helper method to conditionally define the kind of input accepted.
        /// </summary>
        /// <returns></returns>
        internal static Dictionary<string, dynamic?>? CreatePossibleInputs()
        {
            var possibleInputs = new Dictionary<string, dynamic?>();

            try
            {
                possibleInputs.Add(nameof(PortName), InterfaceCommunicationSettings.GetAvailablePortNames());
                // These are the only PortType values that ValidateParameters accepts, so keep the
                // two lists in step.
                possibleInputs.Add(nameof(PortType), new Dictionary<string, int>
                {
                    { "Serial", 0 },
                    { "Bluetooth", 2 },
                    { "USB", 4 }
                });
            }
            catch (System.Exception e)
            {
                // On any failure the caller gets null rather than a partly filled dictionary, and
                // the error is logged only as information.
                possibleInputs = null;
                Helpers.Tracer.Instance.LogMessage(Helpers.Tracer.Log_Type.INFORMATION, "SpcInterfaceParameters.CreatePossibleInputs: " + e.Message);
            }

            return possibleInputs;
        }

        /// <summary>
        /// Returns one OK or ERROR entry each for PortName and PortType, and never returns null.
        /// Unlike CreatePossibleInputs, an exception from GetAvailablePortNames reaches the caller.
        /// </summary>
        internal static Dictionary<string, string>? ValidateParameters(SpcInterfaceParameters input)
        {
            var result = new Dictionary<string, string>();

            var isValidPortName = false;
            var possiblePortNames = InterfaceCommunicationSettings.GetAvailablePortNames();
            foreach (var portName in possiblePortNames)
            {
                // The match is exact and case-sensitive, so "com1" does not match "COM1". A null
                // PortName never matches.
                if (input.PortName != null && portName.Equals(input.PortName))
                {
                    isValidPortName = true;
                    break;
                }
            }
            // PortType 4 (USB) does not need a listed port name.
            if (!isValidPortName && input.PortType != 4)
                result.Add(nameof(PortName), "ERROR");
            else
                result.Add(nameof(PortName), "OK");

            switch (input.PortType)
            {
                case 2:
                    result.Add(nameof(PortType), "OK");
                    break;
                case 0:
                    result.Add(nameof(PortType), "OK");
                    break;
                // This replaces the PortName entry added above, so USB always reports PortName as
                // OK.
                case 4:
                    result.Add(nameof(PortType), "OK");
                    //Since we're using USB the PortName is irrelevant anyway.
                    result[nameof(PortName)] = "OK";
                    break;
                default:
                    result.Add(nameof(PortType), "ERROR");
                    break;
            }

            return result;
        }
    }
}
