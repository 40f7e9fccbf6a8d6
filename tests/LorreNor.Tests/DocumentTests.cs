/*
 * Drives the document layer through DocumentController the way the desktop and canvas do, and
 * checks each change together with what Undo and Redo restore. The edits covered are bubbles and
 * connections, styling, find and replace, spelling corrections, colour previews, themes, page
 * guides, import and image export. SavingTests builds one three-bubble map and round-trips it
 * through the version 5 format and its encrypted variant. It also reads an older binary file built
 * by hand and checks that damaged input yields an error string rather than a document.
 * AutoLayoutTests applies the tree and ring layouts to a small two-group map, then checks relative
 * positions and that no bubbles overlap.
 */
using System;
using System.IO;
using System.Linq;
using LorreNor.Common;
using LorreNor.Document;
using LorreNor.Document.AutoLayout;
using LorreNor.Document.Saving;
using LorreNor.Shapes;
using SkiaSharp;
using Xunit;
using static LorreNor.Tests.TestSupport;

namespace LorreNor.Tests
{
    public class EditingTests
    {
        [Fact]
        public void NewDocument_HasOneBubbleAndNeedsNoSave()
        {
            // The document count is static state that other tests also raise, so only the change
            // is checked.
            int before = DocumentManager.NumberOfDocuments;
            var controller = NewController();
            Assert.Equal(before + 1, DocumentManager.NumberOfDocuments);
            Assert.Single(controller.GetDocument().Bubbles);
            // A new map starts with one bubble at (400, 100); several later worked numbers rest on
            // this position.
            Assert.Equal(new SKPoint(400, 100), FirstBubble(controller).GetBounds().Location);
            Assert.False(controller.RequiresSave());
            Assert.False(controller.HasBeenSaved());
            // The document just added is the last one, so closing that index brings the count
            // back.
            DocumentManager.CloseDocument(DocumentManager.NumberOfDocuments - 1);
            Assert.Equal(before, DocumentManager.NumberOfDocuments);
        }

        [Fact]
        public void AddBubble_AloneAndToTheSelection_UndoRemovesBubbleAndLinkInOneStep()
        {
            var controller = NewController();
            var document = controller.GetDocument();
            // Without a selection the new bubble is added unconnected.
            controller.AddBubble();
            Assert.Equal(2, document.Bubbles.Count);
            Assert.Empty(document.Connections);
            Assert.True(controller.RequiresSave());

            SelectOnly(controller, FirstBubble(controller));
            // With a bubble selected, toSelected adds the new bubble plus a connection from the
            // selection to it; Undo removes both in one step and Redo brings both back.
            var added = controller.AddBubble(toSelected: true);
            Assert.Equal(3, document.Bubbles.Count);
            Assert.Same(added, document.FindConnection(FirstBubble(controller), added).Bubble2);

            controller.Undo();
            Assert.Equal(2, document.Bubbles.Count);
            Assert.Empty(document.Connections);
            controller.Redo();
            Assert.Equal(3, document.Bubbles.Count);
            Assert.Single(document.Connections);
        }

        [Fact]
        public void NewBubble_MovedToTheMouse_OneUndoPutsItBackWhereItWasAdded()
        {
            var controller = NewController();
            // As the canvas's New Bubble does: add, select the new bubble alone, move it.
            var added = controller.AddBubble();
            SKPoint addedAt = added.GetBounds().Location;
            SelectOnly(controller, added);
            // The move is its own undo step: one Undo returns the bubble to where AddBubble placed
            // it, and the bubble itself stays.
            controller.SetBubbleLocation(30, 40);
            Assert.Equal(new SKPoint(30, 40), added.GetBounds().Location);

            controller.Undo();
            Assert.Equal(addedAt, added.GetBounds().Location);
            Assert.Equal(2, controller.GetDocument().Bubbles.Count);
        }

