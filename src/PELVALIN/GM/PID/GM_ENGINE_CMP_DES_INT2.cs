/*
 * Supplies only identity data for 1-byte degree PID 5780, the bank 2 entry beside 5778;
 * conversions come unchanged from GM_ENGINE_CMP_ANG.
 */
namespace PELVALIN.GM.PID
{
	public class GM_ENGINE_CMP_DES_INT2 : GM_ENGINE_CMP_ANG
	{
		protected override void OnGetGMEnginePIDConfigInfo(out string friendlyName, out string gmenginepidIdentifier, out ushort pidNum, out byte pidLength, out string englishUnits, out string metricUnits, out bool isString, out bool isMetricEnglishSame)
		{
			friendlyName = "Intake Cam Desired Position Bank 2";
			gmenginepidIdentifier = "CMP_DES_INT2";
			pidNum = 5780;
			pidLength = 1;
			englishUnits = "°";
			metricUnits = "°";
			isString = false;
			isMetricEnglishSame = true;
		}
	}
}
