/*
 * Supplies only identity data for 1-byte PID 4463. Conversion uses GM_ENGINE_TEMPERATURE, so raw 0
 * reads -40 °C and -40 °F, and raw 130 reads 90 °C.
 */
namespace PELVALIN.GM.PID
{
	public class GM_ENGINE_ECT1ST : GM_ENGINE_TEMPERATURE
	{
		protected override void OnGetGMEnginePIDConfigInfo(out string friendlyName, out string gmenginepidIdentifier, out ushort pidNum, out byte pidLength, out string englishUnits, out string metricUnits, out bool isString, out bool isMetricEnglishSame)
		{
			friendlyName = "Engine Coolant Temperature (at startup)";
			gmenginepidIdentifier = "ECT1ST";
			pidNum = 4463;
			pidLength = 1;
			englishUnits = "°F";
			metricUnits = "°C";
			isString = false;
			isMetricEnglishSame = false;
		}
	}
}