        [Fact]
        public void Connect_DeleteConnection_AndDeleteSelectionTakesTheBubblesLinks()
        {
            var controller = NewController();
            var document = controller.GetDocument();
            var first = FirstBubble(controller);
            var second = controller.AddBubble();
            var third = controller.AddBubble();
            controller.AddConnection(first, second);
            controller.AddConnection(second, third);
            // FindConnection finds a link whichever order the two bubbles are given in, and
            // DeleteConnection accepts the reversed order too.
            Assert.NotNull(document.FindConnection(third, second));

            controller.DeleteConnection(third, second);
            Assert.Null(document.FindConnection(second, third));

            SelectOnly(controller, first);
            // Deleting the bubble also removes its one remaining connection and clears the
            // selection; Undo brings both back.
            controller.DeleteSelection();
            Assert.DoesNotContain(first, document.Bubbles);
            Assert.Empty(document.Connections);
            Assert.False(controller.IsSelected());

            controller.Undo();
            Assert.Contains(first, document.Bubbles);
            Assert.Single(document.Connections);
        }

        [Fact]
        public void SelectAllDeleteUndo_GivesBackEachConnectionOnce()
        {
            var controller = NewController();
            var document = controller.GetDocument();
            var first = FirstBubble(controller);
            var second = controller.AddBubble();
            var links = new[] { controller.AddConnection(first, second), controller.AddConnection(second, controller.AddBubble()) };
            // As the desktop's Select All does.
            foreach (var item in controller.GetSelectables().ToList())
                controller.SelectObject(item);

            // Each link is selected both on its own and through its two bubbles; the count check
            // after Undo shows that none comes back twice.
            controller.DeleteSelection();
            Assert.Empty(document.Bubbles);
            Assert.Empty(document.Connections);
            controller.Undo();
            Assert.Equal(3, document.Bubbles.Count);
            Assert.Equal(links.Length, document.Connections.Count);
            Assert.All(links, link => Assert.Contains(link, document.Connections));
        }

        [Fact]
        public void Duplicate_AddsAnEqualLookingBubbleWithItsOwnIdentity()
        {
            var controller = NewController();
            var first = FirstBubble(controller);
            // With nothing selected there is nothing to duplicate, so null comes back.
            Assert.Null(controller.DuplicateBubble());

            SelectOnly(controller, first);
            var copy = controller.DuplicateBubble();
            Assert.Equal(2, controller.GetDocument().Bubbles.Count);
            Assert.NotEqual(first.ID, copy.ID);
            Assert.Equal(first.GetBounds(), copy.GetBounds());
            // The text is compared as characters; appending to the copy then proves that its text
            // is not shared with the original.
            Assert.Equal(new string(first.Text.Text.ToArray()), new string(copy.Text.Text.ToArray()));
            copy.Text.AppendText("!", new SKPaintSavable());
            Assert.NotEqual(first.Text.TextLength, copy.Text.TextLength);
        }

        [Fact]
        public void BubbleStyleSetters_ChangeTheOneSelectedBubbleAndUndo()
        {
            var controller = NewController();
            var bubble = FirstBubble(controller);
            var other = controller.AddBubble();
            SelectOnly(controller, bubble);

            // Nine setters record nine steps, each acting only on the one selected bubble; the
            // other keeps the default fill (130, 213, 255).
            controller.SetBubbleFillColor(SKColors.Orange);
            controller.SetBubbleFillStyle(FillStyle.LinearGradientDark);
            controller.SetBubbleBorderColor(SKColors.Green);
            controller.SetBubbleBorderThickness(9);
            controller.SetBubbleBorderStyle(BorderStyle.Dotted);
            controller.SetBubbleShape(ShapeManager.Instance.GetShape("Rectangle"));
            controller.SetBubbleImage(new SKBitmap(4, 4));
            controller.SetBubbleSize(300, 120);
            controller.SetBubbleLocation(10, 20);

            Assert.Equal((SKColors.Orange, FillStyle.LinearGradientDark), (bubble.FillColor, bubble.FillStyle));
            Assert.Equal((SKColors.Green, 9f, BorderStyle.Dotted), (bubble.BorderColor, bubble.BorderThickness, bubble.BorderStyle));
            Assert.Equal("Rectangle", bubble.Shape.Name);
            Assert.NotNull(bubble.Image);
            // Size 300×120 at (10, 20) gives the rect 10, 20, 310, 140.
            ShapeTests.AssertRect(new SKRect(10, 20, 310, 140), bubble.GetBounds());
            Assert.Equal(new SKColor(130, 213, 255), other.FillColor);

            // Nine undos restore the defaults: a radial light fill, a 5-wide solid border, no
            // image, and the 200×200 bubble at (400, 100).
            for (int i = 0; i < 9; i++)
                controller.Undo();
            Assert.Equal((new SKColor(130, 213, 255), FillStyle.RadialGradientLight), (bubble.FillColor, bubble.FillStyle));
            Assert.Equal((5f, BorderStyle.Solid), (bubble.BorderThickness, bubble.BorderStyle));
            Assert.Null(bubble.Image);
            ShapeTests.AssertRect(new SKRect(400, 100, 600, 300), bubble.GetBounds());

            // With two bubbles selected the single-bubble setters do nothing.
            controller.SelectObject(bubble);
            controller.SelectObject(other);
            controller.SetBubbleFillColor(SKColors.Red);
            Assert.NotEqual(SKColors.Red, bubble.FillColor);
        }

