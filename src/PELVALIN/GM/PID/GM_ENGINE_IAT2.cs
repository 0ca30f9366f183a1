/*
 * Supplies only identity data for 1-byte PID 8198; GM_ENGINE_TEMPERATURE supplies the 40-count
 * offset conversion between the raw value, °C and °F.
 */
namespace PELVALIN.GM.PID
{
	public class GM_ENGINE_IAT2 : GM_ENGINE_TEMPERATURE
	{
		protected override void OnGetGMEnginePIDConfigInfo(out string friendlyName, out string gmenginepidIdentifier, out ushort pidNum, out byte pidLength, out string englishUnits, out string metricUnits, out bool isString, out bool isMetricEnglishSame)
		{
			friendlyName = "IAT2";
			gmenginepidIdentifier = "IAT2";
			pidNum = 8198;
			pidLength = 1;
			englishUnits = "°F";
			metricUnits = "°C";
			isString = false;
			isMetricEnglishSame = false;
		}
	}
}
