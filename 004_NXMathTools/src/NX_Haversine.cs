using System;

namespace NXMathTools
{
    /// <summary>
    /// Great-circle distance on a sphere of radius 6371 km; (0,0) to (0,1) is 111.195 km.
    /// </summary>
    public class NX_Haversine
    {
        private const double nxEarthRadius_Km = 6371.0;

        /// <summary>
        /// Latitudes and longitudes in degrees; the result is in kilometres.
        /// </summary>
        public double GetDistance(double lat1, double lon1, double lat2, double lon2)
        {
            double dLat = (lat2 - lat1) * Math.PI / 180.0;
            double dLon = (lon2 - lon1) * Math.PI / 180.0;
            double h = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                       Math.Cos(lat1 * Math.PI / 180.0) * Math.Cos(lat2 * Math.PI / 180.0) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return 2 * nxEarthRadius_Km * Math.Asin(Math.Sqrt(h));
        }
    }
}