        [Fact]
        public void ConnectionSetters_StyleArrowThicknessColourAndText()
        {
            var controller = NewController();
            var connection = controller.AddConnection(FirstBubble(controller), controller.AddBubble());
            SelectOnly(controller, connection);

            controller.SetConnectionStyle(new DashedConnectionStyle());
            controller.SetConnectionArrow(true);
            controller.SetConnectionThickness(7);
            controller.SetConnectionColor(SKColors.Red);
            controller.SetConnectionText("leads to");
            var paint = new SKPaintSavable { TextSize = 30 };
            controller.SetConnectionTextPaint(paint);

            // The arrow setter acts on the current style, so it has to come after the dashed style
            // is set.
            Assert.True(connection.ConnectionStyle is DashedConnectionStyle dashed && dashed.HasArrow);
            Assert.Equal((7f, SKColors.Red, "leads to"), (connection.LineThickness, connection.LineColor, connection.Text));
            Assert.Same(paint, connection.TextPaint);

            // Six setters ran, but these undos show that the text paint adds no step of its own:
            // two undos clear the text and the colour, and two more the thickness and the arrow.
            controller.Undo();
            controller.Undo();
            Assert.Equal("", connection.Text);
            Assert.Equal(SKColors.Black, connection.LineColor);
            controller.Undo();
            controller.Undo();
            Assert.False(((IArrowConnection)connection.ConnectionStyle).HasArrow);

            // A style without arrows ignores the arrow setter.
            SelectOnly(controller, connection);
            controller.SetConnectionStyle(new SmoothConnectionStyle());
            controller.SetConnectionArrow(true);
            Assert.IsType<SmoothConnectionStyle>(connection.ConnectionStyle);
        }

        [Fact]
        public void ConnectionLabel_IsDrawnAroundTheMiddleOfTheLine()
        {
            var controller = NewController();
            var first = FirstBubble(controller);
            var second = controller.AddBubble();
            SelectOnly(controller, second);
            // Putting the second bubble 300 to the right at the same top makes the line between
            // the centres horizontal and 300 long.
            controller.SetBubbleLocation(first.GetBounds().Left + 300, first.GetBounds().Top);
            var connection = controller.AddConnection(first, second);
            SelectOnly(controller, connection);
            controller.SetConnectionText("label");
            controller.SetConnectionTextPaint(new SKPaintSavable { Color = SKColors.Red, IsAntialias = true, TextSize = 16 });
            controller.Deselect();

            // The line runs 300 long between the two centres; the label's red pixels sit around its middle.
            float middle = first.GetBounds().MidX + 150 - controller.GetDocument().Bounds.Left;
            using (SKBitmap image = controller.GetPrintImage())
            {
                // Collects the column of every strongly red pixel; their average has to fall
                // within 10 of the middle.
                var red = Enumerable.Range(0, image.Width * image.Height).Select(i => (x: i % image.Width, colour: image.GetPixel(i % image.Width, i / image.Width)))
                    .Where(p => p.colour.Red > 200 && p.colour.Green < 80 && p.colour.Blue < 80).Select(p => p.x).ToList();
                Assert.NotEmpty(red);
                Assert.InRange(red.Average(), middle - 10, middle + 10);
            }
        }

