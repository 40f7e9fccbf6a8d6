/*
 * Holds one process-wide registry of parsed shapes, keyed by name, plus the set of categories they
 * use. The static constructor creates the single instance, which is reached through Instance.
 * Loading a directory clears both collections, then parses each top-level .shape file in turn.
 * GetShape hands out clones, so callers can transform them without moving the stored shape.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LorreNor.Common;

namespace LorreNor.Shapes
{
    public sealed class ShapeManager
    {
        private static readonly ShapeManager instance;

        static ShapeManager()
        {
            instance = new ShapeManager();
        }

        readonly string EXCEPTION_SHAPE_NOT_FOUND = "The shape selected was not found.";

        private ConcurrentDictionary<string, Shape> _shapes = new ConcurrentDictionary<string, Shape>();

        private ConcurrentHashSet<string> _categories = new ConcurrentHashSet<string>();

        public static ShapeManager Instance => instance;

        private ShapeManager()
        {
        }

        public void LoadShapesFromDirectory(string directory)
        {
            // Clearing first makes a reload replace the registry instead of merging into it.
            _shapes.Clear();
            _categories.Clear();
            var files = Directory.GetFiles(directory, "*.shape", SearchOption.TopDirectoryOnly);
            foreach (var file in files)
            {
                LoadShapeFromFile(file);
            }
        }

        public Shape LoadShapeFromFile(string file)
        {
            var data = File.ReadAllText(file);
            var shape = new Shape(ref data);
            AddShape(shape);
            return shape;
        }

        public void AddShape(Shape shape)
        {
            // TryAdd keeps the first shape with a given name and skips later ones, but the
            // category is still recorded.
            _shapes.TryAdd(shape.Name, shape);
            _categories.Add(shape.Category);
        }
       
        /// <summary>
        /// Returns a sorted copy, so callers can change the list freely.
        /// </summary>
        public List<string> GetCategories()
        {
            var cats = _categories.ToList();
            cats.Sort();
            return cats;
        } 

        public List<string> GetShapeNames()
        {
            var names = _shapes.Keys.ToList();
            names.Sort();
            return names;
        }

        public bool ContainsShape(string name)
        {
            return _shapes.ContainsKey(name);
        }

        public Shape GetShape(string name)
        {
            // An unknown name throws KeyNotFoundException rather than returning null.
            Shape shape;
            if(!_shapes.TryGetValue(name, out shape))
                throw new KeyNotFoundException(EXCEPTION_SHAPE_NOT_FOUND);
            return shape.Clone() as Shape;
        } 
    }
}
