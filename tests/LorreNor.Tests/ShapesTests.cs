/*
 * Exercises shapes parsed from text data, the ShapeManager registry, RichTextView layout,
 * replacement and cloning, RichTextEditor drawing and cursor editing, and the connection styles'
 * path geometry. ShapeManager is process-wide, so every shape test reloads the shipped shapes
 * before use. The rich-text tests call Revalidate or DrawText to lay text into a path, then
 * inspect the per-character positions _xs and _ys and the _text buffer directly. Rectangles are
 * compared edge by edge to one decimal place through AssertRect.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LorreNor.Common;
using LorreNor.Shapes;
using SkiaSharp;
using Xunit;

namespace LorreNor.Tests
{
    public class ShapeTests
    {
        [Fact]
        public void Shape_ReadsHeaderLinesAndPathFromFileData()
        {
            // The header lines are name, author and category, followed by the path string;
            // anything after those four lines is not read, and CRLF line breaks are accepted.
            string data = "Box\r\nMe\r\nTests\r\nM 0 0 L 512 0 L 512 512 L 0 512 Z\r\nignored";
            var shape = new Shape(ref data);
            Assert.Equal(("Box", "Me", "Tests"), (shape.Name, shape.Author, shape.Category));
            // The shape's Bounds are the extent of its path, here a 512-unit square at the origin.
            Assert.Equal(new SKRect(0, 0, 512, 512), shape.Bounds);

            string tooShort = "Box\nMe";
            // Data with fewer than four lines throws instead of producing a partial shape.
            Assert.Throws<InvalidOperationException>(() => new Shape(ref tooShort));
        }

        [Fact]
        public void ShippedShapes_LoadAndFillTheDefaultBox()
        {
            TestSupport.LoadShapes();
            foreach (var name in new[] { "Circle", "Rectangle" })
            {
                var bounds = ShapeManager.Instance.GetShape(name).Bounds;
                // Each shipped shape fills the 512 by 512 box at the origin, to one decimal place.
                Assert.Equal(0, bounds.Left, 1);
                Assert.Equal(0, bounds.Top, 1);
                Assert.Equal(512, bounds.Width, 1);
                Assert.Equal(512, bounds.Height, 1);
            }
        }

        [Fact]
        public void SetBounds_FitsTheShapeAndRepeatedCallsDoNotCompound()
        {
            TestSupport.LoadShapes();
            var shape = ShapeManager.Instance.GetShape("Rectangle");
            // The arguments are left, top, width, height and rotation, so the result is (10, 20)
            // to (110, 70). Repeating the call gives the same box, so the shape is fitted afresh
            // each time rather than scaled from its current bounds.
            shape.SetBounds(10, 20, 100, 50, 0);
            AssertRect(new SKRect(10, 20, 110, 70), shape.Bounds);
            shape.SetBounds(10, 20, 100, 50, 0);
            AssertRect(new SKRect(10, 20, 110, 70), shape.Bounds);

            shape.Transform(5, -5, 10, 10, 0);
            // Transform is relative: it moves by (5, -5) and grows by 10 each way, so 10,20,110,70
            // becomes 15,15,125,75.
            AssertRect(new SKRect(15, 15, 125, 75), shape.Bounds);

            // A quarter turn about the centre swaps the width and height of the box.
            shape.SetBounds(0, 0, 100, 50, 90);
            // The centre of the 100 by 50 box is (50, 25); after the quarter turn the box is 50
            // wide and 100 high about that centre, giving 25,-25,75,75.
            AssertRect(new SKRect(25, -25, 75, 75), shape.Bounds);
        }

        [Fact]
        public void ShapeManager_HandsOutClonesAndKeepsTheFirstShapeOfAName()
        {
            TestSupport.LoadShapes();
            var clone = ShapeManager.Instance.GetShape("Circle");
            clone.SetBounds(0, 0, 10, 10, 0);
            // GetShape returns a clone, so resizing it leaves the registered Circle at 512 wide.
            Assert.Equal(512, ShapeManager.Instance.GetShape("Circle").Bounds.Width, 1);

            string other = "Circle\nSomeone\nZeta\nM 0 0 L 10 0 L 10 10 Z";
            ShapeManager.Instance.AddShape(new Shape(ref other));
            // A second shape named Circle is not kept in place of the first, yet its category Zeta
            // is still registered.
            Assert.Equal(512, ShapeManager.Instance.GetShape("Circle").Bounds.Width, 1);
            Assert.Equal(new List<string> { "Basic", "Zeta" }, ShapeManager.Instance.GetCategories());
            Assert.Equal(new List<string> { "Circle", "Rectangle" }, ShapeManager.Instance.GetShapeNames());

            // An unknown name throws KeyNotFoundException rather than returning null.
            Assert.Throws<KeyNotFoundException>(() => ShapeManager.Instance.GetShape("Nonexistent"));

            // Loading again replaces every shape and category.
            TestSupport.LoadShapes();
            // After a reload, only the shipped category remains, so Zeta is gone.
            Assert.Equal(new List<string> { "Basic" }, ShapeManager.Instance.GetCategories());
        }

        /// <summary>
        /// Compares each edge to one decimal place, since transformed float coordinates rarely
        /// match exactly.
        /// </summary>
        internal static void AssertRect(SKRect expected, SKRect actual)
        {
            Assert.Equal(expected.Left, actual.Left, 1);
            Assert.Equal(expected.Top, actual.Top, 1);
            Assert.Equal(expected.Right, actual.Right, 1);
            Assert.Equal(expected.Bottom, actual.Bottom, 1);
        }
    }

    public class RichTextTests
    {
        /// <summary>
        /// Each call makes a new paint object, which lets the tests check paint identity with
        /// Assert.Same.
        /// </summary>
        private static SKPaintSavable Paint(float size) => new SKPaintSavable { TextSize = size, Color = SKColors.Black };

        private static SKPath Box(float width, float height)
        {
            var path = new SKPath();
            path.AddRect(new SKRect(0, 0, width, height));
            return path;
        }

        [Fact]
        public void Revalidate_WrapsWordsInsideTheShapeAndDropsWhatDoesNotFit()
        {
            var text = new RichTextView();
            text.AppendText("alpha beta gamma delta epsilon zeta eta theta", Paint(16));
            text.TextAlignment = TextAlignment.LEFT;
            // Revalidate lays the text into the path and records one x and y per placed character
            // in _xs and _ys.
            text.Revalidate(Box(120, 400));

            Assert.Equal(text.TextLength, text._xs.Count);
            Assert.All(text._xs, x => Assert.InRange(x, 0, 120));
            // Every line starts with a whole word.
            var starts = Enumerable.Range(0, text._xs.Count).Where(i => i == 0 || text._ys[i] != text._ys[i - 1]).ToList();
            Assert.True(starts.Count > 1);
            // Each line break falls at a space, either just before or at the first character of
            // the new line.
            Assert.All(starts.Skip(1), i => Assert.True(text._text[i - 1] == ' ' || text._text[i] == ' '));

            // A shape one line high keeps only the first line.
            text.Revalidate(Box(120, 20));
            Assert.True(text._xs.Count < text.TextLength);
            Assert.Single(text._ys.Distinct());

            // A word wider than the shape is broken, and the text after it is still laid out.
            text = new RichTextView();
            text.AppendText("Supercalifragilistic is long", Paint(16));
            text.TextAlignment = TextAlignment.CENTER;
            text.Revalidate(Box(60, 400));
            // Even with an over-wide word broken, every character is still placed within the
            // 60-wide box.
            Assert.Equal(text.TextLength, text._xs.Count);
            Assert.All(text._xs, x => Assert.InRange(x, 0, 60));
        }

        [Fact]
        public void Revalidate_CentresAndRightAlignsLines()
        {
            var text = new RichTextView();
            text.AppendText("word", Paint(16));
            text.TextAlignment = TextAlignment.LEFT;
            text.Revalidate(Box(300, 100));
            float left = text._xs[0];
            text.TextAlignment = TextAlignment.CENTER;
            text.Revalidate(Box(300, 100));
            float centre = text._xs[0];
            text.TextAlignment = TextAlignment.RIGHT;
            text.Revalidate(Box(300, 100));
            float right = text._xs[0];

            Assert.True(left < centre && centre < right);
            // Centre alignment sits halfway between left and right: with free space s on the line,
            // the first x moves by 0, s/2 and s.
            Assert.Equal(centre - left, right - centre, 1);
        }

        [Fact]
        public void Replace_IgnoresCaseKeepsTheReplacedFormatAndDoesNotRecurse()
        {
            var red = Paint(20);
            var black = Paint(12);
            var text = new RichTextView();
            text.AppendText("Cat and ", black);
            text.AppendText("CAT", red);

            // Both "Cat" and "CAT" match case-insensitively. The inserted "cats" contains "cat"
            // but is not matched again, so the count is 2.
            Assert.Equal(2, text.Replace("cat", "cats"));
            Assert.Equal("cats and cats", new string(text.Text.ToArray()));
            // Replaced text keeps the paint of the text it replaced, so the end is still red and
            // the start still black.
            Assert.Same(red, text.Paints.Last());
            Assert.Same(black, text.Paints.First());
            // An empty search string and a string with no match both replace nothing and return 0.
            Assert.Equal(0, text.Replace("", "x"));
            Assert.Equal(0, text.Replace("dog", "x"));

            // A format range is a start and a count.
            text.FormatCharRange(2, 3, red);
            // The text is now "cats and cats", so start 2 with count 3 colours indices 2, 3 and 4
            // ("ts ") red, and index 5 stays black.
            Assert.Equal(new[] { black, black, red, red, red, black }, text.Paints.Take(6));
        }

        [Fact]
        public void SaveAndRead_KeepTextFormatsAndAlignment()
        {
            var text = new RichTextView { TextAlignment = TextAlignment.RIGHT };
            var big = Paint(30);
            text.AppendText("ab", Paint(10));
            text.AppendText("cd", big);
            text.AppendText("e", big);

            var copy = text.Clone() as RichTextView;
            Assert.Equal("abcde", new string(copy.Text.ToArray()));
            Assert.Equal(TextAlignment.RIGHT, copy.TextAlignment);
            // The clone keeps the text, the RIGHT alignment and the per-character sizes 10, 10,
            // 30, 30 and 30.
            Assert.Equal(new float[] { 10, 10, 30, 30, 30 }, copy.Paints.Select(p => p.TextSize));
            // Characters that shared a paint still share one after reading.
            Assert.Same(copy.Paints.ElementAt(2), copy.Paints.ElementAt(4));

            copy.RemoveCharRange(0, 2);
            // Removing from the copy leaves the original's five characters in place, so the two
            // views do not share text storage.
            Assert.Equal(5, text.TextLength);
        }

        [Fact]
        public void Editor_DrawsTheViewLaidOutInsideThePath()
        {
            var view = new RichTextView { TextAlignment = TextAlignment.CENTER };
            view.AppendText("Hello World", Paint(16));
            var editor = new RichTextEditor(view);
            var bitmap = new SKBitmap(200, 200);
            var path = new SKPath();
            path.AddCircle(100, 100, 90);
            // The circle of radius 90 centred in the 200 by 200 bitmap is the path that the text
            // is laid out in.
            editor.DrawText(new SKCanvas(bitmap), path);

            Assert.Equal(view.TextLength, view._xs.Count);
            // At least one non-transparent pixel shows that text was drawn.
            Assert.Contains(bitmap.Pixels, p => p.Alpha > 0);
        }

        [Fact]
        public void Editor_TypesDeletesAndMovesTheCursorOverShortText()
        {
            var view = new RichTextView { TextAlignment = TextAlignment.CENTER };
            var editor = new RichTextEditor(view);
            var canvas = new SKCanvas(new SKBitmap(200, 200));
            var path = Box(200, 200);
            // The empty view is laid out first, and moving the cursor up and down over no text
            // must not throw.
            editor.DrawText(canvas, path);
            editor.CursorUp();
            editor.CursorDown();

            // TypeText inserts at the cursor and moves it past the inserted text, from 0 to 3.
            editor.TypeText("abc");
            Assert.Equal(3, editor.CursorPosition);
            editor.DrawText(canvas, path);
            editor.CursorLeft();
            // From position 2, Delete removes the character after the cursor, which is "c".
            editor.Delete();
            Assert.Equal("ab", new string(view.Text.ToArray()));

            // Backspace removes the character before the cursor, "b", leaving "a" for the cursor
            // moves that follow.
            editor.Backspace();
            editor.DrawText(canvas, path);
            editor.CursorUp();
            editor.CursorDown();
            Assert.Equal("a", new string(view.Text.ToArray()));
        }
    }

    public class ConnectionStyleTests
    {
        private static readonly SKPoint From = new SKPoint(0, 0);
        private static readonly SKPoint To = new SKPoint(100, 0);

        [Fact]
        public void StraightAndDashed_RunFromStartToEndAndTurnWithTheLine()
        {
            // A thickness of 4 spreads 2 to each side of the line, giving 0,-2,100,2 when
            // horizontal and -2,0,2,100 when vertical.
            ShapeTests.AssertRect(new SKRect(0, -2, 100, 2), new StraightConnectionStyle().CreatePath(From, To, 4).Bounds);
            ShapeTests.AssertRect(new SKRect(-2, 0, 2, 100), new StraightConnectionStyle().CreatePath(From, new SKPoint(0, 100), 4).TightBounds);

            var dashed = new DashedConnectionStyle().CreatePath(From, To, 4);
            // The dashed path may run past the end by up to one 8-long dash.
            Assert.InRange(dashed.Bounds.Right, 100, 108);
            // The gap after the first 8-long dash is empty.
            Assert.True(dashed.Contains(4, 0));
            Assert.False(dashed.Contains(10, 0));
            Assert.Equal((-2, 2), (dashed.Bounds.Top, dashed.Bounds.Bottom));
            // The zero-thickness call runs on a task with a 10-second limit, so a call that never
            // returns fails the test instead of blocking it.
            var zeroThickness = System.Threading.Tasks.Task.Run(() => new DashedConnectionStyle().CreatePath(From, To, 0));
            Assert.True(zeroThickness.Wait(TimeSpan.FromSeconds(10)), "a dashed line of no thickness never finished");
        }

        [Fact]
        public void SmoothAndTrunk_ReachBothEnds()
        {
            var to = new SKPoint(100, 100);
            foreach (IConnectionStyle style in new IConnectionStyle[] { new SmoothConnectionStyle(), new TrunkConnectionStyle() })
            {
                var bounds = style.CreatePath(From, to, 4).TightBounds;
                // The bounds must reach both endpoints; 99 leaves room for curves that stop just
                // short of 100.
                Assert.True(bounds.Left <= 0 && bounds.Top <= 0 && bounds.Right >= 99 && bounds.Bottom >= 99);
                var line = style.CreateLine(From, to);
                Assert.Equal(From, line.Points.First());
                Assert.Equal(to, line.Points.Last());
                // Clone returns an object of the same concrete style type.
                Assert.IsType(style.GetType(), style.Clone());
            }
        }

        [Fact]
        public void ArrowHead_EndsAtTheTargetAndShortensTheLine()
        {
            var style = new StraightConnectionStyle { HasArrow = true };
            // CreateArrowHead returns the head polygon and, through newTo, the point where the
            // shortened line should end.
            var head = style.CreateArrowHead(From, To, 2, out SKPoint newTo);

            Assert.Equal(To, head.Points[0]);
            Assert.Equal(0, newTo.Y, 3);
            // The line end moves back along the horizontal line to between 80 and 99.9.
            Assert.InRange(newTo.X, 80, 99.9f);
            // The midpoint between the shortened end and the target lies inside the head, so the
            // head covers the gap the shortening leaves.
            Assert.True(head.Contains((newTo.X + 100) / 2, 0));
            // HasArrow survives Clone for both the straight and the dashed styles.
            Assert.True(((IArrowConnection)style.Clone()).HasArrow);
            Assert.True(((IArrowConnection)new DashedConnectionStyle { HasArrow = true }.Clone()).HasArrow);
        }
    }
}
