/*
 * Defines a two-byte DMA PID whose raw number passes through unscaled. OnGetIsDMAPID reports true,
 * and the configuration sets length 2 with the same "Units" label for both unit systems. Both
 * converters move the value across unchanged.
 */
namespace PELVALIN.GM.PID
{
    public class GENERIC_DMA_WORD2 : PID
    {

        protected override bool OnGetIsDMAPID()
        {
            return true;
        }
        protected override void OnGetPIDConfigInfo(out string friendlyName, out string pidIdentifier, out ushort pidNum, out byte pidLength, out string englishUnits, out string metricUnits, out bool isString, out bool isMetricEnglishSame)
        {
            friendlyName = "Generic DMA 2 (WORD)";

            pidIdentifier = "GENERIC.DMA.WORD2";
            pidNum = 65041;

            pidLength = 2;

            englishUnits = "Units";

            metricUnits = "Units";

            isString = false;

            isMetricEnglishSame = true;
        }
        protected override bool OnConvertFromValue(float universalvalue, out long value)
        {
            // The cast to ushort truncates toward zero before widening to long, so 1234.9 is
            // stored as 1234.
            value = (ushort)universalvalue;
            return true;
        }
        protected override bool OnConvertToValue(uint value, out float singlevalue)
        {
            singlevalue = (float)value;
            return true;
        }
    }
}
