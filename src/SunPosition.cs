/*
 * Computes the sun's azimuth and altitude in radians from a time and a latitude and longitude in
 * degrees. The time is converted to UTC and counted in days from J2000.0. That count gives both a
 * local sidereal angle and the sun's ecliptic longitude, which is converted to right ascension and
 * declination and then, through the hour angle, to horizon coordinates. CorrectAngle wraps
 * intermediate angles into [0, 2π].
 */
using System;

public static class SunPosition
{
    const double Deg2Rad = Math.PI / 180;
    const double Rad2Deg = 180 / Math.PI;

    public static void CalculateSunPosition(
        DateTime dateTime, double latitude, double longitude, 
        out double outAzimuth, out double outAltitude)
    {
        // A DateTime whose Kind is Unspecified is treated as local time by ToUniversalTime.
        dateTime = dateTime.ToUniversalTime();

        // Number of days from J2000.0.
        double julianDate = 367 * dateTime.Year -
            (int)((7.0 / 4.0) * (dateTime.Year + (int)((dateTime.Month + 9.0) / 12.0))) +
            (int)((275.0 * dateTime.Month) / 9.0) +
            dateTime.Day - 730531.5;

        // julianDate counts only whole days and ignores the time of day. For 2000-01-01 UTC it
        // works out to 734000 - 3500 + 30 + 1 - 730531.5 = -0.5.
        double julianCenturies = julianDate / 36525.0;

        // This starts from a base hour value, adds a drift per century, and adds the UT hours
        // scaled by 1.0027379092558308.
        double siderealTimeHours = 6.6974 + 2400.0513 * julianCenturies +
            1.0027379092558308 * dateTime.TimeOfDay.TotalHours;

        // Multiplying by 15 turns hours into degrees, and adding longitude treats east as
        // positive.
        double siderealTimeDegrees = siderealTimeHours * 15 + longitude;

        // 地心の太陽の黄経
        julianCenturies = (julianDate + (double)dateTime.TimeOfDay.TotalHours / 24.0) / 36525.0;
        // Unlike the sidereal step, the julianCenturies used here includes the time of day. The
        // two angles computed here grow linearly with it and are wrapped into [0, 2π].
        double geocentricSunRightAscension = CorrectAngle(Deg2Rad *
            (280.466 + 36000.77 * julianCenturies));

        double geocentricSunDeclination = CorrectAngle(Deg2Rad *
            (357.529 + 35999.05 * julianCenturies));
        // The correction is computed in degrees from the second angle and its double, and then
        // converted to radians.
        double solarEquationOfTheCenter = Deg2Rad * ((1.915 - 0.005 * julianCenturies) *
            Math.Sin(geocentricSunDeclination) + 0.02 * Math.Sin(2 * geocentricSunDeclination));

        double geocentricSunApparentLongitude = CorrectAngle(geocentricSunRightAscension +
            solarEquationOfTheCenter);
        // The tilt starts at 23.439° and shrinks by 0.013° per century, and is converted to
        // radians.
        double trueObliquityOfTheEcliptic = (23.439 - 0.013 * julianCenturies) * Deg2Rad;

        // Atan2 keeps the right ascension in the correct quadrant, within [-π, π].
        double sunRightAscension = Math.Atan2(
            Math.Cos(trueObliquityOfTheEcliptic) * Math.Sin(geocentricSunApparentLongitude),
            Math.Cos(geocentricSunApparentLongitude));

        double sunDeclination = Math.Asin(Math.Sin(geocentricSunApparentLongitude) *
            Math.Sin(trueObliquityOfTheEcliptic));

        // The first term lies in [0, 2π] and the right ascension in [-π, π], so the difference
        // lies in [-π, 3π]. One subtraction of 2π then brings it into [-π, π].
        double observerHourAngle = CorrectAngle(siderealTimeDegrees * Deg2Rad) - sunRightAscension;
        if (observerHourAngle > Math.PI)
        {
            observerHourAngle -= 2 * Math.PI;
        }

        // altitude
        double altitude = Math.Asin(
            Math.Sin(latitude * Deg2Rad) * Math.Sin(sunDeclination) +
            Math.Cos(latitude * Deg2Rad)
            * Math.Cos(sunDeclination) * Math.Cos(observerHourAngle));

        // Azimuth Angle
        double azimuth_a = -Math.Sin(observerHourAngle);
        double azimuth_b = Math.Tan(sunDeclination) * Math.Cos(latitude * Deg2Rad) -
            Math.Sin(latitude * Deg2Rad) * Math.Cos(observerHourAngle);

        // Atan only covers (-π/2, π/2), and the two corrections move the result into [0, 2π). For
        // example, a = -1 and b = 1 gives -π/4 + 2π = 7π/4. When b is 0, the division gives
        // ±infinity and Atan returns ±π/2.
        double azimuth = Math.Atan(azimuth_a / azimuth_b);
        if (azimuth_b < 0)
        {
            azimuth = azimuth + Math.PI;
        }
        else if(azimuth_a < 0)
        {
            azimuth = azimuth + 2 * Math.PI;
        }

        // Both outputs are in radians.
        outAltitude = altitude;
        outAzimuth = azimuth;
    }

    /// <summary>
    /// Wraps an angle in radians into [0, 2π]. For example, -π/2 becomes 3π/2, while exactly -2π
    /// and 2π both come back as 2π.
    /// </summary>
    static double CorrectAngle(double angleInRadians)
    {
        if (angleInRadians < 0)
        {
            return 2 * Math.PI - (Math.Abs(angleInRadians) % (2 * Math.PI));
        }
        else if (angleInRadians > 2 * Math.PI)
        {
            return angleInRadians % (2 * Math.PI);
        }
        else
        {
            return angleInRadians;
        }
    }
}
