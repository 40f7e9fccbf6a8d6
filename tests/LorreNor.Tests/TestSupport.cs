using System;
using System.IO;
using LorreNor.Shapes;
using Xunit;

// ShapeManager and DataStorage are process-wide, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LorreNor.Tests
{
    internal static class TestSupport
    {
        public static string ShapesDirectory => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "shapes");

        /// <summary>Loads the shipped shapes, as the programs do at start.</summary>
        public static void LoadShapes() => ShapeManager.Instance.LoadShapesFromDirectory(ShapesDirectory);

        public static string NewTempDirectory()
        {
            var dir = Path.Combine(Path.GetTempPath(), "lorrenor-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
