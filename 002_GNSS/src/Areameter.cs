/*
 * Accumulates the length, perimeter and enclosed area of a path fed one vertex at a time through
 * Step. The first call after construction or Reset only records the start point. Each later call
 * adds the segment from the previous point and recomputes the closed figure as if the current
 * point were joined back to the start. Points are either latitude/longitude in degrees, measured
 * on a sphere with a local flat approximation, or plain planar coordinates. Stored points keep
 * whichever form was passed, so one path should use a single kind. The getters return the latest
 * totals.
 */
using System;

namespace GNSS
{
    //http://www.regentsprep.org/regents/math/algebra/gt2/LDask.htm    
    public class Areameter
    {
        /// <summary>
        /// False until the first Step stores the start point.
        /// </summary>
        bool computing_area;
        double closed_area ;
        double closed_perimeter;
        double closure_dist;
        /// <summary>
        /// Running shoelace sum for planar input. It excludes the closing edge.
        /// </summary>
        double sum_area_elements;
        /// <summary>
        /// Running sum of mean latitude times longitude step, in radians squared, for geographic
        /// input.
        /// </summary>
        double open_area_radsq;
        double open_perimeter;
        double min_area_lat;
        double max_area_lat;
        double last_area_latY;
        double last_area_lonX;
        double start_area_latY ;
        double start_area_lonX;
        double PI = System.Math.PI;
        double TWOPI = 2 * System.Math.PI;
        double DEGTORAD = System.Math.PI / 180.0;
        /// <summary>
        /// Radius used to turn angles in radians into meters.
        /// </summary>
        double RAD2M = 6371000;

        public Areameter()
        {
            Reset();
        }

        public double GetArea()
        {
            return closed_area;
        }

        public double GetPerimeter()
        {
            return closed_perimeter;
        }

        public double GetLength()
        {
            return open_perimeter;
        }

        public double GetClosureDist()
        {
            return closure_dist;
        }

        public void Reset()
        {
            computing_area = false;
            closed_area = 0;
            closure_dist = 0;
            closed_perimeter = 0;
            sum_area_elements = 0;
            open_area_radsq =0;
            open_perimeter = 0;
            start_area_latY = 0;
            start_area_lonX =0;
            last_area_latY = 0;
            last_area_lonX= 0;
            min_area_lat= 0;
            max_area_lat =0;
}

        /// <summary>
        /// When bIsLatLon is true, latY and lonX are degrees. They are converted to radians here
        /// and stored that way as the last or start point.
        /// </summary>
        public void Step(double latY, double lonX, bool bIsLatLon)
        {
            if (bIsLatLon)
            {
                latY *= DEGTORAD;
                lonX *= DEGTORAD;
            }
            if (computing_area)
            {
                if (bIsLatLon)
                {
                    //for lat/lon "paralellogram" between current and last point
                    double meanLat = 0.5 * (latY + last_area_latY);
                    double deltaLon = lonX - last_area_lonX;
                    // Wraps the longitude step into -π..π so a segment across the ±180° meridian
                    // counts as short: 179° to -179° is +2°, not -358°.
                    if (deltaLon < -PI)
                    {
                        deltaLon += TWOPI;
                    }
                    else if (deltaLon > PI)
                    {
                        deltaLon -= TWOPI;
                    }
                    // Adds a strip area in radians squared. Its sign depends on the direction of
                    // travel.
                    open_area_radsq += meanLat * deltaLon;
                    // The band limits feed the cosine scale used for the area.
                    if (latY < min_area_lat)
                    {
                        min_area_lat = latY;

                    }
                    else if (latY > max_area_lat)
                    {
                        max_area_lat = latY;
                    }

                    //Compute distance between current and last pt
                    double cosMeanLat = System.Math.Cos(meanLat);
                    double deltaLat = latY - last_area_latY;
                    open_perimeter += RAD2M * System.Math.Sqrt(deltaLat * deltaLat + cosMeanLat * cosMeanLat * deltaLon * deltaLon);

                    // start - end pt closure distance
                    meanLat = 0.5 * (start_area_latY + latY);
                    cosMeanLat = System.Math.Cos(meanLat);
                    deltaLon = start_area_lonX - lonX;
                    deltaLat = start_area_latY - latY;
                    if (deltaLon < -PI)
                    {
                        deltaLon += TWOPI;
                    }
                    else if (deltaLon > PI)
                    {
                        deltaLon -= TWOPI;
                    }
                    double cosMidBand = System.Math.Cos((min_area_lat + max_area_lat) * 0.5);
                    // The closing edge back to the start is added only to this result, not to the
                    // running sum, so later steps can extend the path. The total is scaled by the
                    // radius squared and by the cosine of the middle of the latitude band seen so
                    // far.
                    closed_area = RAD2M * RAD2M * cosMidBand * (open_area_radsq + meanLat * deltaLon);
                    closure_dist = RAD2M * System.Math.Sqrt(deltaLat * deltaLat + cosMeanLat * cosMeanLat * deltaLon * deltaLon);
                    closed_perimeter = open_perimeter + closure_dist;
                }
                else
                {
                    //Distance from current pt to start
                    double dx = lonX - start_area_lonX;
                    double dy = latY - start_area_latY;
                    // Straight-line gap from the current point back to the start.
                    closure_dist = System.Math.Sqrt(dx * dx + dy * dy);

                    //Euler's theorem accumultion
                    sum_area_elements += last_area_lonX * latY - lonX * last_area_latY;
                    closed_area = sum_area_elements;
                    // The closing term is skipped when the current point coincides with the start.
                    if (System.Math.Abs(dx) > 1.0e-16 || System.Math.Abs(dy) > 1.0e-16)
                    {
                        closed_area += lonX * start_area_latY - start_area_lonX * latY;
                    }
                    closed_area *= 0.5;
                    //Distance between current and last pt
                    dx = lonX - last_area_lonX;
                    dy = latY - last_area_latY;
                    open_perimeter += System.Math.Sqrt(dx * dx + dy * dy);
                    closed_perimeter = open_perimeter + closure_dist;
                }
            }
            else
            {
                start_area_latY = latY;
                start_area_lonX = lonX;
                min_area_lat = latY;
                max_area_lat = latY;
                computing_area = true;
            }
            last_area_latY = latY;
            last_area_lonX = lonX;
        }
    }
}