        [Fact]
        public void FindAndReplace_CoverBubblesAndConnectionsAndUndoInOneStep()
        {
            var controller = NewController();
            var connection = controller.AddConnection(FirstBubble(controller), controller.AddBubble());
            SelectOnly(controller, connection);
            controller.SetConnectionText("a bubble link");

            // Matching ignores case: each default bubble text and the connection label hold one
            // match, giving 3.
            Assert.Equal(3, controller.Find("BUBBLE").Count());
            Assert.Empty(controller.Find("missing"));

            // FindReplace returns the number of replacements and records them as one step, so a
            // single Undo restores both bubbles and the label.
            Assert.Equal(3, controller.FindReplace("bubble", "node"));
            Assert.Equal("New node", new string(FirstBubble(controller).Text.Text.ToArray()));
            Assert.Equal("a node link", connection.Text);

            controller.Undo();
            Assert.Equal("New Bubble", new string(FirstBubble(controller).Text.Text.ToArray()));
            Assert.Equal("a bubble link", connection.Text);
        }

        [Fact]
        public void SpellingCorrection_ReplacesTheReportedRangeOnlyAndUndoes()
        {
            var controller = NewController();
            var bubble = FirstBubble(controller);
            // The text becomes "New Bubble Bubbel Bubbel"; the second mistake starts at index 18
            // and runs 6 characters, so passing the range leaves the first mistake at index 11
            // untouched.
            bubble.Text.AppendText(" Bubbel Bubbel", new SKPaintSavable());
            // As the spell checker reports the second of two equal mistakes.
            controller.ApplyBubbleSpellingCorrection(bubble, 18, 6, "Bubble");
            Assert.Equal("New Bubble Bubbel Bubble", new string(bubble.Text.Text.ToArray()));
            controller.Undo();
            Assert.Equal("New Bubble Bubbel Bubbel", new string(bubble.Text.Text.ToArray()));
        }

        [Fact]
        public void UndoRedo_ANewEditDropsTheRedoStep()
        {
            var controller = NewController();
            Assert.False(controller.CanUndo());
            controller.AddBubble();
            controller.Undo();
            Assert.True(controller.CanRedo());
            controller.AddBubble();
            Assert.False(controller.CanRedo());
            Assert.True(controller.CanUndo());
        }

        [Fact]
        public void UndoHistory_KeepsTheNewestTwentySteps()
        {
            var controller = NewController();
            // 25 adds exceed the 20 kept steps, so undoing all of them removes only the newest 20:
            // 1 + 25 − 20 leaves 6 bubbles.
            for (int i = 0; i < 25; i++)
                controller.AddBubble();
            while (controller.CanUndo())
                controller.Undo();
            Assert.Equal(6, controller.GetDocument().Bubbles.Count);
        }

        [Fact]
        public void ColourPickers_PreviewSilentlyThenRecordOneStep()
        {
            var controller = NewController();
            var connection = controller.AddConnection(FirstBubble(controller), controller.AddBubble());
            SelectOnly(controller, connection);

            // As the canvas does: previews while the picker is open, then on close the old colour
            // silently and the new one as a step.
            controller.SetConnectionColor(SKColors.Red, true);
            controller.SetConnectionColor(SKColors.Blue, true);
            controller.SetConnectionColor(SKColors.Black, true);
            controller.SetConnectionColor(SKColors.Blue, false);
            controller.SetBackgroundColor(SKColors.Gray, true);
            controller.SetBackgroundColor(SKColors.White, true);
            controller.SetBackgroundColor(SKColors.Gray, false);
            Assert.Equal((SKColors.Blue, SKColors.Gray), (connection.LineColor, controller.GetDocument().Fill.Color));

            // Previews record nothing; each final call is one step whose Undo restores the value
            // present just before it, the silently set old colour, so three undos reach White,
            // Black and then the connection's own addition.
            controller.Undo();
            Assert.Equal(SKColors.White, controller.GetDocument().Fill.Color);
            controller.Undo();
            Assert.Equal(SKColors.Black, connection.LineColor);
            controller.Undo();
            Assert.Empty(controller.GetDocument().Connections);
        }

