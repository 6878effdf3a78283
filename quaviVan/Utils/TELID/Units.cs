/*
 * Lists measurement units for TELID, grouped in regions that follow the quantities of
 * SensorPhysicalSizes in the same order, leaving out IO and RMS. No member has an explicit value,
 * so each takes its position as its integer, counted from 0. Temp_GradCelsius is 0, and inserting
 * or reordering a member shifts every later value.
 */
using System;
using System.Collections.Generic;

namespace quaviVan.Utils.TELID
{
    /// <summary>
    /// List of known units for TELID
    /// </summary>
    enum Units
    {
        #region Temperature units 

        /// <summary>
        /// Celsius Degree (0°C = 273.15 K)
        /// </summary>
        Temp_GradCelsius,

        /// <summary>
        /// Fahrenheit Degreee (0°F = 255.37 K)
        /// </summary>
        Temp_GradFahrenheit,

        /// <summary>
        /// Kelvin
        /// </summary>
        Temp_Kelvin,

        /// <summary>
        /// Rankine Degree (1°Ra = 0.5555555555556 K)
        /// </summary>
        Temp_GradRankine,
        #endregion  end Temperature Units

        #region Relative Humidity unit
        /// <summary>
        /// RH_Percentage is 4, because the four temperature units before it take 0 to 3.
        /// </summary>
        RH_Percentage,
        #endregion

        #region Volumetric Water Content unit
        WC_VWC,
        #endregion

        #region Atmospheric Pressure units
        /// <summary>
        /// The pressure units run from 6 for AP_bar to 14 for AP_mmHg. A unit added here raises
        /// every later value by one.
        /// </summary>
        AP_bar,
        AP_mbar,
        AP_psi,
        AP_MPa,
        AP_kPa,
        AP_hPa,
        AP_Pa,
        AP_atm,
        AP_mmHg,
        #endregion

        #region Electric Tension units
        EV_Volts,
        EV_mVolts,
        EV_microVolts,
        EV_nV,
        #endregion

        #region Electric Current units
        EC_Amp,
        EC_mA,
        EC_microA,
        #endregion

        #region ElectricCharge units
        ECh_Q,
        #endregion

        #region Electric Resistance units
        ER_Ohm,
        ER_kOhm,
        ER_MOhm,
        #endregion

        #region Acceletarion units
        Acc_g,
        Acc_mg,
        Acc_microg,
        #endregion

        #region Inclination units
        Inc_Grad,
        Inc_Min,
        Inc_Sec,
        #endregion

        #region Light intensity
        LI_lux,
        LI_klux,
        #endregion

        #region UV Index unit
        UV_UVI,
        #endregion

        #region Force unit
        F_Newton,
        F_kNewton,
        #endregion

        #region Torque unit
        To_Nm,
        To_kNm,
        #endregion

        #region Weight unit
        We_Grams,
        #endregion

        #region Unknown unit
        /// <summary>
        /// UNKNOWN comes last, with the value 40.
        /// </summary>
        UNKNOWN
        #endregion
    }
}
