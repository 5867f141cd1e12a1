using System;

namespace NXMathTools
{
    /// <summary>
    /// Straight-line (chord) distance in metres between two geodetic points (degrees, metres of
    /// altitude), both taken to ECEF by the converter of the derived class.
    /// </summary>
    public abstract class NX_GNSS_ECEF_BASE_CLASS
    {
        protected EarthCenteredEarthFixed nxECEF = new EarthCenteredEarthFixed();

        protected abstract EarthCenteredEarthFixed.ECEFItem NX_Convert_Geodetic_To_ECEF(double latDeg, double lonDeg, double altitude);

        public double NX_GetDistance(double lat0, double lon0, double alt0, double lat1, double lon1, double alt1)
        {
            return nxECEF.NXGet_Distance_ECEF(NX_Convert_Geodetic_To_ECEF(lat0, lon0, alt0), NX_Convert_Geodetic_To_ECEF(lat1, lon1, alt1));
        }
    }

    /// <summary>
    /// Converts through EarthCenteredEarthFixed.ECEFConverter_Precision (degrees, WGS-84).
    /// </summary>
    public class NX_GNSS_ECEF_HIGHPRECISION_CONVERTER_CLASS : NX_GNSS_ECEF_BASE_CLASS
    {
        protected override EarthCenteredEarthFixed.ECEFItem NX_Convert_Geodetic_To_ECEF(double latDeg, double lonDeg, double altitude)
        {
            var p = EarthCenteredEarthFixed.ECEFConverter_Precision.Convert(latDeg, lonDeg, altitude);
            return new EarthCenteredEarthFixed.ECEFItem { x = p.x, y = p.y, z = p.z };
        }
    }

    /// <summary>
    /// Converts through EarthCenteredEarthFixed.Geo2Ecef, which takes radians.
    /// </summary>
    public class NX_GNSS_ECEF_WELVAVEL_CONVERTER_CLASS : NX_GNSS_ECEF_BASE_CLASS
    {
        protected override EarthCenteredEarthFixed.ECEFItem NX_Convert_Geodetic_To_ECEF(double latDeg, double lonDeg, double altitude)
        {
            double[] posInEcef = new double[3];
            nxECEF.Geo2Ecef(new double[] { latDeg * Math.PI / 180.0, lonDeg * Math.PI / 180.0, altitude }, posInEcef);
            return new EarthCenteredEarthFixed.ECEFItem { x = posInEcef[0], y = posInEcef[1], z = posInEcef[2] };
        }
    }
}
