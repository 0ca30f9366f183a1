/*
 * Supplies only identity data for 1-byte degree PID 5776; value conversions are inherited
 * unchanged from GM_ENGINE_CMP_ANG.
 */
namespace PELVALIN.GM.PID
{
	public class GM_ENGINE_CMP_ANG_INT2 : GM_ENGINE_CMP_ANG
	{
		protected override void OnGetGMEnginePIDConfigInfo(out string friendlyName, out string gmenginepidIdentifier, out ushort pidNum, out byte pidLength, out string englishUnits, out string metricUnits, out bool isString, out bool isMetricEnglishSame)
		{
			friendlyName = "Intake Cam Angle Position Bank 2";
			gmenginepidIdentifier = "CMP_ANG_INT2";
			// Bank 2 uses 5776 where bank 1 uses 5774.
			pidNum = 5776;
			pidLength = 1;
			englishUnits = "°";
			metricUnits = "°";
			isString = false;
			isMetricEnglishSame = true;
		}
	}
}
