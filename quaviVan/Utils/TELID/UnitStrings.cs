/*
 * Turns a unit into the symbol shown beside a reading, where the unit is given either as a Units
 * enum value or as a type identifier string. Both lookups share the private constants below, so
 * different units can give the same text. Relative humidity and water content both give "%", and
 * acceleration in g and weight in grams both give "g". Any input that a lookup does not list
 * throws a plain Exception.
 */
using System;

namespace quaviVan.Utils.TELID
{
    class UnitStrings
    {
		#region Static Definition
		const string Temp_GradCelsius = "°C";
		const string Temp_GradFahrenheit = "°F";
		const string Temp_Kelvin = "K";
		const string Temp_GradRankine = "°R";

		const string RH_Percentage = "%";

		const string WC_VWC = "%";

		const string AP_bar = "bar";
		const string AP_mbar = "mbar";
		const string AP_psi = "psi";
		const string AP_MPa = "MPa";
		const string AP_kPa = "kPa";
		const string AP_hPa = "hPa";
		const string AP_Pa = "Pa";
		const string AP_atm = "atm";
		const string AP_mmHg = "mmHg";

		const string EV_Volts = "V";
		const string EV_mVolts = "mV";
		const string EV_microVolts = "µV";
		const string EV_nV = "nV";

		const string EC_Amp = "A";
		const string EC_mA = "mA";
		const string EC_microA = "µA";

		const string ECh_Q = "Q";

		const string ER_Ohm = "Ω";
		const string ER_kOhm = "kΩ";
		const string ER_MOhm = "MΩ";

		const string Acc_g = "g";
		const string Acc_mg = "mg";
		const string Acc_microg = "µg";

		/// <summary>
		/// Inclination units use the degree, prime and double-prime signs, for degrees, minutes and
		/// seconds of arc.
		/// </summary>
		const string Inc_Grad = "°";
		const string Inc_Min = "′";
		const string Inc_Sec = "″";

		const string LI_lux = "lux";
		const string LI_klux = "klux";

		/// <summary>
		/// The UV index is shown with no unit text after the value.
		/// </summary>
		const string UV_UVI = "";

		const string F_Newton = "N";
		const string F_kNewton = "kN";

		const string To_Nm = "Nm";
		const string To_kNm = "kNm";

		const string We_Grams = "g";
		#endregion

		/// <summary>
		/// Each constant above has a case here.
		/// </summary>
		internal static string GetUnitString(Units _unit)
		{
			switch (_unit)
			{
				case Units.Temp_GradCelsius: return Temp_GradCelsius;
				case Units.Temp_GradFahrenheit: return Temp_GradFahrenheit;
				case Units.Temp_GradRankine: return Temp_GradRankine;
				case Units.Temp_Kelvin: return Temp_Kelvin;
				case Units.RH_Percentage: return RH_Percentage;
				case Units.WC_VWC: return WC_VWC;
				case Units.AP_bar: return AP_bar;
				case Units.AP_mbar: return AP_mbar;
				case Units.AP_psi: return AP_psi;
				case Units.AP_MPa: return AP_MPa;
				case Units.AP_kPa: return AP_kPa;
				case Units.AP_hPa: return AP_hPa;
				case Units.AP_Pa: return AP_Pa;
				case Units.AP_atm: return AP_atm;
				case Units.AP_mmHg: return AP_mmHg;
				case Units.EV_Volts: return EV_Volts;
				case Units.EV_mVolts: return EV_mVolts;
				case Units.EV_microVolts: return EV_microVolts;
				case Units.EV_nV: return EV_nV;
				case Units.EC_Amp: return EC_Amp;
				case Units.EC_mA: return EC_mA;
				case Units.EC_microA: return EC_microA;
				case Units.ECh_Q: return ECh_Q;
				case Units.ER_Ohm: return ER_Ohm;
				case Units.ER_kOhm: return ER_kOhm;
				case Units.ER_MOhm: return ER_MOhm;
				case Units.Acc_g: return Acc_g;
				case Units.Acc_mg: return Acc_mg;
				case Units.Acc_microg: return Acc_microg;
				case Units.Inc_Grad: return Inc_Grad;
				case Units.Inc_Min: return Inc_Min;
				case Units.Inc_Sec: return Inc_Sec;
				case Units.LI_lux: return LI_lux;
				case Units.LI_klux: return LI_klux;
				case Units.UV_UVI: return UV_UVI;
				case Units.F_Newton: return F_Newton;
				case Units.F_kNewton: return F_kNewton;
				case Units.To_Nm: return To_Nm;
				case Units.To_kNm: return To_kNm;
				case Units.We_Grams: return We_Grams;
				default:
					// Throws a base Exception rather than ArgumentException, so callers that catch
					// only argument errors will not handle it.
					throw new Exception("Unit not implemented");
			}
		}

		/// <summary>
		/// Identifiers are a number followed by Y, numbered in blocks of ten per quantity; for
		/// example, 20Y to 26Y cover pressure, so "24Y" gives kPa. This lookup has fewer entries
		/// than the enum version: Kelvin, Rankine, atm, mmHg and grams have no identifier, so
		/// asking for them here throws.
		/// </summary>
		internal static string GetUnitString(string _typeIdent)
		{
			switch (_typeIdent)
			{
				case "1Y": return Temp_GradCelsius;
				case "2Y": return Temp_GradFahrenheit;

				case "10Y": return RH_Percentage;

				case "11Y": return WC_VWC;

				case "20Y": return AP_bar;
				case "21Y": return AP_mbar;
				case "22Y": return AP_psi;
				case "23Y": return AP_MPa;
				case "24Y": return AP_kPa;
				case "25Y": return AP_hPa;
				case "26Y": return AP_Pa;

				case "30Y": return EV_Volts;
				case "31Y": return EV_mVolts;
				case "32Y": return EV_microVolts;
				case "33Y": return EV_nV;

				case "40Y": return EC_Amp;
				case "41Y": return EC_mA;
				case "42Y": return EC_microA;

				case "50Y": return ECh_Q;

				case "60Y": return ER_Ohm;
				case "61Y": return ER_kOhm;
				case "62Y": return ER_MOhm;

				case "70Y": return Acc_g;
				case "71Y": return Acc_mg;
				case "72Y": return Acc_microg;

				case "80Y": return Inc_Grad;
				case "81Y": return Inc_Min;
				case "82Y": return Inc_Sec;

				case "90Y": return LI_lux;
				case "91Y": return LI_klux;

				case "100Y": return UV_UVI;

				case "110Y": return F_Newton;
				case "111Y": return F_kNewton;

				case "120Y": return To_Nm;
				case "121Y": return To_kNm;

				// Matching is exact and case-sensitive, so "24y" or " 24Y" also ends up here, as
				// does a null identifier.
				default:
					throw new Exception("Unit not implemented");
			}
		}
	}
}
