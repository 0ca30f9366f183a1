/*
 * Supplies only identity data for 1-byte PID 8306; GM_ENGINE_TEMPERATURE supplies the 40-count
 * offset conversion between the raw value, °C and °F.
 */
namespace PELVALIN.GM.PID
{
	public class GM_ENGINE_IAT3 : GM_ENGINE_TEMPERATURE
	{
		protected override void OnGetGMEnginePIDConfigInfo(out string friendlyName, out string gmenginepidIdentifier, out ushort pidNum, out byte pidLength, out string englishUnits, out string metricUnits, out bool isString, out bool isMetricEnglishSame)
		{
			friendlyName = "IAT3";
			gmenginepidIdentifier = "IAT3";
			pidNum = 8306;
			pidLength = 1;
			englishUnits = "°F";
			metricUnits = "°C";
			isString = false;
			isMetricEnglishSame = false;
		}
	}
}
