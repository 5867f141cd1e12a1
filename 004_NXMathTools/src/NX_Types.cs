#pragma warning disable

namespace NXMathTools
{
    public enum NX_DistanceType
    {
        Miles,
        Kilometers
    }

    public struct NX_Location
    {
        public double Lat;
        public double Lon;
    }

    public enum enDigFlt
    {
        /// <summary>
        /// Because None comes first, it is the zero default of any unset enDigFlt.
        /// </summary>
        None,
        LPCriticalDamped,
        HPCriticalDamped,
        LPZeroPhasedCD,
        HPZeroPhasedCD,
        LPButterWorth,
        HPButterWorth,
        LPZeroPhasedBW,
        HPZeroPhasedBW
    }

    public enum enPrePaddingType
    {
        ZeroSlope,
        AvSlope
    }

    public enum enTDDirection
    {
        Forwards,
        Backwards
    }

    public enum enTDSlope
    {
        None,
        TDZero,
        TDFalling,
        TDRising,
        TDRiseOrFall
    }

    public enum enTDType
    {
        None,
        TDMin,
        TDMax,
        TDDC,
        TDRateOf
    }
}
