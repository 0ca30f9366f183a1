using System;

namespace PELVALIN.GM.PID
{
    public abstract class PID : IPID
    {
        private bool isStringValue = false;
        /// <summary>
        /// When true, only the single-value converters are called and both English and metric
        /// fields hold the same number.
        /// </summary>
        private bool isMetricEnglishSame = false;  //Leave this FALSE unless you want to simplify things,
                                                    //returning a valid value in OnConvertToValue (singlevalue)
                                                    //instead of OnConvertToValue (englishvalue, metricvalue).  They both write 
                                                    //to the same EnglishValue and MetricValue members.  Use this if the PID
                                                    //does not have two similar value systems such as English and Metric.
        private string friendlyName = "";
        private string pidIdentifier = "";
        private ushort pidNum;
        private byte pidLength;
        private string englishUnits = "";
        private string metricUnits = "";

        //PID values
        private uint rawval = 0;
        private string strval = "";
        private float englishval = 0.0f;
        private float metricval = 0.0f;

        #region INTERNAL_METHODS

        //child classes must implement this for configuration
        protected abstract void OnGetPIDConfigInfo(out string friendlyName, out string pidIdentifier,
            out ushort pidNum, out byte pidLength,
            out string englishUnits, out string metricUnits,
            out bool isString,
            out bool isMetricEnglishSame);

        //child classes must also implement to convert to and from a value
        //note that only one of the next two methods should return true for success,
        //so at least one valid function has to be implemented
        protected virtual bool OnConvertToValue(uint value, out float englishvalue, out float metricvalue) { englishvalue = 0.0f; metricvalue = 0.0f; return false; }
        protected virtual bool OnConvertToValue(uint value, out float singlevalue) { singlevalue = 0.0f; return false; }

        //implement this method to convert to a string value
        protected virtual bool OnConvertToStringValue(uint value, out string strvalue) { strvalue = ""; return false; }

        //there are two opportunities to implement a conversion from a user value to raw value
        protected virtual bool OnConvertFromEnglishValue(float englishvalue, out long value) { value = 0; return false; }
        protected virtual bool OnConvertFromMetricValue(float metricvalue, out long value) { value = 0; return false; }

        //universal value, assumes metric and english are same
        protected virtual bool OnConvertFromValue(float universalvalue, out long value) { value = 0; return false; }

        //implement for DMA PIDs
        protected virtual bool OnGetIsDMAPID() { return false; }

        #endregion

        #region FACTORY_AND_VALIDATION
        /// <summary>
        /// The base constructor calls the abstract configuration before any derived constructor
        /// body runs, so overrides must not depend on derived instance fields.
        /// </summary>
        public PID()
        {
            this.ConfigPID();
            this.ValidatePID();
        }

        private void ConfigPID()
        {   //configuration done by child classes
            OnGetPIDConfigInfo(out friendlyName, out pidIdentifier, out pidNum, out pidLength,
                out englishUnits, out metricUnits,
                out isStringValue, out isMetricEnglishSame);
        }

        private void ValidatePID()
        {
            // Only 1, 2 and 4 byte lengths are accepted; any other length makes construction
            // throw.
            if (pidLength != 1 && pidLength != 2 && pidLength != 4)
                throw new InvalidOperationException("Invalid PID length - must be 1, 2, or 4 bytes");
        }
        #endregion

        #region PROPERTIES
        public string FriendlyName { get { return friendlyName; } }
        public string PIDIdentifier { get { return pidIdentifier; } }
        public ushort PIDNum { get { return pidNum; } }
        public byte Length { get { return pidLength; } }

        public uint RawData
        {
            get
            {
                // Returned unchanged; conversion only happens when a value is read or set.
                return rawval;
            }
            set
            {
                uint oldval = rawval;
                rawval = value;
                // Setting runs the conversion immediately, so an unconvertible or out-of-range raw
                // value throws here, and the earlier raw value is put back.
                try { this.ConvertFromRawData(); }
                catch { rawval = oldval; throw; }
            }
        }

        public string StringValue
        {
            get
            {
                this.ConvertFromRawData();
                return strval;
            }
        }

        public float EnglishValue
        {
            get
            {
                // Each read reruns the conversion from rawval, so the stored float from a setter
                // is replaced by the value recomputed from the raw data.
                this.ConvertFromRawData();
                return englishval;
            }
            set
            {   //user requesting to put in english value
                this.ConvertToRawData(true, value);
            }
        }
        public float MetricValue
        {
            get
            {
                this.ConvertFromRawData();
                return metricval;
            }
            set
            {   //user requesting to put in metric value
                this.ConvertToRawData(false, value);
            }
        }

        public string EnglishUnits { get { return englishUnits; } }
        public string MetricUnits { get { return metricUnits; } }

        public bool IsDMA { get { return OnGetIsDMAPID(); } }

        #endregion

        #region CONVERSIONS
        
        private void ConvertFromRawData()
        {
            //now we know we have a valid value, do the conversions, not concerned about overflow or anything
            if (pidLength == 1 && rawval > 0xFF)
                throw new ArgumentOutOfRangeException("Supplied value is out of range of PID (too high)");

            if (pidLength == 2 && rawval > 0xFFFF)
                throw new ArgumentOutOfRangeException("Supplied value is out of range of PID (too high)");

            bool success = false;
            if (isStringValue)
                success = OnConvertToStringValue(rawval, out strval);
            else if (isMetricEnglishSame)
            {
                // Only the single-value overload is consulted; the two-value overload is ignored
                // in this mode.
                success = OnConvertToValue(rawval, out englishval);  //metric value is the same as english
                metricval = englishval;
            }
            else
                success = OnConvertToValue(rawval, out englishval, out metricval);

            if (!success)
                throw new InvalidOperationException("Unable to convert from raw value");            
        }

        private void ConvertToRawData(bool isEnglishValue, float value)
        {
            bool success = false;
            long longval = 0;

            if (isMetricEnglishSame)
            {
                success = OnConvertFromValue(value, out longval);
                // The user value is stored before success is checked, so on failure the cached
                // float changes while rawval does not.
                englishval = value;
                metricval = value;
            }
            else if (isEnglishValue)
            {
                success = OnConvertFromEnglishValue(value, out longval);
                englishval = value;
            }
            else
            {   //supplied value is metric.   This is a little problematic here, because we
                //can't be sure the conversion function is implemented, but in PID's that use metric storage
                //that most commonly have an direct English equiv, should be fine
                success = OnConvertFromMetricValue(value, out longval);
                metricval = value;
            }

            if (!success)
                throw new InvalidOperationException("Unable to convert to raw value");

            //at this point we a proposed conversion, we need to make sure it is within bounds
            if (pidLength == 1 && longval > 0xFF)
                throw new ArgumentOutOfRangeException("Supplied value is out of range of PID (too high)");

            if (pidLength == 2 && longval > 0xFFFF)
                throw new ArgumentOutOfRangeException("Supplied value is out of range of PID (too high)");

            if (pidLength == 4 && longval > 0xFFFFFFFF)
                throw new ArgumentOutOfRangeException("Supplied value is out of range of PID (too high)");

            if (longval < 0)
                throw new ArgumentOutOfRangeException("Supplied value is out of range of PID (too low)");

            rawval = (uint)longval;
            // Reconverting replaces the user-supplied float with the value derived from the
            // rounded raw data.
            ConvertFromRawData();
        }

        #endregion
    }
}
