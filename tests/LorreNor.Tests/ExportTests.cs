/*
 * Exercises exporting a map document to PDF, SVG, XPS and raster image files, and saving and
 * reopening it through a Dropbox folder. MapOfThree builds a three-bubble map in which one bubble
 * is moved, so the map's Bounds do not start at the origin. Export writes the map through a chosen
 * SaveFormat into a fresh temp directory and blocks until SaveComplete fires; each test then reads
 * the file back and checks its structure against those Bounds. DropboxTests point the process-wide
 * DataStorage.DropboxDirectory at a temp folder in the constructor and clear it in Dispose, so
 * each test works in its own folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using LorreNor.Common;
using LorreNor.Document;
using LorreNor.Document.Saving;
using SkiaSharp;
using Xunit;
using static LorreNor.Tests.TestSupport;

namespace LorreNor.Tests
{
    public class ExportTests
    {
        /// <summary>Three bubbles, one of them moved to (300, 400).</summary>
        private static DocumentController MapOfThree()
        {
            // NewController already holds one bubble, so after the two AddBubble calls the map has
            // three, and only the last one added is moved.
            var controller = NewController();
            controller.AddBubble();
            var third = controller.AddBubble();
            // SetBubbleLocation takes no bubble argument, so the third bubble is made the sole
            // selection before the move.
            SelectOnly(controller, third);
            controller.SetBubbleLocation(300, 400);
            controller.Deselect();
            return controller;
        }

        /// <summary>
        /// The create callback receives the document and the target path, which lets each test pick
        /// the SaveFormat type. WaitForSave subscribes to SaveComplete before starting the export,
        /// so a save that finishes quickly still releases the wait.
        /// </summary>
        private static string Export(DocumentController controller, Func<Document.Document, string, SaveFormat> create, string extension)
        {
            string file = Path.Combine(NewTempDirectory(), "map." + extension);
            var format = create(controller.GetDocument(), file);
            WaitForSave(format, () => controller.Export(format));
            return file;
        }

        [Fact]
        public void Pdf_HasOnePageOfTheMapsSize()
        {
            var controller = MapOfThree();
            SKRect bounds = controller.GetDocument().Bounds;
            // ASCII decoding is enough here: binary streams become junk characters, but the PDF
            // dictionary keywords the regexes look for stay readable.
            string pdf = Encoding.ASCII.GetString(File.ReadAllBytes(Export(controller, (d, f) => new PDFSaveFormat(d, f), "pdf")));

            Assert.StartsWith("%PDF", pdf);
            // The \b stops "/Type /Pages", the page tree node, from matching, so only leaf page
            // objects are counted.
            Assert.Single(Regex.Matches(pdf, @"/Type /Page\b").Cast<Match>());
            var box = Regex.Match(pdf, @"/MediaBox \[0 0 ([\d.]+) ([\d.]+)\]");
            // The precision argument 1 compares to one decimal place, which tolerates the rounding
            // in the written MediaBox numbers.
            Assert.Equal(bounds.Width, float.Parse(box.Groups[1].Value), 1);
            Assert.Equal(bounds.Height, float.Parse(box.Groups[2].Value), 1);
        }

        [Fact]
        public void Svg_HoldsTheMapsShapesOnABackgroundOverTheWholePicture()
        {
            var controller = MapOfThree();
            // The colour components 0x12, 0x34 and 0x56 are expected back as the hex fill
            // "#123456" on the background rect.
            controller.SetBackgroundColor(new SKColor(0x12, 0x34, 0x56));
            SKRect bounds = controller.GetDocument().Bounds;
            string svg = File.ReadAllText(Export(controller, (d, f) => new SVGSaveFormat(d, f), "svg"));

            Assert.Contains("<svg", svg);
            Assert.Contains($"width=\"{bounds.Width}\"", svg);
            // The map does not start at the origin; the background is still one unmoved rectangle.
            Assert.NotEqual(SKPoint.Empty, bounds.Location);
            Assert.Contains($"<rect fill=\"#123456\" width=\"{bounds.Width}\" height=\"{bounds.Height}\"/>", svg);
            // Each bubble is filled and bordered along its shape.
            Assert.True(Regex.Matches(svg, "<path").Count >= 6);
            // Stripping tspan closers and newlines joins a label split across spans or lines, so
            // the default bubble text can be found whole.
            Assert.Contains("New Bubble", svg.Replace("</tspan>", "").Replace("\n", ""));
        }

        [Fact]
        public void Xps_FailsClearlyWhereSkiaHasNoBackendAndLeavesNoFile()
        {
            var controller = MapOfThree();
            string file = Path.Combine(NewTempDirectory(), "map.xps");
            var format = new XPSSaveFormat(controller.GetDocument(), file);
            // A non-null XPS document means this platform's Skia can write XPS, so the failure
            // path cannot be tested here.
            if (SKDocument.CreateXps(new MemoryStream()) != null)
                return; // Windows writes XPS.
            // Task.Wait wraps the task's exception in an AggregateException, so the
            // NotSupportedException is checked as its InnerException.
            var failure = Assert.Throws<AggregateException>(() => format.SaveAsync().Wait());
            Assert.IsType<NotSupportedException>(failure.InnerException);
            Assert.Contains("XPS", failure.InnerException.Message);
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void EveryImageFormat_WritesAFileOfThatFormat()
        {
            var controller = MapOfThree();
            SKRect bounds = controller.GetDocument().Bounds;
            // Each key is used as the file extension, and each value both chooses the encoder and
            // is compared with the format SKCodec detects.
            var formats = new Dictionary<string, SKEncodedImageFormat>
            {
                ["gif"] = SKEncodedImageFormat.Gif, ["jpg"] = SKEncodedImageFormat.Jpeg, ["png"] = SKEncodedImageFormat.Png,
                ["bmp"] = SKEncodedImageFormat.Bmp, ["wbmp"] = SKEncodedImageFormat.Wbmp, ["webp"] = SKEncodedImageFormat.Webp,
            };
            foreach (var format in formats)
            {
                string file = Export(controller, (d, f) => new ImageSaveFormat(d, f, format.Value), format.Key);
                // SKCodec.Create identifies the format from the file's content, so the check holds
                // regardless of the extension.
                using (var codec = SKCodec.Create(file))
                {
                    Assert.Equal(format.Value, codec.EncodedFormat);
                    // The image size is the map's Bounds truncated to whole pixels.
                    Assert.Equal(((int)bounds.Width, (int)bounds.Height), (codec.Info.Width, codec.Info.Height));
                }
            }

            // WBMP: type 0, then the width and height as multi-byte integers (seven bits a byte,
            // high bit set on all but the last), then 1-bit rows padded to a byte; white is 1.
            int width = (int)bounds.Width, height = (int)bounds.Height;
            // Between 128 and 16383 each dimension takes exactly two multi-byte bytes. For
            // example, a width of 300 gives 0x80 | (300 >> 7) = 0x82, then 300 & 0x7F = 0x2C.
            Assert.InRange(width, 128, 16383);
            Assert.InRange(height, 128, 16383);
            string wbmp = Export(controller, (d, f) => new ImageSaveFormat(d, f, SKEncodedImageFormat.Wbmp), "wbmp");
            byte[] bytes = File.ReadAllBytes(wbmp);
            // The second zero is the WBMP fixed-header byte that follows the type byte.
            Assert.Equal(new byte[] { 0, 0, (byte)(0x80 | width >> 7), (byte)(width & 0x7F), (byte)(0x80 | height >> 7), (byte)(height & 0x7F) }, bytes.Take(6));
            // Each row takes (width + 7) / 8 bytes; a width of 300 gives 38 bytes per row, after
            // the 6 header bytes.
            Assert.Equal(6 + height * ((width + 7) / 8), bytes.Length);
            // 0xFF means the first eight pixels of the top row are all white.
            Assert.Equal(0xFF, bytes[6]);

            // GDI+ decodes the GIF independently of Skia, and the test confirms its RawFormat is
            // GIF.
            using (var gif = System.Drawing.Image.FromFile(Export(controller, (d, f) => new ImageSaveFormat(d, f, SKEncodedImageFormat.Gif), "gif")))
                Assert.Equal(System.Drawing.Imaging.ImageFormat.Gif.Guid, gif.RawFormat.Guid);
        }
    }

    public class DropboxTests : IDisposable
    {
        private readonly string _folder = NewTempDirectory();

        public DropboxTests()
        {
            // DropboxDirectory is static, so it is set per test here and reset in Dispose.
            DataStorage.DropboxDirectory = _folder;
        }

        public void Dispose()
        {
            DataStorage.DropboxDirectory = null;
        }

        [Fact]
        public void SaveListAndOpen_RoundTripThroughTheDropboxFolder()
        {
            var controller = NewController();
            controller.AddBubble();
            // The empty file exists before the save, so it appears in the file list offered to the
            // save callback.
            File.WriteAllText(Path.Combine(_folder, "older.opm"), "");

            List<string> offered = null;
            // The callback receives the files already in the folder and a save action; calling
            // save with a name chooses the file written.
            var saver = new DropboxSaveFormat(controller.GetDocument(), (files, save) =>
            {
                offered = files;
                save("plans.opm");
            });
            WaitForSave(saver, () => controller.SaveAs(saver));
            // The list was taken before plans.opm was written, so it holds only the older file.
            Assert.Equal(new List<string> { "older.opm" }, offered);
            // The controller takes the name in its own SaveComplete handler, which runs after the test's.
            Assert.True(System.Threading.SpinWait.SpinUntil(() => controller.GetDocument().Name == "plans", 5000));

            // This parameterless DropboxSaveFormat is used only to list and open files.
            var opener = new DropboxSaveFormat();
            Assert.Equal(new List<string> { "older.opm", "plans.opm" }, opener.GetDropboxFileList().Result);
            opener.SetFilename("plans.opm");
            OpenCompleteEventArgs opened = null;
            opener.OpenComplete += (s, e) => opened = e;
            // The handler is attached before OpenAsync, so opened is set by the time Wait returns.
            opener.OpenAsync().Wait();
            Assert.True(opened.Success);
            // The reopened map holds the same bubbles in the same order, compared by ID.
            Assert.Equal(controller.GetDocument().Bubbles.Select(b => b.ID), opened.Document.Bubbles.Select(b => b.ID));

            // Saving again writes the same file without asking for a name.
            controller.AddBubble();
            WaitForSave(saver, controller.Save);
            // The file list is unchanged, so the second save overwrote plans.opm rather than
            // creating a new file.
            Assert.Equal(new List<string> { "older.opm", "plans.opm" }, opener.GetDropboxFileList().Result);
            // Three bubbles: the one a new map starts with, the one added before the first save,
            // and the one added before this save.
            Assert.Equal(3, Open(Path.Combine(_folder, "plans.opm")).document.Bubbles.Count);
        }

        [Fact]
        public void NoDropboxFolder_GivesNoFileList()
        {
            // This subfolder is never created, so the Dropbox folder does not exist.
            DataStorage.DropboxDirectory = Path.Combine(_folder, "missing");
            // A missing folder gives null rather than an empty list.
            Assert.Null(new DropboxSaveFormat().GetDropboxFileList().Result);
        }
    }
}