        [Fact]
        public void Themes_CreatedFromADocument_SavedLoadedAndApplied()
        {
            var source = NewController();
            SelectOnly(source, FirstBubble(source));
            source.SetBubbleFillColor(SKColors.Purple);
            source.SetBubbleBorderStyle(BorderStyle.Dashed);
            source.Deselect();
            source.SetBackgroundColor(SKColors.Beige);

            var directory = NewTempDirectory();
            // FromDocument takes the bubble style and background from the source map; saving into
            // a new directory lets LoadFromDirectory find exactly this one theme.
            Theme.FromDocument("Purple", source).Save(Path.Combine(directory, "purple.theme"));
            var theme = Theme.LoadFromDirectory(directory).Single();
            Assert.Equal(("Purple", SKColors.Purple, BorderStyle.Dashed, SKColors.Beige),
                (theme.Name, theme.BubbleFillColor, theme.BubbleBorderStyle, theme.Background));

            var target = NewController();
            var connection = target.AddConnection(FirstBubble(target), target.AddBubble());
            // With nothing selected, the theme reaches every bubble, the connection and the
            // background.
            target.ApplyTheme(theme);
            Assert.All(target.GetDocument().Bubbles, b => Assert.Equal(SKColors.Purple, b.FillColor));
            Assert.Equal(SKColors.Beige, target.GetDocument().Fill.Color);
            Assert.Equal(theme.ConnectionColor, connection.LineColor);

            // With a selection, only the selection is themed.
            target.Undo();
            SelectOnly(target, FirstBubble(target));
            target.ApplyTheme(theme);
            Assert.Equal(SKColors.Purple, FirstBubble(target).FillColor);
            Assert.NotEqual(SKColors.Purple, target.GetDocument().Bubbles[1].FillColor);
            Assert.Equal(SKColors.White, target.GetDocument().Fill.Color);
        }

        [Fact]
        public void PageGuides_SetTheBoundsAndAreLeftOutOfThePrintImage()
        {
            var controller = NewController();
            var document = controller.GetDocument();
            // The bounds are the bubble's 400,100–600,300 widened by 5 on each side, so the print
            // image is 210 square; pixel (5, 105) lies on the bubble's left edge halfway down,
            // where its border is drawn.
            Assert.Equal(new SKRect(395, 95, 605, 305), document.Bounds);

            var bitmap = controller.GetPrintImage();
            Assert.Equal((210, 210), (bitmap.Width, bitmap.Height));
            Assert.Equal(document.Fill.Color, bitmap.GetPixel(1, 1));
            Assert.Equal(FirstBubble(controller).BorderColor, bitmap.GetPixel(5, 105));

            // Page guides replace the fitted bounds with the page rect from the origin.
            controller.SetPageGuides(new DocumentGuide(800, 600));
            Assert.Equal(new SKRect(0, 0, 800, 600), document.Bounds);
            var page = controller.GetPrintImage();
            Assert.Equal((800, 600), (page.Width, page.Height));
            // The magenta guide line is not drawn into the image.
            Assert.Equal(document.Fill.Color, page.GetPixel(1, 1));
        }

        [Fact]
        public void Import_AddsTheOtherMapInOneUndoStep()
        {
            var controller = NewController();
            var other = NewController();
            other.AddConnection(FirstBubble(other), other.AddBubble());

            // The other map's bubbles and connection are added, and one Undo removes them
            // together.
            controller.Import(other.GetDocument());
            Assert.Equal(3, controller.GetDocument().Bubbles.Count);
            Assert.Single(controller.GetDocument().Connections);
            controller.Undo();
            Assert.Single(controller.GetDocument().Bubbles);
            Assert.Empty(controller.GetDocument().Connections);
        }

        [Fact]
        public void ImageExport_WritesAPngOfTheMap()
        {
            var controller = NewController();
            string file = Path.Combine(NewTempDirectory(), "map.png");
            var format = new ImageSaveFormat(controller.GetDocument(), file, SKEncodedImageFormat.Png);
            // The export is awaited through WaitForSave before the file is decoded.
            WaitForSave(format, () => controller.Export(format));

            var image = SKBitmap.Decode(file);
            // The PNG has the same 210-square size as the print image of a fresh map.
            Assert.Equal((210, 210), (image.Width, image.Height));
        }
    }

