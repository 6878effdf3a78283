using System;

namespace quaviVan.Utils
{
    /// <summary>
    /// Defines the physical size with which a sensor channel 
    /// measures a given quantity
    /// </summary>
    ///
    public enum SensorPhysicalSizes
    {
        // For DigIN and DigOUT
        IO,

        /// <summary>
        /// Sensor value represents tempearture
        /// </summary>
        Temperature,

        /// <summary>
        /// Sensor value represents Relative Humidity 
        /// </summary>
        RelativeHumidity,

        /// <summary>
        /// Sensor value represents Water Content
        /// </summary>
        WaterContent,

        /// <summary>
        /// Sensor value is proportional to Air Pressure
        /// </summary>
        AirPressure,

        /// <summary>
        /// Sensor value represents Tension
        /// </summary>
        ElecVoltage,

        /// <summary>
        /// Sensor value represents Electric Intensity
        /// </summary>
        ElecCurrent,

        /// <summary>
        /// Sensor value represents Electric Charge
        /// </summary>
        ElecCharge,

        /// <summary>
        /// Sensor value represents Electric Resistance
        /// </summary>
        ElecResistance,

        /// <summary>
        /// Sensor value represents Acceleration
        /// </summary>
        Acceleration,

        /// <summary>
        /// Sensor value represents Inclination
        /// </summary>
        Inclination,

        /// <summary>
        /// Sensor value represents Luminous Intensity
        /// </summary>
        LightIntensity,

        /// <summary>
        /// Sensor value measures UV Index 
        /// </summary>
        UVindex,

        /// <summary>
        /// Sensor value measures Force
        /// </summary>
        Force,

        /// <summary>
        /// Sensors values represents Torque
        /// </summary>
        Torque,

        /// <summary>
        /// Sensor value represents Weight
        /// </summary>
        Weight,

        /// <summary>
        /// Root Mean Square value
        /// </summary>
        RMS,


        /// <summary>
        /// Unknown measurement quantity
        /// </summary>
        UNKNOWN
    }
}
