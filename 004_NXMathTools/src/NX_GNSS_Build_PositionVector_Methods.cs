/*
 * Turns GNSS latitude and longitude series into distances from a chosen origin: a total distance
 * plus signed east-west and north-south components, each stored at the sample's own index. One
 * method does this with a geodetic calculator on the WGS84 ellipsoid. Two others hand the arrays
 * to NX_BuildPositionVectors_BASE with different ECEF converters and read back its lists. A
 * separate method accumulates planar step lengths from x/y arrays into a running odometer. In each
 * method, index 0 and indices outside the chosen range stay 0.
 */
using System;
using System.Collections.Generic;

namespace NXMathTools
{
    public class NX_GNSS_Build_PositionVector_Methods
    {


        /// <summary>
        /// Truncates toward zero at six decimal places rather than rounding, so 1.2345678 becomes
        /// 1.234567.
        /// </summary>
        private double NX_MathRound(double value, int rnd)
        {
            double roundFactor = 1000000.0;
            return Math.Truncate(value * roundFactor) / roundFactor;
        }

        /// <summary>
        /// Each entry p from idxBegin + 1 to idxEnd - 1 adds the planar step from p - 1, truncated
        /// to six decimals, to the previous total. idxEnd is exclusive and odometer_Array[idxBegin]
        /// stays 0. With idxBegin 0 and idxEnd 3, the points (0,0), (3,4), (6,8) give 0, 5, 10.
        /// </summary>
        public void NX_Get_Builds_Odometer_From_XYData_Arrays(int idxBegin, int idxEnd, double[] xAxisVector, double[] yAxisVector, ref double[] odometer_Array)
        {
            odometer_Array = new double[xAxisVector.Length];

            double xVal = 0.0f;
            double yVal = 0.0f;

            int rnd = 3;

            for (int p = idxBegin + 1; p < idxEnd; p++)
            {
                xVal = xAxisVector[p] - xAxisVector[p - 1];
                yVal = yAxisVector[p] - yAxisVector[p - 1];

                double xSquare = xVal * xVal;
                double ySquare = yVal * yVal;

                double equ = Math.Sqrt(xSquare + ySquare);

                equ = NX_MathRound(equ, rnd);

                double totalAdded = equ + odometer_Array[p - 1];

                odometer_Array[p] = totalAdded;
            }
        }

