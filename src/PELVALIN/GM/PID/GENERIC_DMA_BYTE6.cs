/*
 * Defines a one-byte DMA PID whose raw number passes through unscaled. OnGetIsDMAPID reports true,
 * and the configuration sets length 1 with the same "Units" label for both unit systems. Both
 * converters move the value across unchanged.
 */
namespace PELVALIN.GM.PID
{
    public class GENERIC_DMA_BYTE6 : PID
    {

        protected override bool OnGetIsDMAPID()
        {
            return true;
        }
        protected override void OnGetPIDConfigInfo(out string friendlyName, out string pidIdentifier, out ushort pidNum, out byte pidLength, out string englishUnits, out string metricUnits, out bool isString, out bool isMetricEnglishSame)
        {
            friendlyName = "Generic DMA 6 (BYTE)";

            pidIdentifier = "GENERIC.DMA.BYTE6";
            pidNum = 65061;

            pidLength = 1;

            englishUnits = "Units";

            metricUnits = "Units";

            isString = false;

            isMetricEnglishSame = true;
        }
        protected override bool OnConvertFromValue(float universalvalue, out long value)
        {
            // The cast truncates toward zero before widening to long, so 12.7 is stored as 12.
            value = (byte)universalvalue;
            return true;
        }
        protected override bool OnConvertToValue(uint value, out float singlevalue)
        {
            singlevalue = (float)value;
            return true;
        }
    }
}