    public class SavingTests
    {
        /// <summary>
        /// Builds three bubbles: the second is moved to (700, 400) and filled gold, and linked from
        /// the first by a straight arrowed connection labelled "why", then linked on to a third; a
        /// 1000×800 page guide sets the bounds.
        /// </summary>
        private static DocumentController MapOfThree()
        {
            var controller = NewController();
            var second = controller.AddBubble();
            SelectOnly(controller, second);
            controller.SetBubbleLocation(700, 400);
            controller.SetBubbleFillColor(SKColors.Gold);
            var connection = controller.AddConnection(FirstBubble(controller), second);
            SelectOnly(controller, connection);
            controller.SetConnectionStyle(new StraightConnectionStyle { HasArrow = true });
            controller.SetConnectionText("why");
            controller.AddConnection(second, controller.AddBubble());
            controller.SetPageGuides(new DocumentGuide(1000, 800));
            return controller;
        }

        /// <summary>
        /// Compares bubble order, IDs, fills and bounds, the link ends and labels, and the guides;
        /// the arrow check relies on the first connection being the arrowed one from MapOfThree.
        /// </summary>
        private static void AssertSameMap(Document.Document expected, Document.Document actual)
        {
            Assert.Equal(expected.Bubbles.Select(b => b.ID), actual.Bubbles.Select(b => b.ID));
            Assert.Equal(expected.Bubbles.Select(b => b.FillColor), actual.Bubbles.Select(b => b.FillColor));
            for (int i = 0; i < expected.Bubbles.Count; i++)
                ShapeTests.AssertRect(expected.Bubbles[i].GetBounds(), actual.Bubbles[i].GetBounds());
            Assert.Equal(expected.Connections.Select(c => (c.Bubble1.ID, c.Bubble2.ID, c.Text)), actual.Connections.Select(c => (c.Bubble1.ID, c.Bubble2.ID, c.Text)));
            Assert.True(((IArrowConnection)actual.Connections[0].ConnectionStyle).HasArrow);
            Assert.Equal(expected.Guides, actual.Guides);
        }

        [Fact]
        public void SaveThenOpen_Version5()
        {
            var controller = MapOfThree();
            string file = Path.Combine(NewTempDirectory(), "map.opm");
            var done = new System.Threading.ManualResetEventSlim();
            // SaveAs reports completion through its callback; the event caps the wait at 30
            // seconds, so a save that never finishes fails the test.
            controller.SaveAs(file, (s, e) => done.Set());
            Assert.True(done.Wait(TimeSpan.FromSeconds(30)));
            // The document takes its name from the file name without its extension.
            Assert.Equal("map", controller.GetDocument().Name);
            Assert.True(controller.HasBeenSaved());

            var (document, saver, error) = Open(file);
            Assert.Null(error);
            AssertSameMap(controller.GetDocument(), document);

            // The saver handed back saves the opened map again.
            DocumentManager.AddDocument(document, saver);
            var reopened = DocumentManager.GetDocumentController(DocumentManager.NumberOfDocuments - 1);
            // A map just opened has nothing to save until the bubble is added.
            Assert.False(reopened.RequiresSave());
            reopened.AddBubble();
            WaitForSave(saver, reopened.Save);
            Assert.Equal(4, Open(file).document.Bubbles.Count);
        }

        [Fact]
        public void PasswordProtected_OpensWithTheRightPasswordOnly()
        {
            var controller = MapOfThree();
            string file = Path.Combine(NewTempDirectory(), "secret.opm");
            controller.SetPasswordProtection(true, CommonTests.Secure("open sesame"));
            var done = new System.Threading.ManualResetEventSlim();
            controller.SaveAs(file, (s, e) => done.Set());
            Assert.True(done.Wait(TimeSpan.FromSeconds(30)));
            // The label text does not appear as plain UTF-8 anywhere in the saved bytes.
            Assert.DoesNotContain("why", System.Text.Encoding.UTF8.GetString(File.ReadAllBytes(file)));

            var (document, saver, error) = Open(file, CommonTests.Secure("open sesame"));
            Assert.Null(error);
            AssertSameMap(controller.GetDocument(), document);
            // Opening with the password hands back the encrypted format, so the reopened
            // controller reports protection.
            Assert.IsType<JalbeTraEncryptedSaveFormat_5>(saver);
            var reopened = new DocumentController(document, saver);
            Assert.True(reopened.IsPasswordProtected());

            // Save As keeps the protection and the password of the file it was opened from.
            string copy = Path.Combine(Path.GetDirectoryName(file), "copy.opm");
            done.Reset();
            reopened.SaveAs(copy, (s, e) => done.Set());
            Assert.True(done.Wait(TimeSpan.FromSeconds(30)));
            Assert.Null(Open(copy, CommonTests.Secure("open sesame")).error);

            // One changed character in the password yields no document and an error about the
            // password.
            var wrong = Open(file, CommonTests.Secure("open sesamE"));
            Assert.Null(wrong.document);
            Assert.Contains("password is incorrect", wrong.error);
        }

