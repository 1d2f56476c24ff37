/*
 * Projects a WGS84 latitude and longitude given in degrees onto TM35FIN easting and northing,
 * using a series form of the transverse Mercator projection. It computes the meridian arc length
 * from the equator with a series in powers of the eccentricity. It then adds power series in the
 * longitude offset from the 27° east central meridian, scaled by the cosine of latitude. Easting
 * receives a 500,000 false easting; northing receives no offset.
 */
using System;

namespace VectorComponents.Graphs.Geodata
{
    /// <summary>
    /// Conversion from EPSG:4326 (WGS84 latitude and longitude) to TM35FIN grid coordinates.
    /// </summary>
    internal static class Tm35Coordinates
    {
        /// <summary>
        /// Convert latitude and longitude in EPSG:4326 to TM35FIN easting and northing.
        /// </summary>
        public static (double X, double Y) FromWgs84(double latitude, double longitude)
        {
            double central_meridian = 0.47123889803846897; // 27° east, in radians
            double semi_major_axis = 6378137.0;
            // A point on the central meridian has delta_longitude 0 and so gets an easting of
            // exactly 500,000.
            double false_easting = 500000.0;
            double scale_factor = 0.9996;

            double eccentricity_squared = 0.006694380022900787;
            double eccentricity_fourth = eccentricity_squared * eccentricity_squared;
            double eccentricity_sixth = eccentricity_fourth * eccentricity_squared;
            // The second eccentricity squared, e²/(1 − e²), is used both in eta_squared and
            // directly in the fifth- and sixth-order terms.
            double second_eccentricity_squared = eccentricity_squared / (1.0 - eccentricity_squared);

            double latitude_radians = latitude * Math.PI / 180.0;
            double longitude_radians = longitude * Math.PI / 180.0;

            double sin_ss = Math.Sin(latitude_radians);
            double cos_ss = Math.Cos(latitude_radians);
            double tan_ss = Math.Tan(latitude_radians);

            // nu is the radius of curvature in the prime vertical at this latitude.
            double nu = semi_major_axis / Math.Sqrt(1.0 - (eccentricity_squared * sin_ss * sin_ss));
            double psi = tan_ss * tan_ss;
            double eta_squared = second_eccentricity_squared * (cos_ss * cos_ss);
            // The longitude difference is multiplied by cos(latitude), and the series below use
            // powers of this product.
            double delta_longitude = (longitude_radians - central_meridian) * cos_ss;

            // Meridian arc length from the equator, truncated after the sixth power of the
            // eccentricity.
            double meridian_distance = semi_major_axis * (
                  ((1.0 - (eccentricity_squared / 4.0) - ((3.0 * eccentricity_fourth) / 64.0) - ((5.0 * eccentricity_sixth) / 256.0)) * latitude_radians)
                - (((3.0 * eccentricity_squared / 8.0) + (3.0 * eccentricity_fourth / 32.0) + (45.0 * eccentricity_sixth / 1024.0)) * Math.Sin(2.0 * latitude_radians))
                + (((15.0 * eccentricity_fourth / 256.0) + (45.0 * eccentricity_sixth / 1024.0)) * Math.Sin(4.0 * latitude_radians))
                - ((35.0 * eccentricity_sixth / 3072.0) * Math.Sin(6.0 * latitude_radians)));

            double easting = false_easting + (scale_factor * nu * (delta_longitude
                + (((1.0 - psi + eta_squared) * Math.Pow(delta_longitude, 3)) / 6.0)
                + (((5.0 - (18.0 * psi) + (psi * psi) + (72.0 * eta_squared) - (58.0 * second_eccentricity_squared)) * Math.Pow(delta_longitude, 5)) / 120.0)));
            // On the central meridian every series term vanishes, and northing reduces to
            // scale_factor × meridian_distance.
            double northing = scale_factor * (meridian_distance + (nu * tan_ss * ((delta_longitude * delta_longitude / 2.0)
                + (((5.0 - psi + (9.0 * eta_squared) + (4.0 * eta_squared * eta_squared)) * Math.Pow(delta_longitude, 4)) / 24.0)
                + (((61.0 - (58.0 * psi) + (psi * psi) + (600.0 * eta_squared) - (330.0 * second_eccentricity_squared)) * Math.Pow(delta_longitude, 6)) / 720.0))));

            return (easting, northing);
        }
    }
}