        /// <summary>
        /// For each sample in the adjusted inclusive range, it measures the ellipsoidal distance
        /// from the origin to three targets: the point itself, the point at origin latitude and
        /// sample longitude, and the point at sample latitude and origin longitude.
        /// </summary>
        public void NX_Build_PositionVectos_FromOrigin_ToCoordinateLocaton_VINCENTY_ELLIPSOID(int idxBegin, int idxEnd,
                  double latOrigin, double lonOrigin,
                  double[] yData_GNSS_Lat_RAW, double[] yData_GNSS_Lon_RAW,
                  ref List<double> yAxisPositionVector_NorthSouth_List,
                  ref List<double> xAxisPositionVector_EastWest_List,
                  ref List<double> PositionVector_FromOrigin_ToLocation_List
                  )
        {
            GeodeticCalculator geoCalc = new GeodeticCalculator();

            Ellipsoid ellipsoid = Ellipsoid.WGS84;

            int arrIndexEnd = yData_GNSS_Lat_RAW.Length;

            // Index 0 is skipped, and an idxEnd equal to the length is pulled back to the last
            // index so the inclusive loop stays in bounds; a larger idxEnd still throws.
            if (idxBegin == 0)
                idxBegin = 1;

            if (idxEnd == arrIndexEnd)
                idxEnd = arrIndexEnd - 1;

            yAxisPositionVector_NorthSouth_List = new List<double>();
            xAxisPositionVector_EastWest_List = new List<double>();
            PositionVector_FromOrigin_ToLocation_List = new List<double>();

            // The lists are pre-filled with zeros because the loop assigns by index, which List<T>
            // allows only for existing elements.
            for (int i = 0; i < arrIndexEnd; i++)
            {
                yAxisPositionVector_NorthSouth_List.Add(0);
                xAxisPositionVector_EastWest_List.Add(0);
                PositionVector_FromOrigin_ToLocation_List.Add(0);
            }

            double[] latArray = yData_GNSS_Lat_RAW;
            double[] lonArray = yData_GNSS_Lon_RAW;

            double pvtLat0 = latOrigin;
            double pvtLon0 = lonOrigin;

            GlobalCoordinates latLonOrigin = new GlobalCoordinates(Angle.FromDegrees(latOrigin), Angle.FromDegrees(lonOrigin));

            for (int i = idxBegin; i <= idxEnd; i++)
            {

                // The sign comes from the raw degree difference, so points south or west of the
                // origin get negative components; an equal coordinate counts as positive.
                double yVar = latArray[i] - pvtLat0 >= 0 ? 1f : -1f;
                double xVar = lonArray[i] - pvtLon0 >= 0 ? 1f : -1f;

                Angle lat2 = Angle.FromDegrees(latArray[i]);
                Angle lon2 = Angle.FromDegrees(lonArray[i]);

                GlobalCoordinates _COORD_LOCATION = new GlobalCoordinates(lat2, lon2);

                GeodeticCurve geoReturn = geoCalc.CalculateGeodeticCurve(ellipsoid, latLonOrigin, _COORD_LOCATION);

                double distanceRoadTotal = geoReturn.EllipsoidalDistanceMeters;

                PositionVector_FromOrigin_ToLocation_List[i] = distanceRoadTotal;

                // EAST WEST AXIS <-----> 

                GlobalCoordinates _COORD_LOCATION_xAxis = new GlobalCoordinates(Angle.FromDegrees(pvtLat0), lon2);
                geoReturn = geoCalc.CalculateGeodeticCurve(ellipsoid, latLonOrigin, _COORD_LOCATION_xAxis);
                double distanceEastWest = geoReturn.EllipsoidalDistanceMeters * xVar;
                xAxisPositionVector_EastWest_List[i] = distanceEastWest;


                // NORTH SOUTH AXIS ^
                // UP ON THE VECTOR AXIS IS TRUE NORTH 
                // DOWN ON THE 
                // VECTOR AXIS IS TRUE SOUTH FROM THE ORIGIN OF THE TEST
                GlobalCoordinates _COORD_LOCATION_yAxis = new GlobalCoordinates(Angle.FromDegrees(latArray[i]), Angle.FromDegrees(pvtLon0));
                geoReturn = geoCalc.CalculateGeodeticCurve(ellipsoid, latLonOrigin, _COORD_LOCATION_yAxis);
                double distanceNorthSouth = geoReturn.EllipsoidalDistanceMeters * yVar;
                yAxisPositionVector_NorthSouth_List[i] = distanceNorthSouth;

            }
        }

        public void NX_Build_PositionVectos_X_Y_XY_ECEF_HIGH_PRECISION_CONVERTER(int idxBegin, int idxEnd,
                  double originLAT, double originLON, double originALT,
                  double[] yData_GNSS_Lat_RAW, double[] yData_GNSS_Lon_RAW, double[] yData_GNSS_Altitude,
                  ref List<double> yAxisPositionVector_NorthSouth_List, ref List<double> xAxisPositionVector_EastWest_List, ref List<double> PositionVector_FromOrigin_ToLocation_List)
        {

            // NX_Setup must run before NX_Build_PositionVectors, since it creates the lists the
            // build writes into and sizes them to the latitude array's length.
            NX_BuildPositionVectors_BASE positionBuilder = new NX_BuildPositionVectors_BASE(new NX_GNSS_ECEF_HIGHPRECISION_CONVERTER_CLASS());
            positionBuilder.NX_Setup(yData_GNSS_Lat_RAW.Length);
            positionBuilder.yAxis_Origin_ZERO_Lat = originLAT;
            positionBuilder.xAxis_Origin_ZERO_Lon = originLON;
            positionBuilder.Origin_ALT = originALT;
            positionBuilder.pvtLatArray = yData_GNSS_Lat_RAW;
            positionBuilder.pvtLonArray = yData_GNSS_Lon_RAW;
            // The altitude array is read at every index in range, so it must be at least idxEnd +
            // 1 long, like the latitude and longitude arrays.
            positionBuilder.pvtAltitude = yData_GNSS_Altitude;

            positionBuilder.idxBegin = idxBegin;
            positionBuilder.idxEnd = idxEnd;

            positionBuilder.NX_Build_PositionVectors();

            // The caller's lists are replaced by the builder's own list objects.
            yAxisPositionVector_NorthSouth_List = positionBuilder.yAxisPositionVector_NorthSouth_List;
            xAxisPositionVector_EastWest_List = positionBuilder.xAxisPositionVector_EastWest_List;
            PositionVector_FromOrigin_ToLocation_List = positionBuilder.PositionVector_FromOrigin_ToLocation_List;
        }

