using System;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using LorreNor.Document;
using LorreNor.Document.Saving;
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

        /// <summary>A new map as the desktop's New makes it: one bubble.</summary>
        public static DocumentController NewController()
        {
            LoadShapes();
            return DocumentManager.GetDocumentController(DocumentManager.CreateNewDocument());
        }

        public static Bubble FirstBubble(DocumentController controller) => controller.GetDocument().Bubbles.First();

        public static void SelectOnly(DocumentController controller, ISelectable item)
        {
            controller.Deselect();
            controller.SelectObject(item);
        }

        /// <summary>Opens a file through DocumentManager.LoadDocument, as the desktop's Open does.</summary>
        public static (Document.Document document, JalbeTraSaveFormat saver, string error) Open(string file, SecureString password = null)
        {
            var done = new TaskCompletionSource<(Document.Document, JalbeTraSaveFormat, string)>();
            DocumentManager.LoadDocument(file, () => password,
                (doc, saver) => done.TrySetResult((doc, saver, null)),
                error => done.TrySetResult((null, null, error)));
            Assert.True(done.Task.Wait(TimeSpan.FromSeconds(30)), "the open neither completed nor failed");
            return done.Task.Result;
        }

        /// <summary>Runs a save and waits for its SaveComplete.</summary>
        public static void WaitForSave(SaveFormat format, Action start)
        {
            var done = new TaskCompletionSource<bool>();
            format.SaveComplete += (s, e) => done.TrySetResult(true);
            start();
            Assert.True(done.Task.Wait(TimeSpan.FromSeconds(30)), "the save did not complete");
        }

        public static string NewTempDirectory()
        {
            var dir = Path.Combine(Path.GetTempPath(), "lorrenor-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
