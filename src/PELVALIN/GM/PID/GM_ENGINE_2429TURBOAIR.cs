/*
 * Uses the same configuration pattern and the same 0.0045777066-per-count scale as the turbo
 * pressure ratio PID, under its own PID number 9257. One shared value serves english and metric
 * because isMetricEnglishSame is true.
 */
namespace PELVALIN.GM.PID
{
	public class GM_ENGINE_2429TURBOAIR : GM_ENGINE_PID
	{
		protected override void OnGetGMEnginePIDConfigInfo(out string friendlyName, out string gmenginepidIdentifier, out ushort pidNum, out byte pidLength, out string englishUnits, out string metricUnits, out bool isString, out bool isMetricEnglishSame)
		{
			friendlyName = "Turbo Air";
			gmenginepidIdentifier = "TURBOAIR";
			pidNum = 9257;
			pidLength = 2;
			englishUnits = "Units";
			metricUnits = "Units";
			isString = false;
			isMetricEnglishSame = true;
		}

		protected override bool OnConvertFromValue(float universalvalue, out long value)
		{
			// The long cast truncates, so 0.01 becomes raw 2, not 2.18.
			value = (long)(universalvalue / 0.0045777066f);
			return true;
		}

		protected override bool OnConvertToValue(uint value, out float singlevalue)
		{
			float dvalue = (float)value;
			singlevalue = dvalue * 0.0045777066f;
			return true;
		}
	}
}
