/*
 * Supplies only identity data for 1-byte degree PID 5730, with conversions inherited from
 * GM_ENGINE_CMP_ANG.
 */
namespace PELVALIN.GM.PID
{
	public class GM_ENGINE_CMP_DES_EXHD2 : GM_ENGINE_CMP_ANG
	{
		protected override void OnGetGMEnginePIDConfigInfo(out string friendlyName, out string gmenginepidIdentifier, out ushort pidNum, out byte pidLength, out string englishUnits, out string metricUnits, out bool isString, out bool isMetricEnglishSame)
		{
			// The display name is shared with GM_ENGINE_CMP_DES_EXH2; the identifier and the PID
			// number differ.
			friendlyName = "Exhaust Cam Desired Position Bank 2";
			gmenginepidIdentifier = "CMP_DES_EXHD2";
			pidNum = 5730;
			pidLength = 1;
			englishUnits = "°";
			metricUnits = "°";
			isString = false;
			isMetricEnglishSame = true;
		}
	}
}
