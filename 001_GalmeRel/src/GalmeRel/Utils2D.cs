using System;
using System.Collections.Generic;
using System.Linq;
using Alpha;

// ReSharper disable once CheckNamespace

namespace GalmeRel
{
    public class Utils2D
    {
        /// <summary>
        /// Uses the smaller axis ratio, so the aspect ratio is kept and both sides fit. For
        /// example, size (200,100) into (50,50) gives scale 0.25 and the result (50,25).
        /// </summary>
        public static Float2 ScaleSizeToFit(Float2 size, Float2 fitTo)
        {
            double scale = Math.Min(fitTo.X / size.X, fitTo.Y / size.Y);

            // Results are rounded to whole units and raised to at least 1, so a very thin size
            // never collapses to zero. A zero input size gives a ratio of infinity or NaN.
            var width = (int)Math.Round(size.X * scale);

            var height = (int)Math.Round(size.Y * scale);

            if (width == 0)
            {
                width = 1;
            }

            if (height == 0)
            {
                height = 1;
            }

            return new Float2(width, height);
        }

        /// <summary>
        /// Same rule as the Float2 overload. Only the box sizes are used, and the result is
        /// anchored at the default origin.
        /// </summary>
        public static BoundingBoxN<Float2> ScaleSizeToFit(BoundingBoxN<Float2> size, BoundingBoxN<Float2> fitTo)
        {
            double scale = Math.Min(fitTo.Width() / size.Width(), fitTo.Height() / size.Height());

            var width = (int)Math.Round(size.Width() * scale);

            var height = (int)Math.Round(size.Height() * scale);

            if (width == 0)
            {
                width = 1;
            }

            if (height == 0)
            {
                height = 1;
            }

            return new BoundingBoxN<Float2>(default(Float2), new Float2(width, height));
        }

        public static Float2[] TransformArcToLineSegments(Float2 vcCenter, float fStartDeg, float fEndDeg, float fRadiusX, float fRadiusY)
        {
            // Divided by 360, this is the arc length of one degree of an ellipse, with the mean
            // radius taken as a circle's. For radii 100 and 100 it is about 1.745, so the step is
            // about 5.73 degrees.
            float fCircumference2 = (fRadiusX + fRadiusY) * (float)Math.PI / 360f;   // approximate length of one degree of the oval's arc
            float fStepDeg = 10f / fCircumference2;         // So each step represents about 10 pixels.
            fStepDeg = MathF.Clamp(fStepDeg, 2f, 22.5f);      // round up to smallest of 16 equal arcs in circle, and down to 2 degrees

            // These now represent our angle as 0 to 360 and NOT yet in radians, we ALSO rotate them left by 90 degrees to place zero at the top of the Arc
            fStartDeg = Normalize0To360(fStartDeg) - 90f;   // from 0 to 360 and not radians
            fEndDeg = Normalize0To360(fEndDeg) - 90f;     // from 0 to 360 and not radians
            if (fEndDeg < fStartDeg)
                fEndDeg += 360f;                            // adjust if we go across the zero point

            // Calculate our starting point and add that into the result first.
            float fAngleDeg = fStartDeg;                        // init around our circle for the draw

            Float2 vcPoint = vcCenter + new Float2(MathF.Cos(fAngleDeg * (float)(Math.PI / 180)) * fRadiusX,
                MathF.Sin(fAngleDeg * (float)(Math.PI / 180)) * fRadiusY);

            var vcPoints = new List<Float2>
            {
                vcPoint
            };

            int i = 0;
            bool exit = false;
            // The counter limits the loop to 361 steps. With the minimum step of 2 degrees, a span
            // of up to 360 degrees needs at most 180 steps.
            while (i <= 360 && !exit)
            {
                fAngleDeg += fStepDeg;
                // The last step is clamped so the chain ends exactly at fEndDeg, once. This can give
                // a short final segment.
                if (fAngleDeg >= fEndDeg)
                {
                    fAngleDeg = fEndDeg;
                    exit = true;
                }

                vcPoint = vcCenter + new Float2(MathF.Cos(fAngleDeg * (float)(Math.PI / 180)) * fRadiusX,
                    MathF.Sin(fAngleDeg * (float)(Math.PI / 180)) * fRadiusY);

                vcPoints.Add(vcPoint);

                i++;
            }

            return vcPoints.ToArray();
        }

        /// <summary>
        /// Folds any angle into 0..360, keeping 0 and 360 as they are. For example, 450 gives 90
        /// and -30 gives 330.
        /// </summary>
        private static float Normalize0To360(float a)
        {
            if (a < 0.0f || a > 360.0f)
            {
                float v = MathF.Abs(a / 360.0f);
                bool negative = a < 0.0f;
                a = 360.0f * (v - (int)v);
                if (negative)
                    a = 360.0f - a;
            }
            return a;
        }
    }
}
