/*
 * Supplies the configuration for the bank 2 exhaust cam angle: a one-byte reading in degrees, with
 * English and metric units the same. The raw conversions are inherited from GM_ENGINE_CMP_ANG.
 */
namespace PELVALIN.GM.PID
{
	public class GM_ENGINE_CMP_ANG_EXH2 : GM_ENGINE_CMP_ANG
	{
		protected override void OnGetGMEnginePIDConfigInfo(out string friendlyName, out string gmenginepidIdentifier, out ushort pidNum, out byte pidLength, out string englishUnits, out string metricUnits, out bool isString, out bool isMetricEnglishSame)
		{
			friendlyName = "Exhaust Cam Angle Position Bank 2";
			gmenginepidIdentifier = "CMP_ANG_EXH2";
			pidNum = 5775;
			pidLength = 1;
			englishUnits = "°";
			metricUnits = "°";
			isString = false;
			isMetricEnglishSame = true;
		}
	}
}