        [Fact]
        public void V3File_OpensAndIsSavedAgainInVersion5()
        {
            // Loads the shapes before the file names two of them.
            LoadShapes();
            string file = Path.Combine(NewTempDirectory(), "old.opm");
            // The layout as the assertions read it back: an int, the background colour, the bubble
            // count, then per bubble the shape name, text, left, top, width, height, fill, border
            // colour and border thickness; then the connection count and per connection the two
            // bubble indices, colour, thickness and label.
            using (var writer = new JavaWriter(File.Create(file)))
            {
                writer.Int(1);
                writer.Color(SKColors.LightYellow);
                writer.Int(2);
                // "Ölmühle" has 7 characters but 9 UTF-8 bytes, so this text checks that the
                // reader counts the prefix in bytes.
                writer.Str("Rectangle"); writer.Str("Ölmühle"); writer.Floats(10, 20, 300, 100); writer.Color(SKColors.Red); writer.Color(SKColors.Blue); writer.Floats(3);
                writer.Str("Circle"); writer.Str("two"); writer.Floats(400, 300, 150, 150); writer.Color(SKColors.Green); writer.Color(SKColors.Black); writer.Floats(1);
                writer.Int(1);
                writer.Int(0); writer.Int(1); writer.Color(SKColors.Gray); writer.Floats(6); writer.Str("link");
            }

            var (document, saver, error) = Open(file);
            Assert.Null(error);
            Assert.Equal(SKColors.LightYellow, document.Fill.Color);
            var first = document.Bubbles[0];
            Assert.Equal(("Rectangle", "Ölmühle", SKColors.Red, SKColors.Blue, 3f),
                (first.Shape.Name, new string(first.Text.Text.ToArray()), first.FillColor, first.BorderColor, first.BorderThickness));
            // Width and height are added to left and top: 10 + 300 and 20 + 100.
            ShapeTests.AssertRect(new SKRect(10, 20, 310, 120), first.GetBounds());
            var link = document.Connections.Single();
            Assert.Equal((document.Bubbles[1], SKColors.Gray, 6f, "link"), (link.Bubble2, link.LineColor, link.LineThickness, link.Text));

            // The older file comes back with a version 5 saver, so saving rewrites it in that
            // format; the first int as read by BitConverter is then 5.
            Assert.IsType<JalbeTraSaveFormat_5>(saver);
            WaitForSave(saver, () => saver.SaveAsync());
            Assert.Equal(5, BitConverter.ToInt32(File.ReadAllBytes(file), 0));
        }

        [Fact]
        public void DamagedFiles_ReportAnError()
        {
            var directory = NewTempDirectory();
            string text = Path.Combine(directory, "notes.opm");
            File.WriteAllText(text, "just some text, not a map");
            // Plain text, a file cut to half its length and a missing path each produce an error.
            Assert.NotNull(Open(text).error);

            string truncated = Path.Combine(directory, "truncated.opm");
            var controller = MapOfThree();
            var format = new JalbeTraSaveFormat_5(controller.GetDocument(), truncated);
            format.SaveSync();
            var bytes = File.ReadAllBytes(truncated);
            // Half the bytes of a valid version 5 file stop the reader partway through the map,
            // which has to give no document and the "could not be opened" message.
            File.WriteAllBytes(truncated, bytes.Take(bytes.Length / 2).ToArray());
            var result = Open(truncated);
            Assert.Null(result.document);
            Assert.StartsWith("The file could not be opened", result.error);

            Assert.NotNull(Open(Path.Combine(directory, "missing.opm")).error);
        }

