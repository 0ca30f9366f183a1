/*
 * Supplies only identity data for 1-byte degree PID 5737, with conversions inherited from
 * GM_ENGINE_CMP_ANG.
 */
namespace PELVALIN.GM.PID
{
	public class GM_ENGINE_CMP_DES_INTD : GM_ENGINE_CMP_ANG
	{
		protected override void OnGetGMEnginePIDConfigInfo(out string friendlyName, out string gmenginepidIdentifier, out ushort pidNum, out byte pidLength, out string englishUnits, out string metricUnits, out bool isString, out bool isMetricEnglishSame)
		{
			// The display name matches GM_ENGINE_CMP_DES_INT, so only the identifier and the PID
			// number distinguish them.
			friendlyName = "Intake Cam Desired Position Bank 1";
			gmenginepidIdentifier = "CMP_DES_INTD";
			pidNum = 5737;
			pidLength = 1;
			englishUnits = "°";
			metricUnits = "°";
			isString = false;
			isMetricEnglishSame = true;
		}
	}
}