        /// <summary>
        /// Same as the high-precision variant, but distances come from
        /// NX_GNSS_ECEF_WELVAVEL_CONVERTER_CLASS.
        /// </summary>
        public void NX_Build_PositionVectos_X_Y_XY_RAW_ECEF_WELVAVEL(int idxBegin, int idxEnd,
                      double originLAT, double originLON, double originALT,
                      double[] yData_GNSS_Lat_RAW, double[] yData_GNSS_Lon_RAW, double[] yData_GNSS_Altitude,
                      ref List<double> yAxisPositionVector_NorthSouth_List, ref List<double> xAxisPositionVector_EastWest_List, ref List<double> PositionVector_FromOrigin_ToLocation_List)
        {

            NX_BuildPositionVectors_BASE positionBuilder = new NX_BuildPositionVectors_BASE(new NX_GNSS_ECEF_WELVAVEL_CONVERTER_CLASS());
            positionBuilder.NX_Setup(yData_GNSS_Lat_RAW.Length);
            positionBuilder.yAxis_Origin_ZERO_Lat = originLAT;
            positionBuilder.xAxis_Origin_ZERO_Lon = originLON;
            positionBuilder.Origin_ALT = originALT;
            positionBuilder.pvtLatArray = yData_GNSS_Lat_RAW;
            positionBuilder.pvtLonArray = yData_GNSS_Lon_RAW;
            positionBuilder.pvtAltitude = yData_GNSS_Altitude;

            positionBuilder.idxBegin = idxBegin;
            positionBuilder.idxEnd = idxEnd;

            positionBuilder.NX_Build_PositionVectors();

            yAxisPositionVector_NorthSouth_List = positionBuilder.yAxisPositionVector_NorthSouth_List;
            xAxisPositionVector_EastWest_List = positionBuilder.xAxisPositionVector_EastWest_List;
            PositionVector_FromOrigin_ToLocation_List = positionBuilder.PositionVector_FromOrigin_ToLocation_List;
        }

        /// <summary>
        /// Holds the origin, input arrays and index range as public fields and delegates every
        /// distance to the converter given to its constructor.
        /// </summary>
        public class NX_BuildPositionVectors_BASE
        {

            public List<double> yAxisPositionVector_NorthSouth_List;
            public List<double> xAxisPositionVector_EastWest_List;
            public List<double> PositionVector_FromOrigin_ToLocation_List;

            /// <summary>
            /// Replaces all three lists with initCount zeros each; the count must exceed the last
            /// index the build will write.
            /// </summary>
            public void NX_Setup(int initCount)
            {
                yAxisPositionVector_NorthSouth_List = new List<double>();
                xAxisPositionVector_EastWest_List = new List<double>();
                PositionVector_FromOrigin_ToLocation_List = new List<double>();

                for (int i = 0; i < initCount; i++)
                {
                    yAxisPositionVector_NorthSouth_List.Add(0);
                    xAxisPositionVector_EastWest_List.Add(0);
                    PositionVector_FromOrigin_ToLocation_List.Add(0);
                }
            }

            public int idxBegin = 0;
            public int idxEnd = 0;

