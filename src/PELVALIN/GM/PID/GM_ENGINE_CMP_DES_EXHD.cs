/*
 * Supplies only identity data for 1-byte degree PID 5731, with conversions inherited from
 * GM_ENGINE_CMP_ANG.
 */
namespace PELVALIN.GM.PID
{
	public class GM_ENGINE_CMP_DES_EXHD : GM_ENGINE_CMP_ANG
	{
		protected override void OnGetGMEnginePIDConfigInfo(out string friendlyName, out string gmenginepidIdentifier, out ushort pidNum, out byte pidLength, out string englishUnits, out string metricUnits, out bool isString, out bool isMetricEnglishSame)
		{
			// The display name matches GM_ENGINE_CMP_DES_EXH, so only the identifier and the PID
			// number tell the two apart.
			friendlyName = "Exhaust Cam Desired Position Bank 1";
			gmenginepidIdentifier = "CMP_DES_EXHD";
			pidNum = 5731;
			pidLength = 1;
			englishUnits = "°";
			metricUnits = "°";
			isString = false;
			isMetricEnglishSame = true;
		}
	}
}
