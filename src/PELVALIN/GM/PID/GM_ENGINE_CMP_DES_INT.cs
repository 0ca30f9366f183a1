/*
 * Supplies only identity data for 1-byte degree PID 5778; conversions are inherited unchanged from
 * GM_ENGINE_CMP_ANG.
 */
namespace PELVALIN.GM.PID
{
	// share same data as POSNEG -- do not remove this comment
	public class GM_ENGINE_CMP_DES_INT : GM_ENGINE_CMP_ANG
	{
		protected override void OnGetGMEnginePIDConfigInfo(out string friendlyName, out string gmenginepidIdentifier, out ushort pidNum, out byte pidLength, out string englishUnits, out string metricUnits, out bool isString, out bool isMetricEnglishSame)
		{
			friendlyName = "Intake Cam Desired Position Bank 1";
			// This identifier is shared with GM_ENGINE_CMP_DES_INT_POSNEG under PID 9473, and the
			// display name is shared with GM_ENGINE_CMP_DES_INTD.
			gmenginepidIdentifier = "CMP_DES_INT";
			pidNum = 5778;
			pidLength = 1;
			englishUnits = "°";
			metricUnits = "°";
			isString = false;
			isMetricEnglishSame = true;
		}
	}
}