            public double yAxis_Origin_ZERO_Lat = 0;
            public double xAxis_Origin_ZERO_Lon = 0;
            public double Origin_ALT = 0;

            public double[] pvtLatArray = null;
            public double[] pvtLonArray = null;
            public double[] pvtAltitude = null;


            /// <summary>
            /// Last computed values, overwritten on each loop pass.
            /// </summary>
            protected double PostionVectorXY = 0;
            protected double xAxisPositionVector_EastWest = 0;
            protected double yAxisPositionVector_NorthSouth = 0;

            #region Abstract Handler
            private NX_GNSS_ECEF_BASE_CLASS ecef = null;
            public NX_BuildPositionVectors_BASE(NX_GNSS_ECEF_BASE_CLASS _ecef)
            {
                this.ecef = _ecef;
            }

            /// <summary>
            /// Adjusts idxBegin and idxEnd on the fields themselves, so a later build on the same
            /// object starts from the adjusted values.
            /// </summary>
            public void NX_Build_PositionVectors()
            {
                if (idxBegin == 0)
                    idxBegin = 1;

                if (idxEnd == pvtLatArray.Length)
                    idxEnd = pvtLatArray.Length - 1;

                for (int i = idxBegin; i <= idxEnd; i++)
                {


                    // Uses the same sign rule as the ellipsoid method: a negative degree
                    // difference makes that component negative.
                    double yVar = pvtLatArray[i] - yAxis_Origin_ZERO_Lat >= 0 ? 1f : -1f;
                    double xVar = pvtLonArray[i] - xAxis_Origin_ZERO_Lon >= 0 ? 1f : -1f;

                    /************************************************************************/

                    double lat_RawData = pvtLatArray[i];
                    double lon_RawData = pvtLonArray[i];
                    double alt_RawData = pvtAltitude[i];

                    // NX_GetDistance takes the origin's latitude, longitude and altitude, then the
                    // target's; the total uses the sample's full position.
                    PostionVectorXY = ecef.NX_GetDistance(yAxis_Origin_ZERO_Lat, xAxis_Origin_ZERO_Lon, Origin_ALT, lat_RawData, lon_RawData, alt_RawData);
                    PositionVector_FromOrigin_ToLocation_List[i] = PostionVectorXY;

                    // *************************************************************/
                    // EAST WEST AXIS <-----> 
                    // AT LATTITUDE = 0; GET DISTANCE BETWEEN LONGITTUDES

                    xAxisPositionVector_EastWest = ecef.NX_GetDistance(yAxis_Origin_ZERO_Lat, xAxis_Origin_ZERO_Lon, Origin_ALT, yAxis_Origin_ZERO_Lat, lon_RawData, alt_RawData);
                    // The east-west magnitude comes from a target at origin latitude and sample
                    // longitude, but sample altitude; the sign is applied only here.
                    xAxisPositionVector_EastWest = xAxisPositionVector_EastWest * xVar;
                    xAxisPositionVector_EastWest_List[i] = xAxisPositionVector_EastWest;

                    // NORTH SOUTH AXIS ^
                    //	         UP ON THE VECTOR AXIS IS TRUE NORTH 
                    //          DOWN ON THE VECTOR AXIS IS TRUE SOUTH FROM THE ORIGIN OF THE TEST
                    // AT LONGITUE = 0; GET DISTANCE BETWEEN LATTITUDES
                    yAxisPositionVector_NorthSouth = ecef.NX_GetDistance(yAxis_Origin_ZERO_Lat, xAxis_Origin_ZERO_Lon, Origin_ALT, lat_RawData, xAxis_Origin_ZERO_Lon, alt_RawData);
                    // The north-south magnitude comes from a target at sample latitude, origin
                    // longitude and sample altitude, then takes the latitude sign.
                    yAxisPositionVector_NorthSouth = yAxisPositionVector_NorthSouth * yVar;
                    yAxisPositionVector_NorthSouth_List[i] = yAxisPositionVector_NorthSouth;

                }
            }
            #endregion

        }
    }
}