        /// <summary>Writes big endian, as Java's DataOutputStream does.</summary>
        private sealed class JavaWriter : BinaryWriter
        {
            public JavaWriter(Stream stream) : base(stream) { }
            /// <summary>
            /// Reverses the bytes BitConverter returns, which are little-endian on the usual
            /// platforms, so they are written big-endian.
            /// </summary>
            private void Big(byte[] bytes) { Array.Reverse(bytes); Write(bytes); }
            public void Int(int value) => Big(BitConverter.GetBytes(value));
            public void Floats(params float[] values) { foreach (var v in values) Big(BitConverter.GetBytes(v)); }
            /// <summary>
            /// Three ints with no alpha channel.
            /// </summary>
            public void Color(SKColor c) { Int(c.Red); Int(c.Green); Int(c.Blue); }
            public void Str(string s)
            {
                var bytes = System.Text.Encoding.UTF8.GetBytes(s);
                // The prefix is the UTF-8 byte count as a big-endian unsigned 16-bit value, not
                // the character count.
                Big(BitConverter.GetBytes((ushort)bytes.Length));
                Write(bytes);
            }
        }
    }

    public class AutoLayoutTests
    {
        /// <summary>A root with two children, one grandchild, and a second group of one bubble.</summary>
        private static DocumentController Map(out Bubble[] b)
        {
            var controller = NewController();
            // b[2] is linked towards b[0], yet the tree test puts it on the child row beside b[1],
            // so the layouts do not follow link direction.
            b = new[] { FirstBubble(controller), controller.AddBubble(), controller.AddBubble(), controller.AddBubble(), controller.AddBubble() };
            controller.AddConnection(b[0], b[1]);
            controller.AddConnection(b[2], b[0]);
            controller.AddConnection(b[1], b[3]);
            return controller;
        }

        private static void AssertNoOverlap(Document.Document document)
        {
            var bounds = document.Bubbles.Select(x => x.GetBounds()).ToList();
            for (int i = 0; i < bounds.Count; i++)
                for (int j = i + 1; j < bounds.Count; j++)
                    Assert.False(bounds[i].IntersectsWith(bounds[j]), $"bubbles {i} and {j} overlap");
        }

        [Fact]
        public void Tree_PutsEachLevelOneRowBelowAndUndoesInOneStep()
        {
            var controller = Map(out var b);
            controller.ApplyAutoLayout(new TreeAutoLayout(controller.GetDocument()));
            AssertNoOverlap(controller.GetDocument());

            float Top(int i) => b[i].GetBounds().Top;
            Assert.Equal(Top(1), Top(2));
            Assert.True(Top(1) > b[0].GetBounds().Bottom);
            Assert.True(Top(3) > b[1].GetBounds().Bottom);
            // The parent sits over the span of its children, and the grandchild under its parent.
            Assert.InRange(b[0].GetBounds().MidX, b[1].GetBounds().MidX, b[2].GetBounds().MidX);
            // Compared to one decimal place.
            Assert.Equal(b[1].GetBounds().MidX, b[3].GetBounds().MidX, 1);
            // The second group stands beside the first.
            Assert.True(b[4].GetBounds().Left > b.Take(4).Max(x => x.GetBounds().Right));

            controller.Undo();
            // Undo puts every bubble back at the top it had before the layout.
            Assert.True(b.All(x => x.GetBounds().Top == 100 || x.GetBounds().Top == 50));
        }

        [Fact]
        public void CondensedAndSpacious_PutLevelsOnRingsOfDifferentSize()
        {
            // Lays out a fresh map, checks that both children sit at one distance from the root's
            // centre and the grandchild farther out, and returns that first-ring radius.
            float Spread(Func<Document.Document, AutoLayout> layoutOf, out Bubble[] bubbles)
            {
                var controller = Map(out bubbles);
                controller.ApplyAutoLayout(layoutOf(controller.GetDocument()));
                AssertNoOverlap(controller.GetDocument());
                var centre = new SKPoint(bubbles[0].GetBounds().MidX, bubbles[0].GetBounds().MidY);
                float Distance(Bubble x) => SKPoint.Distance(centre, new SKPoint(x.GetBounds().MidX, x.GetBounds().MidY));
                Assert.Equal(Distance(bubbles[1]), Distance(bubbles[2]), 1);
                Assert.True(Distance(bubbles[3]) > Distance(bubbles[1]));
                return Distance(bubbles[1]);
            }

            float condensed = Spread(d => new CondensedAutoLayout(d), out _);
            float spacious = Spread(d => new SpaciousAutoLayout(d), out _);
            // The spacious layout's first ring is wider than the condensed one's.
            Assert.True(spacious > condensed);
        }
    }
}
