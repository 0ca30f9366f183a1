/*
 * Maps a 1-byte pedal reading one to one: the raw count is the percentage, with no offset or
 * scale. Because isMetricEnglishSame is true, the single-value conversion pair is overridden.
 */
namespace PELVALIN.GM.PID
{
	public class GM_ENGINE_APP_POS : GM_ENGINE_PID
	{
		protected override void OnGetGMEnginePIDConfigInfo(out string friendlyName, out string gmenginepidIdentifier, out ushort pidNum, out byte pidLength, out string englishUnits, out string metricUnits, out bool isString, out bool isMetricEnglishSame)
		{
			friendlyName = "Accelerator Pedal Position";
			gmenginepidIdentifier = "APP_POS";
			pidNum = 4784;
			pidLength = 1;
			englishUnits = "%";
			metricUnits = "%";
			isString = false;
			isMetricEnglishSame = true;
		}

		protected override bool OnConvertFromValue(float universalvalue, out long value)
		{
			// The cast truncates, so 37.9 is sent as raw 37.
			value = (long)universalvalue;
			return true;
		}

		protected override bool OnConvertToValue(uint value, out float singlevalue)
		{
			singlevalue = (float)value;
			return true;
		}
	}
}
