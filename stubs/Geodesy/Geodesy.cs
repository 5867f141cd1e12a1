// Stand-in for the outside geodesy package the first commit used for ellipsoidal distances
// (GlobalCoordinates, Angle, GeodeticCalculator, GeodeticCurve, Ellipsoid; see "CHANGE VINCENTY
// DUE TO NEW NUGET" in 001). No package registry reachable here serves it, so this file gives
// only the members 004 and 001 call: the Vincenty (1975) inverse solution on the WGS-84
// ellipsoid, written from the published formulae. Global namespace, like the callers expect.
using System;

/// <summary>
/// An angle; FromDegrees keeps the value in radians for the calculator.
/// </summary>
public struct Angle
{
    internal double Radians;

    public static Angle FromDegrees(double degrees)
    {
        return new Angle { Radians = degrees * Math.PI / 180.0 };
    }
}

/// <summary>
/// A point on the ellipsoid: geodetic latitude and longitude.
/// </summary>
public struct GlobalCoordinates
{
    internal Angle Latitude;
    internal Angle Longitude;

    public GlobalCoordinates(Angle latitude, Angle longitude)
    {
        Latitude = latitude;
        Longitude = longitude;
    }
}

/// <summary>
/// Reference ellipsoid given by its semi-major axis (m) and flattening.
/// </summary>
public class Ellipsoid
{
    internal double SemiMajorAxis;
    internal double Flattening;

    /// <summary>
    /// WGS-84: a = 6378137 m, 1/f = 298.257223563.
    /// </summary>
    public static readonly Ellipsoid WGS84 = new Ellipsoid { SemiMajorAxis = 6378137.0, Flattening = 1.0 / 298.257223563 };
}

/// <summary>
/// Result of the inverse problem: the length of the geodesic between the two points.
/// </summary>
public struct GeodeticCurve
{
    public double EllipsoidalDistanceMeters;
}

/// <summary>
/// Vincenty's inverse formula: iterates the longitude difference on the auxiliary sphere until
/// it changes by less than 1e-12 rad (at most 200 rounds), then evaluates the series for the
/// geodesic length. Equal points give 0.
/// </summary>
public class GeodeticCalculator
{
    public GeodeticCurve CalculateGeodeticCurve(Ellipsoid ellipsoid, GlobalCoordinates start, GlobalCoordinates end)
    {
        double a = ellipsoid.SemiMajorAxis;
        double f = ellipsoid.Flattening;
        double b = a * (1.0 - f);

        double L = end.Longitude.Radians - start.Longitude.Radians;
        double U1 = Math.Atan((1.0 - f) * Math.Tan(start.Latitude.Radians));
        double U2 = Math.Atan((1.0 - f) * Math.Tan(end.Latitude.Radians));
        double sinU1 = Math.Sin(U1), cosU1 = Math.Cos(U1);
        double sinU2 = Math.Sin(U2), cosU2 = Math.Cos(U2);

        double lambda = L;
        double sinSigma = 0, cosSigma = 0, sigma = 0, cosSqAlpha = 0, cos2SigmaM = 0;
        for (int iter = 0; iter < 200; iter++)
        {
            double sinLambda = Math.Sin(lambda), cosLambda = Math.Cos(lambda);
            double t1 = cosU2 * sinLambda;
            double t2 = cosU1 * sinU2 - sinU1 * cosU2 * cosLambda;
            sinSigma = Math.Sqrt(t1 * t1 + t2 * t2);
            if (sinSigma == 0)
                return new GeodeticCurve { EllipsoidalDistanceMeters = 0 };   // coincident points

            cosSigma = sinU1 * sinU2 + cosU1 * cosU2 * cosLambda;
            sigma = Math.Atan2(sinSigma, cosSigma);
            double sinAlpha = cosU1 * cosU2 * sinLambda / sinSigma;
            cosSqAlpha = 1.0 - sinAlpha * sinAlpha;
            // On the equator cos²α is 0 and the term is taken as 0.
            cos2SigmaM = cosSqAlpha != 0 ? cosSigma - 2.0 * sinU1 * sinU2 / cosSqAlpha : 0;
            double C = f / 16.0 * cosSqAlpha * (4.0 + f * (4.0 - 3.0 * cosSqAlpha));
            double lambdaPrev = lambda;
            lambda = L + (1.0 - C) * f * sinAlpha *
                     (sigma + C * sinSigma * (cos2SigmaM + C * cosSigma * (-1.0 + 2.0 * cos2SigmaM * cos2SigmaM)));
            if (Math.Abs(lambda - lambdaPrev) < 1e-12)
                break;
        }

        double uSq = cosSqAlpha * (a * a - b * b) / (b * b);
        double A = 1.0 + uSq / 16384.0 * (4096.0 + uSq * (-768.0 + uSq * (320.0 - 175.0 * uSq)));
        double B = uSq / 1024.0 * (256.0 + uSq * (-128.0 + uSq * (74.0 - 47.0 * uSq)));
        double deltaSigma = B * sinSigma * (cos2SigmaM + B / 4.0 * (cosSigma * (-1.0 + 2.0 * cos2SigmaM * cos2SigmaM) -
                            B / 6.0 * cos2SigmaM * (-3.0 + 4.0 * sinSigma * sinSigma) * (-3.0 + 4.0 * cos2SigmaM * cos2SigmaM)));

        return new GeodeticCurve { EllipsoidalDistanceMeters = b * A * (sigma - deltaSigma) };
    }
}
