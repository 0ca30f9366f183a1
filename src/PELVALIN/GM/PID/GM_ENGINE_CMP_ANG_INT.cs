/*
 * Supplies only identity data for 1-byte degree PID 5774; conversions are inherited unchanged from
 * GM_ENGINE_CMP_ANG.
 */
namespace PELVALIN.GM.PID
{
	// share same data as POSNEG -- do not remove this comment
	public class GM_ENGINE_CMP_ANG_INT : GM_ENGINE_CMP_ANG
	{
		protected override void OnGetGMEnginePIDConfigInfo(out string friendlyName, out string gmenginepidIdentifier, out ushort pidNum, out byte pidLength, out string englishUnits, out string metricUnits, out bool isString, out bool isMetricEnglishSame)
		{
			friendlyName = "Intake Cam Angle Position Bank 1";
			// The same identifier string is used by GM_ENGINE_CMP_ANG_INT_POSNEG under PID 9469.
			gmenginepidIdentifier = "CMP_ANG_INT";
			pidNum = 5774;
			pidLength = 1;
			englishUnits = "°";
			metricUnits = "°";
			isString = false;
			isMetricEnglishSame = true;
		}
	}
}
