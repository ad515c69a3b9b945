// Stand-in for the maker's sensor-math DLL FentadorMath.NewMath (not available here): turns the four sensor
// values of a shot into a screen position, with plain trilateration over the cabinet's warning_* calibration.
//   SetSetting(JObject)  the warning_* JSON: screen{widthPx,heightPx,widthMm,heightMm},
//                        sensor{spanXMm,spanYMm,offsetXMm,offsetYMm}, soundSpeed{atZeroC,perDegreeC}
//   NewFiguresStart(a, b, c, d, temperature, inch, subType)
//                        a..d: microseconds from the impact to sensors 1..4 at the corners of the sensor frame
//                        (1 top-left, 2 top-right, 3 bottom-left, 4 bottom-right); temperature in degrees C.
//                        inch/subType name the cabinet; the calibration given to SetSetting is that cabinet's.
//   convert_point        screen pixels, origin at the screen's top-left, y upwards (negative inside the screen;
//                        the launcher adds the screen height)
//   convert_offset       the sensor frame's mounting offset in the same units (subtracted by the caller)
using System;
using Newtonsoft.Json.Linq;

namespace FentadorMath
{
    public struct MathPoint
    {
        public double x;
        public double y;

        public MathPoint(double x, double y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public class NewMath
    {
        public MathPoint convert_point;
        public MathPoint convert_offset;

        // Calibration (defaults: the 32-inch cabinet, warning_32.json)
        private double widthPx = 1920, heightPx = 1080, widthMm = 708.4, heightMm = 398.5;
        private double spanXMm = 748.4, spanYMm = 438.5, offsetXMm, offsetYMm;
        private double soundAtZeroC = 331.3, soundPerDegreeC = 0.606;

        public void SetSetting(JObject setting)
        {
            JToken screen = setting["screen"], sensor = setting["sensor"], sound = setting["soundSpeed"];
            widthPx = Value(screen, "widthPx", widthPx);
            heightPx = Value(screen, "heightPx", heightPx);
            widthMm = Value(screen, "widthMm", widthMm);
            heightMm = Value(screen, "heightMm", heightMm);
            spanXMm = Value(sensor, "spanXMm", spanXMm);
            spanYMm = Value(sensor, "spanYMm", spanYMm);
            offsetXMm = Value(sensor, "offsetXMm", offsetXMm);
            offsetYMm = Value(sensor, "offsetYMm", offsetYMm);
            soundAtZeroC = Value(sound, "atZeroC", soundAtZeroC);
            soundPerDegreeC = Value(sound, "perDegreeC", soundPerDegreeC);
        }

        public void NewFiguresStart(int a, int b, int c, int d, double temperature, int inch, int subType)
        {
            // Speed of sound in mm per microsecond.
            double speed = (soundAtZeroC + soundPerDegreeC * temperature) / 1000.0;
            double d1 = a * speed, d2 = b * speed, d3 = c * speed, d4 = d * speed;
            double w = spanXMm, h = spanYMm;

            // Position in the sensor frame (mm from sensor 1, y downwards): each pair of sensors on one side.
            double x = ((d1 * d1 - d2 * d2 + w * w) / (2 * w) + (d3 * d3 - d4 * d4 + w * w) / (2 * w)) / 2;
            double y = ((d1 * d1 - d3 * d3 + h * h) / (2 * h) + (d2 * d2 - d4 * d4 + h * h) / (2 * h)) / 2;

            // The screen sits in the middle of the sensor frame.
            double pxPerMmX = widthPx / widthMm, pxPerMmY = heightPx / heightMm;
            double screenX = (x - (w - widthMm) / 2) * pxPerMmX;
            double screenY = (y - (h - heightMm) / 2) * pxPerMmY;

            convert_point = new MathPoint(screenX, -screenY);
            convert_offset = new MathPoint(-offsetXMm * pxPerMmX, offsetYMm * pxPerMmY);
        }

        private static double Value(JToken section, string key, double fallback)
        {
            JToken v = section?[key];
            return v == null ? fallback : (double)v;
        }
    }
}
