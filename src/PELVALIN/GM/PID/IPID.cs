using System;

namespace PELVALIN.GM.PID
{
    public interface IPID
    {
        string FriendlyName { get; }
        string PIDIdentifier { get; }

        ushort PIDNum { get; }
        byte Length { get; }

        //SINGLE PID VALUES   (Range of PID value limited to byte or unsigned for DPID conversion) 

        //this value is settable and is guaranteed to keep its value unless the type is changed
        //converts a value to 1, 2, or 4 before storing, for PID conversion.   If the value can't
        //be converted, InvalidOperationException is Thrown, if the value is not within the allowable
        //range for the PID type (i.e., value too high for 2 bytes), ArgumentOutOfRangeException is thrown
        uint RawData { get; set; } 

        //these values are calculated on the fly
        string StringValue { get; }
        float EnglishValue { get; set; }    //British/Imperial (Miles, Fahrenheit, etc)
        float MetricValue { get; set; }     //Metric (Km, degrees Celsius, etc)

        //units for EnglishValue and MetricValue, for reporting
        string EnglishUnits { get; }
        string MetricUnits { get; }

        //tells the PID builder whether a PID is DMA, or can simply be written to DeviceIO on its own
        bool IsDMA { get; }
    }
}
