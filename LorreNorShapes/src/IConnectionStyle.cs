/*
 * Contract for cloneable styles that build SkiaSharp paths joining two points.
 */
using System;
using SkiaSharp;

namespace LorreNor.Shapes
{
    public interface IConnectionStyle : ICloneable
    {
        SKPath CreatePath(SKPoint from, SKPoint to, float thickness);
        SKPath CreateLine(SKPoint from, SKPoint to);
    }
}
