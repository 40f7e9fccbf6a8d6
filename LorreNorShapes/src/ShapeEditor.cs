/*
 * Windows Forms editor for shape files: the text fields hold the four lines that Shape parses, and
 * the preview panel shows the result. Preview rebuilds a Shape from the fields. Paint draws a grid
 * and an optional overlay image, then fits the shape into the inner area at a 35 degree tilt,
 * outlines it in red and lets the rich-text editor lay sample text inside it. Polygon mode records
 * clicks, and a double-click turns them into SVG path commands appended to the path data field.
 * Open and Save move the same four-line text between the fields and a .shape file.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using LorreNor.Common;

namespace LorreNor.Shapes
{
    public partial class ShapeEditor : Form
    {
        /// <summary>
        /// Clicked vertices in panel pixels, collected in polygon mode and converted to the 512 box
        /// on double-click.
        /// </summary>
        private List<Point> _polygonPoints = new List<Point>();           
        private Shape _currentShape = null;
        /// <summary>
        /// When false, Paint refits the current shape into the inner area before drawing;
        /// UpdatePreviewShape sets it back to false for each new shape.
        /// </summary>
        private bool _scaled = false;
        /// <summary>
        /// File that Save writes to; null makes Save ask for a name first, and Reset returns it to
        /// null.
        /// </summary>
        private string _openFile = null;
        private bool _polygonMode = false;
        /// <summary>
        /// Last cursor position, drawn as the loose end of the polygon being traced.
        /// </summary>
        private Point _polygonMouseLocation = new Point();
        private Image _overlay = null;
        private RichTextEditor editor;

        public ShapeEditor()
        {
            InitializeComponent();
            // Reads every top-level *.shape file in a relative shapes folder at start-up; a file
            // Shape cannot parse makes its constructor throw here.
            ShapeManager.Instance.LoadShapesFromDirectory("shapes");
            // DoubleBuffered is protected on Panel, so it is set through reflection. This keeps
            // the full repaint done on each mouse move from flickering.
            typeof(Panel).InvokeMember("DoubleBuffered", System.Reflection.BindingFlags.SetProperty | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, previewPanel, new object[] { true });
            var view = new RichTextView();
            // Two runs with different paints give the editor mixed sizes, colours and weights to
            // lay out, centred.
            view.AppendText("Hello World! This is some test text to see how well the algorithm works. ", new SKPaintSavable() { TextSize = 16, Color = SkiaSharp.SKColors.Black, IsAntialias = true });
            view.AppendText("Here is some very bold text! Hurray", new SKPaintSavable() { Color = SkiaSharp.SKColors.Red, TextSize = 20, Typeface = SkiaSharp.SKTypeface.FromFamilyName("Comic Sans", SkiaSharp.SKTypefaceStyle.Bold),  IsAntialias = true});
            view.TextAlignment = TextAlignment.CENTER;
            this.editor = new RichTextEditor(view);
        }

        private void ShapeEditor_Load(object sender, EventArgs e)
        {
            
        }

        private void previewPanel_Paint(object sender, PaintEventArgs e)
        {
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            // Integer division gives whole-pixel cells. A 478 panel gives 478 / 21 = 22, so grid
            // lines sit at 0, 22 and on up to 462. The inner area then runs from 22 to 456 and is
            // 434 pixels wide.
            float x = previewPanel.Width / 21;
            float y = previewPanel.Height / 21;

            if (_overlay != null)
            {
                // The overlay is stretched to the inner area, the same box the shape is fitted
                // into.
                e.Graphics.DrawImage(_overlay, x, y, previewPanel.Width-2*x, previewPanel.Height-2*y);
            }

            for (var i = 0; i < 22; i++)
            {
                e.Graphics.DrawLine(Pens.LightBlue, new PointF(i*x,0), new PointF(i*x, previewPanel.Height));
            }

            for (var i = 0; i < 22; i++)
            {
                e.Graphics.DrawLine(Pens.LightBlue, new PointF(0, i * y), new PointF(previewPanel.Width, i * y));
            }

            if (_currentShape != null)
            {
                var width = previewPanel.Width;
                var height = previewPanel.Height;
                // Skia draws straight into the locked GDI+ pixels: both sides are premultiplied
                // 32-bit, and the row stride of width * 4 bytes matches that.
                using (var preview = new Bitmap(width, height, PixelFormat.Format32bppPArgb))
                {
                    var bitmapData = preview.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, preview.PixelFormat);
                    using (var surface = SkiaSharp.SKSurface.Create(width, height, SkiaSharp.SKImageInfo.PlatformColorType, SkiaSharp.SKAlphaType.Premul, bitmapData.Scan0, width * 4))
                    {
                        var canvas = surface.Canvas;
                        // SetBounds takes an absolute box, so repeating it on every paint is
                        // harmless: the second call gives dx = dw = 0 and da = (35 - 35 + 360) %
                        // 360 = 0, which changes nothing.
                        if (!_scaled)
                            _currentShape.SetBounds(x, y, width - 2*x, height - 2*y, 35);
                        using SkiaSharp.SKPaint outline = new SkiaSharp.SKPaint();
                        outline.Style = SkiaSharp.SKPaintStyle.Stroke;
                        outline.Color = SkiaSharp.SKColors.Red;
                        outline.StrokeWidth = 4;
                        outline.IsAntialias = true;

                        // The editor lays its sample text out inside the fitted path on every draw.
                        canvas.DrawPath(_currentShape.Path, outline);
                        editor.DrawText(canvas, _currentShape.Path);
                    }
                    // The surface is disposed first, so all drawing is done before the pixels are
                    // unlocked and copied to the screen.
                    preview.UnlockBits(bitmapData);
                    e.Graphics.DrawImage(preview, new Rectangle(0,0, width,height));
                }
            }

            // Green preview of the polygon in progress, shown once the first point is placed.
            if (_polygonMode && _polygonPoints.Count > 0)
            {
                using var path = new GraphicsPath();
                // The cursor position is added as the trailing rubber-band segment.
                path.AddLines(_polygonPoints.Concat(new[] {_polygonMouseLocation}).ToArray());
                using var p = new Pen(Brushes.Green, 4);
                e.Graphics.DrawPath(p, path);
            }
        }

        private void saveButton_Click(object sender, EventArgs e)
        {
            // The suggested name is the shape name lower-cased with spaces turned to underscores,
            // so Left Arrow becomes left_arrow.shape. Cancelling leaves _openFile null, and
            // nothing is written.
            if (_openFile == null)
            {
                saveFileDialog1.Filter = "Shape File|*.shape";
                saveFileDialog1.Title = "Save Shape File";
                saveFileDialog1.FileName = name.Text.ToLower().Replace(' ','_').Trim() + ".shape";

                if (saveFileDialog1.ShowDialog() == DialogResult.OK && saveFileDialog1.FileName != "")
                {
                    _openFile = saveFileDialog1.FileName;
                }

            }
            // Once a file is chosen, later saves overwrite it without asking.
            if (_openFile != null)
            {
                var data = GenerateShapeData();
                File.WriteAllText(_openFile, data);
                MessageBox.Show("Shape file saved!");
            }
            
        }

        private void openButton_Click(object sender, EventArgs e)
        {
            openFileDialog1.Filter = "Shape File|*.shape";
            openFileDialog1.Title = "Open Shape File";
            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                _openFile = openFileDialog1.FileName;
                var data = File.ReadAllText(_openFile);
                // Everything after the third line goes into the text box. Shape parses only the
                // fourth line, so further lines show in the box but play no part in the preview.
                var pathData = string.Join("\n", data.Split(new[] {'\n'}).Skip(3).ToArray());
                _currentShape = new Shape(ref data);
                name.Text = _currentShape.Name;
                author.Text = _currentShape.Author;
                category.Text = _currentShape.Category;
                shapeData.Text = pathData;
                UpdatePreviewShape();
            }
        }

        private string GenerateShapeData()
        {
            var data = new StringBuilder();
            // Lines go out in the order Shape reads them: name, author, category, then the path
            // data with no trailing newline.
            data.AppendLine(name.Text);
            data.AppendLine(author.Text);
            data.AppendLine(category.Text);
            data.Append(shapeData.Text);
            return data.ToString();
        }

        /// <summary>
        /// Called on Open and Preview. The fields are parsed again, so edits in the text box take
        /// effect here, and a layout Shape rejects throws.
        /// </summary>
        private void UpdatePreviewShape()
        {
            var data = GenerateShapeData();
            _currentShape = new Shape(ref data);
            _scaled = false;
            // The editor is given the new path before the repaint that draws text inside it.
            editor.Revalidate(_currentShape.Path);
            previewPanel.Invalidate();
        }

        private void previewButton_Click(object sender, EventArgs e)
        {
            UpdatePreviewShape();
        }

        private void polygonButton_Click(object sender, EventArgs e)
        {
            // Starts a fresh polygon, dropping the points of any earlier one.
            _polygonPoints.Clear();
            _polygonMode = true;
        }

        private void previewPanel_MouseMove(object sender, MouseEventArgs e)
        {
            if (_polygonMode)
            {
                _polygonMouseLocation = e.Location;
                previewPanel.Invalidate();
            }
            // A repaint is requested on every move, in or out of polygon mode.
            previewPanel.Invalidate();
        }

        private void previewPanel_MouseClick(object sender, MouseEventArgs e)
        {
            if (_polygonMode)
            {
                _polygonPoints.Add(e.Location);
                previewPanel.Invalidate();
            }
        }

        private void previewPanel_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (_polygonMode)
            {
                _polygonMode = false;
                var polygon = "";
                // The first click of a double-click already raised MouseClick and added a point at
                // the same spot, so that duplicate is dropped; the double-click adds no vertex of
                // its own.
                _polygonPoints.RemoveAt(_polygonPoints.Count-1);
                float x = previewPanel.Width / 21;
                float y = previewPanel.Height / 21;
                foreach (var p in _polygonPoints)
                {
                    // The point is scaled from the inner area to the 512 box that Shape assumes. On
                    // a 478 panel with a cell of 22, a click at 239 gives (239 - 22) / 434 * 512 = 256.0.
                    var xx = (p.X - x)/((previewPanel.Width - 2*x))*512;
                    var yy = (p.Y - y)/((previewPanel.Height - 2*y))*512;

                    // Clicks in the margin clamp to 0 or 512.
                    xx = Math.Max(Math.Min(xx, 512), 0);
                    yy = Math.Max(Math.Min(yy, 512), 0);

                    polygon = polygon + (polygon.Length == 0 ? "M " : "L ") + xx.ToString("0.0", CultureInfo.InvariantCulture) + " " + yy.ToString("0.0", CultureInfo.InvariantCulture) + " ";
                }

                // The result is SVG path data, M x y L x y ... Z, with each coordinate to one
                // decimal, appended to the path line that Shape parses.
                shapeData.Text = shapeData.Text.TrimEnd() + " " + polygon + "Z";

                previewPanel.Invalidate();
            }
        }

        private void imageOverlayButton_Click(object sender, EventArgs e)
        {
            openFileDialog1.Filter = @"Image Files (*.bmp;*.jpg;*.jpeg,*.png)|*.BMP;*.JPG;*.JPEG;*.PNG";
            openFileDialog1.Title = "Open Image File";
            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                // The earlier image is disposed before the new one replaces it; Image.FromFile
                // keeps the file open while the image is alive.
                _overlay?.Dispose();
                _overlay = Image.FromFile(openFileDialog1.FileName);
                previewPanel.Invalidate();                
            }
        }

        private void resetButton_Click(object sender, EventArgs e)
        {
            // Clears the fields, overlay, shape and file path, so the next Save asks for a new
            // name.
            shapeData.Text = "";
            name.Text = "";
            author.Text = "";
            category.Text = "";
            _overlay?.Dispose();
            _overlay = null;
            _currentShape = null;
            _openFile = null;
            previewPanel.Invalidate();
        }

        private void previewPanel_MouseDown(object sender, MouseEventArgs e)
        {

        }

        private void previewPanel_MouseUp(object sender, MouseEventArgs e)
        {

        }

    }
}
