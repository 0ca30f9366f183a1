/*
 * Supplies only identity data for 1-byte degree PID 5777; conversions are inherited unchanged from
 * GM_ENGINE_CMP_ANG.
 */
namespace PELVALIN.GM.PID
{
	// share same data as POSNEG -- do not remove this comment
	public class GM_ENGINE_CMP_DES_EXH : GM_ENGINE_CMP_ANG
	{
		protected override void OnGetGMEnginePIDConfigInfo(out string friendlyName, out string gmenginepidIdentifier, out ushort pidNum, out byte pidLength, out string englishUnits, out string metricUnits, out bool isString, out bool isMetricEnglishSame)
		{
			friendlyName = "Exhaust Cam Desired Position Bank 1";
			// This identifier is shared with GM_ENGINE_CMP_DES_EXH_POSNEG, which uses PID 9472,
			// and the display name is shared with GM_ENGINE_CMP_DES_EXHD.
			gmenginepidIdentifier = "CMP_DES_EXH";
			pidNum = 5777;
			pidLength = 1;
			englishUnits = "°";
			metricUnits = "°";
			isString = false;
			isMetricEnglishSame = true;
		}
	}
}
