/*
 * Supplies identity data for 1-byte degree PID 9472 and takes its conversions from
 * GM_ENGINE_CMP_ANG_POSNEG instead of GM_ENGINE_CMP_ANG.
 */
namespace PELVALIN.GM.PID
{
	// share same data as EXH -- do not remove this comment
	public class GM_ENGINE_CMP_DES_EXH_POSNEG : GM_ENGINE_CMP_ANG_POSNEG
	{
		protected override void OnGetGMEnginePIDConfigInfo(out string friendlyName, out string gmenginepidIdentifier, out ushort pidNum, out byte pidLength, out string englishUnits, out string metricUnits, out bool isString, out bool isMetricEnglishSame)
		{
			friendlyName = "Exhaust Cam Desired Position Bank 1";
			// The identifier and display name repeat GM_ENGINE_CMP_DES_EXH; the PID number and the
			// base class are what differ.
			gmenginepidIdentifier = "CMP_DES_EXH";
			pidNum = 9472;
			pidLength = 1;
			englishUnits = "°";
			metricUnits = "°";
			isString = false;
			isMetricEnglishSame = true;
		}
	}
}
