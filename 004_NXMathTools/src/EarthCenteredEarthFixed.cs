using System;

namespace NXMathTools
{
    /// <summary>
    /// Holds WGS-84 constants; b equals a(1-f), so 6378137 × (1 - 1/298.257223563) ≈ 6356752.314 m.
    /// </summary>
    public class EarthCenteredEarthFixed
    {
        /// <summary>
        /// 地球の長半径
        /// </summary>
        private const double a = 6378137.0;

        /// <summary>
        /// 扁平率
        /// </summary>
        private const double f = 1.0 / 298.257223563;

        /// <summary>
        /// 地球の短半径
        /// </summary>
        private const double b = 6356752.314245179;

        /// <summary>
        /// Coordinates are in metres because every conversion builds them from the semimajor axis
        /// a.
        /// </summary>
        public class ECEFItem
        {
            public double x;
            public double y;
            public double z;
        }


        /// <summary>
        /// Convert geodetic latitude, longitude, altitude (referenced to WGS-84) to Earth-Centered, Earth-Fixed (X,Y,Z) cartesian.
        /// Take a latitude, longitude, and altitude above sea level (as in GPS Receivers,
        /// Garmin, GPSMap, etc.) these values are assumed to be referenced to WGS-84.
        /// </summary>
        /// <param name="PosInGeo">Geodetic latitude, longitude, altitude (in that order)</param>
        /// <param name="PosInEcef">ECEF cartesian coordinates (x, y, z)</param>
        internal void Geo2Ecef(double[] PosInGeo, double[] PosInEcef)
        {
            // WGS-84 derived constant: e2 holds (1-f)², about 0.99330562, which equals 1 - e² for
            // WGS-84.
            double e2 = (1 - f) * (1 - f);

            // convert to Earth-Centered, Earth-Fixed frame
            double lat = PosInGeo[0];
            double lon = PosInGeo[1];
            double alt = PosInGeo[2];

            // Angles go straight into Math.Sin and Math.Cos, so this method expects radians. Both
            // arrays need at least three elements, and the result is written into the caller's
            // array.
            double sinLat = Math.Sin(lat);
            double cosLat = Math.Cos(lat);
            double sinLon = Math.Sin(lon);
            double cosLon = Math.Cos(lon);

            double N = a / Math.Sqrt(cosLat * cosLat + e2 * sinLat * sinLat);

            PosInEcef[0] = (N + alt) * cosLat * cosLon;
            PosInEcef[1] = (N + alt) * cosLat * sinLon;
            PosInEcef[2] = ((N) * e2 + alt) * sinLat;
        }
       
        /// <summary>
        /// ラジアンと度の変換用
        /// </summary>
        private double radPerDg = Math.PI / 180.0;

        //--------------------------------------------------------------------
        /// <summary>
        /// 緯度，経度から ECEF に変換する。
        /// </summary>
        /// <param name="latDGS">緯度</param>
        /// <param name="lonDGS">経度</param>
        /// <param name="altitude">高さ(m)</param>
        /// <param name="ecefItem">地球（ECEF）上の座標</param>
        private void DEP_NX_Convert_Geodetic_To_ECEF(double latDGS,
                                                    double lonDGS,
                                                    double altitude,
                                                    ref ECEFItem ecefItem)
        {
            //--------------------------------------
            //  メートル低を計算し，WGS-84を使う
            //--------------------------------------
            double lat = latDGS * radPerDg;
            // Degrees become radians here; for example 35° becomes about 0.6109 rad.
            double lon = lonDGS * radPerDg;

            // 0.0066943799901413165 is the WGS-84 first eccentricity squared, f(2-f).
            double nu = a / Math.Sqrt(1 - (0.0066943799901413165 * Math.Sin(lat) * Math.Sin(lat)));

            double sin_lat = Math.Sin(lat);
            double cos_lat = Math.Cos(lat);
            double sin_lon = Math.Sin(lon);
            double cos_lon = Math.Cos(lon);

            // ------------------------------
            //  仕様書に記載の式通りに計算
            // ------------------------------
            ecefItem = new ECEFItem();
            // The ref argument is replaced with a new ECEFItem, so any object the caller passed in
            // is left unchanged.
            ecefItem.x = (nu + altitude) * (Math.Cos(lat) * Math.Cos(lon));
            ecefItem.y = (nu + altitude) * (Math.Cos(lat) * Math.Sin(lon));
            // 0.9933056200098587 is 1 - e².
            ecefItem.z = (0.9933056200098587 * nu + altitude) * Math.Sin(lat);
        }

        /// <summary>
        /// ECEF（地球中心地球固定座標系）2点間の距離を求める
        /// </summary>
        /// <param name="fromPosInEcef">地点Aの ECEF</param>
        /// <param name="toPosInEcef">地点Bの ECEF</param>
        /// <returns>地点A-B間の距離。m</returns>
        internal double NXGet_Distance_ECEF(ECEFItem fromPosInEcef, ECEFItem toPosInEcef)
        {
            // This is the straight-line chord distance, not the distance along the surface. The
            // result is in the inputs' units and is the same if the two points are swapped.
            double dx2 = (toPosInEcef.x - fromPosInEcef.x) * (toPosInEcef.x - fromPosInEcef.x);
            double dy2 = (toPosInEcef.y - fromPosInEcef.y) * (toPosInEcef.y - fromPosInEcef.y);
            double dz2 = (toPosInEcef.z - fromPosInEcef.z) * (toPosInEcef.z - fromPosInEcef.z);

            return Math.Sqrt(dx2 + dy2 + dz2);
        }

        public static class ECEFConverter_Precision
        {
            /// <summary>
            /// WGS 84地理座標系の定数
            /// </summary>
            private const double a = 6378137.0;            // 長半径（メートル）
            private const double f = 1.0 / 298.257223563;  // 扁平率
            private const double eSquared = 0.0066943799901413165; // 第一離心率の2乗
            /// <summary>
            /// e'² = e²/(1-e²), so 0.006694380 / 0.993305620 ≈ 0.006739497.
            /// </summary>
            private const double ePrimeSquared = 0.006739496742276434; // 第二離心率の2乗

            /// <summary>
            /// 経緯度から地心座標系への変換
            /// </summary>
            public static (double x, double y, double z) Convert(
                double latitude, double longitude, double altitude)
            {
                // ラジアンに変換
                double latRad = DegreesToRadians(latitude);
                double lonRad = DegreesToRadians(longitude);

                // N：卯酉線曲率半径
                double N = a / Math.Sqrt(1 - eSquared * Math.Sin(latRad) * Math.Sin(latRad));

                // ECEF座標計算
                double x = (N + altitude) * Math.Cos(latRad) * Math.Cos(lonRad);
                double y = (N + altitude) * Math.Cos(latRad) * Math.Sin(lonRad);
                double z = (N * (1 - eSquared) + altitude) * Math.Sin(latRad);

                // For example, (0°, 0°, 0 m) gives (6378137, 0, 0), and latitude 90° gives z =
                // a(1-f) ≈ 6356752.314.
                return (x, y, z);
            }

            private static double DegreesToRadians(double degrees)
            {
                return degrees * Math.PI / 180.0;
            }
        }
    }
}
