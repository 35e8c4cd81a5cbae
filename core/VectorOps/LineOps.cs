/*
 * Converts angles between degrees and radians in double precision and returns float results.
 */
using System;

namespace VectorEditor.Core.VectorOps
{
    public static class LineOps
    {
        public static float Degrees2Radians(float degrees) => (float)(degrees * Math.PI / 180.0);

        public static float Radians2Degrees(float radians) => (float)(radians * 180.0 / Math.PI);
    }
}
