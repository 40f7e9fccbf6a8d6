/*
 * Shows a document as an interactive, zoomable drawing. OnRender paints it with SkiaSharp straight
 * into a WriteableBitmap's pixel memory, then draws wireframes of the selected items and the
 * pending connection on top. Mouse positions are converted from screen to document coordinates and
 * offered in turn to the connection maker, wireframe, editing and dragging helpers, stopping once
 * one returns true. Scale and Scroll define the mapping screen = (document + Scroll) * Scale,
 * which rendering and both projection methods share. Context-menu handlers act on the
 * DocumentController's current selection, and each change the controller reports queues a repaint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using LorreNor.Document;
using LorreNor.Shapes;
using SkiaSharp;
using Xceed.Wpf.Toolkit;
using Point = System.Windows.Point;

namespace LorreNor.Desktop {
  public partial class Canvas : UserControl {
    /// <summary>
    /// Bindable zoom factor. OnPropertyChanged copies each new value into the Scale property, so
    /// values outside its accepted range are dropped there. Setting the CLR Scale does not write
    /// back to this property.
    /// </summary>
    public static readonly DependencyProperty ScaleProperty =
      DependencyProperty.Register("Scale", typeof(float), typeof(Canvas),
        new PropertyMetadata(0.0f));

    /// <summary>
    /// Bindable scroll offset in document units. OnPropertyChanged copies it into Scroll and
    /// repaints.
    /// </summary>
    public static readonly DependencyProperty ScrollProperty =
      DependencyProperty.Register("Scroll", typeof(Point), typeof(Canvas),
        new PropertyMetadata(new Point()));

    private Wireframe _wireframe;
    private Dragging _dragger;
    private Editing _editing;
    private ConnectionMaker _connectionMaker;
    private MenuTables _menus;
    /// <summary>
    /// Pixel buffer that Skia draws into, sized to the control in whole device-independent pixels
    /// and replaced on resize. It stays null until the control has a nonzero size and a parent.
    /// </summary>
    private WriteableBitmap _bitmap;
    /// <summary>
    /// Colour each picker showed when it was opened, used by the matching close handler.
    /// </summary>
    private Color _backgroundColorPickerOriginal;
    private Color _connectionColorPickerOriginal;
    private DocumentController _documentController;
    /// <summary>
    /// Backing value of Scale. It is 0 until the constructor sets it to 1.
    /// </summary>
    private float _scale;

    public DocumentController DocumentController {
      get => _documentController;
      // Subscribes to the controller's change event, so every document change it reports repaints
      // this canvas.
      set {
        _documentController = value;
        _documentController.OnDocumentChange += OnDocumentChange;
      }
    }

    public float Scale {
      get => _scale;
      set {
        // Only values strictly between 0.1 and 10 are kept: 12 or 0.05 leave the zoom unchanged,
        // but the change notification still fires and queues a repaint. The null check covers the
        // constructor, which sets Scale before any controller exists.
        if (value > 0.1f && value < 10) _scale = value;
        DocumentController?.FireDocumentChange();
      }
    }

    /// <summary>
    /// Setting Scroll does not repaint by itself. FitToScreen and OnMouseWheel also set Scale, and
    /// the notification from that repaints.
    /// </summary>
    public Point Scroll { get; set; }

    /// <summary>
    /// Items whose bubble wireframe is drawn with the highlight flag. Null means none.
    /// </summary>
    public IEnumerable<ISelectable> SearchResults { get; set; }

    public Canvas() {
      InitializeComponent();
      Scale = 1;
      Scroll = new Point(0, 0);
      _wireframe = new Wireframe(this);
      _dragger = new Dragging(this);
      _editing = new Editing(this);
      _connectionMaker = new ConnectionMaker(this);
      _menus = new MenuTables();
      PopulateSubmenus();

      // Both pickers are resources of this control, loaded by InitializeComponent above.
      ColorHistory.RegisterColorPicker(Resources["connectionColorPicker"] as ColorPicker);
      ColorHistory.RegisterColorPicker(Resources["backgroundColorPicker"] as ColorPicker);
    }

    protected override void OnRender(DrawingContext drawingContext) {
      base.OnRender(drawingContext);
      // The bitmap is created lazily because the control has no size before its first layout. If
      // it still can't be created, nothing is drawn.
      if (_bitmap == null) {
        CreateCanvasBitmap();
        if (_bitmap == null) return;
      }

      if (DocumentController == null) return;

      // Lock gives exclusive access to the back buffer while Skia writes into it. It must stay
      // locked until AddDirtyRect and Unlock below.
      _bitmap.Lock();

      // The surface wraps the bitmap's own back buffer with premultiplied alpha, matching Pbgra32,
      // so Skia's pixels land directly in the WPF bitmap. The surface is disposed at the end of
      // the using block, before Unlock.
      using (var surface = SKSurface.Create((int) _bitmap.Width, (int) _bitmap.Height, SKImageInfo.PlatformColorType,
        SKAlphaType.Premul, _bitmap.BackBuffer, _bitmap.BackBufferStride)) {
        surface.Canvas.Clear();
        // Scale is applied before Translate, so a document point p lands at (p + Scroll) * Scale,
        // the same mapping as ProjectDocumentToScreen. For Scale 2 and Scroll (10, 0), point (40,
        // 25) is drawn at (100, 50).
        surface.Canvas.Scale(Scale);
        surface.Canvas.Translate((float) Scroll.X, (float) Scroll.Y);

        DocumentController.GetDocument().Draw(surface.Canvas);

        // Wireframes are drawn after the document so they sit on top. Bubbles contained in
        // SearchResults are drawn with the highlight flag set.
        foreach (var selected in DocumentController.GetSelected()) {
          if (selected is Bubble)
            _wireframe.DrawBubbleWireframe(surface.Canvas, selected as Bubble, SearchResults?.Contains(selected) ?? false);
          else if (selected is Connection) {
            _wireframe.DrawConnectionWireframe(surface.Canvas, selected as Connection);
          }
        }

        // Drawn last, so the connection being made appears above everything else.
        _connectionMaker.Draw(surface.Canvas);
      }

      // The whole bitmap is marked dirty because the full surface was cleared and redrawn.
      _bitmap.AddDirtyRect(new Int32Rect(0, 0, (int) _bitmap.Width, (int) _bitmap.Height));
      _bitmap.Unlock();
      drawingContext.DrawImage(_bitmap, new Rect(0, 0, ActualWidth, ActualHeight));
    }

    private void OnDocumentChange(object sender, EventArgs e) {
      // Changes may be raised off the UI thread, for example when a save completes.
      Dispatcher.BeginInvoke(new Action(InvalidateVisual));
    }

    private void OnCanvasResize(object sender, SizeChangedEventArgs e) {
      // A new bitmap matches the new size; otherwise the old one would be stretched to fill the
      // control.
      CreateCanvasBitmap();
      InvalidateVisual();
    }

    private void CreateCanvasBitmap() {
      var width = (int) ActualWidth;
      var height = (int) ActualHeight;
      // With a zero size or no parent, the previous bitmap (possibly null) is kept.
      if (height > 0 && width > 0 && Parent != null)
        _bitmap = new WriteableBitmap(width, height, 96, 96, PixelFormats.Pbgra32, null);
    }

    private void OnMouseDown(object sender, MouseButtonEventArgs e) {
      // Events already marked handled by another element are ignored.
      if (e.Handled) return;

      // Any press, right or left, first commits and hides an open connection label editor.
      HideConnectionLabelEditor();

      // right button is for panning, so ignore
      if (e.ChangedButton == MouseButton.Right) return;

      float x = (float) e.GetPosition(this).X;
      float y = (float) e.GetPosition(this).Y;
      ProjectScreenToDocument(ref x, ref y);

      // Helpers are asked in a fixed priority order, and the first that claims the press ends the
      // handling. A pending connection takes precedence over wireframe handles, editing and
      // dragging.
      if (_connectionMaker.OnMouseDown(x, y)) {
        InvalidateVisual();
        return;
      }

      if (_wireframe.OnMouseDown(x, y)) {
        InvalidateVisual();
        return;
      }

      if (_editing.OnMouseDown(x, y)) {
        InvalidateVisual();
        return;
      }

      // While the text editor is open, a press that none of the helpers above claimed does
      // nothing, so it neither starts a drag nor clears the selection.
      if (_editing.IsEditorShown) return;

      if (_dragger.OnMouseDown(x, y)) {
        InvalidateVisual();
        return;
      }

      // A press on empty canvas clears the selection.
      DocumentController.Deselect();
      InvalidateVisual();
    }

    private void OnMouseMove(object sender, MouseEventArgs e) {
      if (e.Handled) return;
      float x = (float) e.GetPosition(this).X;
      float y = (float) e.GetPosition(this).Y;
      ProjectScreenToDocument(ref x, ref y);

      // While editing, moves reach no helper and the cursor stays an arrow.
      if (_editing.IsEditorShown) {
        Cursor = Cursors.Arrow;
        return;
      }

      // The order differs from the press handler: dragging is checked before editing here.
      if (_connectionMaker.OnMouseMove(x, y)) {
        InvalidateVisual();
        return;
      }

      if (_wireframe.OnMouseMove(x, y)) {
        InvalidateVisual();
        return;
      }

      if (_dragger.OnMouseMove(x, y)) {
        InvalidateVisual();
        return;
      }

      if (_editing.OnMouseMove(x, y)) {
        InvalidateVisual();
        return;
      }

      // No helper claimed the move, so the cursor is reset.
      Cursor = Cursors.Arrow;
    }

    private void OnMouseUp(object sender, MouseButtonEventArgs e) {
      if (e.Handled) return;
      float x = (float) e.GetPosition(this).X;
      float y = (float) e.GetPosition(this).Y;
      ProjectScreenToDocument(ref x, ref y);

      // Right presses are ignored on the way down, and the right release opens a context menu at
      // the document point.
      if (e.ChangedButton == MouseButton.Right) {
        MouseRightClick(x, y);
        return;
      }

      if (_connectionMaker.OnMouseUp(x, y)) {
        InvalidateVisual();
        return;
      }

      if (_wireframe.OnMouseUp(x, y)) {
        return;
      }

      if (_editing.OnMouseUp(x, y)) {
        InvalidateVisual();
        return;
      }
      // The dragger receives every release that the helpers above did not claim, whatever it
      // returns.
      _dragger.OnMouseUp(x, y);
    }

    private void MouseRightClick(float mouseX, float mouseY) {
      if (_editing.IsEditorShown) return;
      // iterate through existing selectables to test if pointer is within a selectable
      foreach (var selectedObject in DocumentController.GetSelectables()) {
        if (selectedObject.GetSelectionBounds().Contains(mouseX, mouseY)) {
          // Right-clicking an unselected item replaces the selection with it, or adds it while
          // Ctrl is held. Right-clicking an already selected item keeps a multi-selection intact,
          // so the menu acts on all of its items.
          if (!DocumentController.GetSelected().Contains(selectedObject)) {
            if (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl)) DocumentController.Deselect();
            DocumentController.SelectObject(selectedObject);
          }
          var selected = DocumentController.GetSelected();
          // The menu depends on the selection after that step. More than one item gives the
          // multi-select menu; otherwise the single item's type picks the bubble or connection
          // menu.
          if (selected.Count > 1) {
            var menu = FindResource("multiSelectContextMenu") as ContextMenu;
            menu.Placement = PlacementMode.MousePoint;
            menu.IsOpen = true;
          } else if (selected.First() is Bubble) {
            var menu = FindResource("bubbleContextMenu") as ContextMenu;
            menu.Placement = PlacementMode.MousePoint;
            menu.IsOpen = true;
          } else if (selected.First() is Connection) {
            var menu = FindResource("connectionContextMenu") as ContextMenu;
            menu.Placement = PlacementMode.MousePoint;
            menu.IsOpen = true;
          }

          return;
        }
      }

      // if pointer is not within selectable, right clicking just deselect or show empty canvas context menu
      var emptyCanvasMenu = FindResource("canvasContextMenu") as ContextMenu;
      emptyCanvasMenu.Placement = PlacementMode.MousePoint;
      emptyCanvasMenu.IsOpen = true;
      DocumentController.Deselect();
    }

    // linking scroll and scale property with observable scroll and scale notifiers on canvas
    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e) {
      base.OnPropertyChanged(e);
      if (e.Property == ScrollProperty) {
        Scroll = (Point) e.NewValue;
        InvalidateVisual();
      } else if (e.Property == ScaleProperty) {
        Scale = (float) e.NewValue;
        InvalidateVisual();
      }
    }

    /// <summary>
    /// Inverts the render transform: document = screen / zoom - Scroll. With Scale 2 and Scroll
    /// (10, 0), screen point (100, 50) becomes (40, 25). A zoom of -1 means the current Scale;
    /// OnMouseWheel passes an explicit zoom to project with the value from before a change.
    /// </summary>
    protected internal void ProjectScreenToDocument(ref float x, ref float y, float zoom = -1) {
      if (zoom == -1) zoom = Scale;
      x = x / zoom - (float) Scroll.X;
      y = y / zoom - (float) Scroll.Y;
    }

    /// <summary>
    /// Forward mapping matching the render transform: (40, 25) with Scale 2 and Scroll (10, 0)
    /// gives (100, 50).
    /// </summary>
    protected internal void ProjectDocumentToScreen(ref float x, ref float y) {
      x = (x + (float) Scroll.X) * Scale;
      y = (y + (float) Scroll.Y) * Scale;
    }

    public void FitToScreen() {

      // Setting Scale below always raises a document change, and that queued repaint also shows
      // the new Scroll.
      var docBound = _documentController.GetDocument().Bounds;
      
      // if document does not overflow, reset zoom to 100, and move document to align center
      if (docBound.Width < ActualWidth && docBound.Height < ActualHeight) {
        Scale = 1;
        // Example: bounds at left 100, top 50, 200 by 100, in an 800 by 600 canvas give Scroll
        // (200, 200). The left edge then draws at (100 + 200) * 1 = 300, centred in the 800 width.
        Scroll = new Point(-docBound.Left + (ActualWidth - docBound.Width) / 2, 
                            - docBound.Top + (ActualHeight - docBound.Height) / 2);
      } else {
        // if overflow, then zoom and move to display document from its top-left corner
        Scale = (float) Math.Min(ActualWidth / docBound.Width, ActualHeight / docBound.Height);
        // Scale was set to the smaller ratio so that both dimensions fit; 2000 by 500 in 800 by
        // 600 gives 0.4. A ratio of 0.1 or less is refused by Scale, leaving the zoom as it was.
        // Scroll then puts the bounds' top-left corner at the screen origin.
        Scroll = new Point(-docBound.Left, -docBound.Top);
      }
    }


    // given a parent menuItem object and submenuItem name, find any submenuItem with a matching name
    private MenuItem FindSubMenuItemByName(MenuItem parent, string name) {
      // Searches depth-first: each item's name is checked before its children are searched, and
      // the first match anywhere ends the search. Items that are not MenuItem are skipped.
      for (int i = 0; i < parent.Items.Count; i++) {
        var menuItem = parent.Items[i] as MenuItem;
        if (menuItem != null) {
          if (menuItem.Name == name) return menuItem;
          if (menuItem.Items.Count > 0) {
            menuItem = FindSubMenuItemByName(menuItem, name);
            if (menuItem != null) return menuItem;
          }
        }
      }
      return null;
    }


    // given context menu object and submenu name, find any submenuItem with a matching name
    private MenuItem FindMenuItemByName(ContextMenu parent, string name) {
      // Same depth-first search as FindSubMenuItemByName, started from the context menu's
      // top-level items.
      for (int i = 0; i < parent.Items.Count; i++) {
        var menuItem = parent.Items[i] as MenuItem;
        if (menuItem != null) {
          if (menuItem.Name == name) return menuItem;
          if (menuItem.Items.Count > 0) {
            menuItem = FindSubMenuItemByName(menuItem, name);
            if (menuItem != null) return menuItem;
          }
        }
      }
      return null;
    }

    private void PopulateSubmenus() {
      // find connection context menu's style and thickness submenu you want to add items to
      var contextMenu = FindResource("connectionContextMenu") as ContextMenu;
      var submenu = FindMenuItemByName(contextMenu, "connectionStyleMenu");
      // Fills the style submenu from the table and wires each generated item to the style handler,
      // which looks up the clicked item in that same table.
      MenuTables.PopulateSubmenu(_menus.ConnectionStyles, submenu, OnConnectionStyleButtonClick);
      contextMenu = FindResource("connectionContextMenu") as ContextMenu;
      submenu = FindMenuItemByName(contextMenu, "connectionThicknessMenu");
      // Same for thickness: the thickness handler maps the clicked item back through this table.
      MenuTables.PopulateSubmenu(_menus.ConnectionThickness, submenu, OnConnectionThicknessButtonClick);
    }

    // ---------------------------------------------------------------------------------------------------------
    // handlers that execute when menu buttons are performed

    private void PositionBubbleToMouse(Bubble bubble) {
      // SetBubbleLocation receives only coordinates, so the bubble is made the only selection
      // before it is called.
      DocumentController.Deselect();
      DocumentController.SelectObject(bubble);
      // Uses the pointer position at the moment the menu item is clicked, converted to document
      // coordinates.
      var mousePos = Mouse.GetPosition(this);
      float x = (float) mousePos.X;
      float y = (float) mousePos.Y;
      ProjectScreenToDocument(ref x, ref y);
      DocumentController.SetBubbleLocation(x, y);
    }

    #region Canvas Context Menu

    private void OnNewBubbleClicked(object sender, RoutedEventArgs e) {
      // create new bubble
      Bubble newBubble = DocumentController.AddBubble();
      PositionBubbleToMouse(newBubble);
    }

    private void OnAddBubbleClicked(object sender, RoutedEventArgs e) {
      // add new sibling to currently selected bubbles
      Bubble newBubble = DocumentController.AddBubble(true);
      PositionBubbleToMouse(newBubble);
    }

    private void OnPasteClicked(object sender, RoutedEventArgs e) {
      DocumentController.Paste();
    }

    private void OnCanvasBackgroundClick(object sender, RoutedEventArgs e) {
      var colorPicker = Resources["backgroundColorPicker"] as ColorPicker;
      // The picker starts from the map's colour, and that colour is kept, so on close a single
      // change can be recorded from the old value to the new one.
      var fill = DocumentController.GetDocument().Fill.Color;
      colorPicker.SelectedColor = Color.FromRgb(fill.Red, fill.Green, fill.Blue);
      _backgroundColorPickerOriginal = colorPicker.SelectedColor.Value;
      colorPicker.IsOpen = true;
    }

    #endregion

    #region Multi-Select Context Menu

    private void OnCutClicked(object sender, RoutedEventArgs e) {
      DocumentController.Cut();
    }

    private void OnCopyClicked(object sender, RoutedEventArgs e) {
      DocumentController.Copy();
    }

    #endregion

    #region Bubble Context Menu

    private void OnDuplicateButtonClick(object sender, RoutedEventArgs e) {
      var newBubble = DocumentController.DuplicateBubble();
      PositionBubbleToMouse(newBubble);
    }

    private void OnDeleteButtonClicked(object sender, RoutedEventArgs e) {
      DocumentController.DeleteSelection();
      DocumentController.Deselect();
    }

    private void OnAttachButtonClick(object sender, RoutedEventArgs e) {
      // The bubble menu opens only when a single bubble is selected, so First() is that bubble,
      // and it becomes the start of the new connection.
      _connectionMaker.Enable(DocumentController.GetSelected().First() as Bubble);
    }

    #endregion

    #region Connection Context Menu

    private void OnConnectionStyleButtonClick(object sender, RoutedEventArgs e) {
      var button = sender as MenuItem;
      // check connectionStyle submenu for hashtable mapping the sender object to a connection style
      Type connectionStyle;
      _menus.ConnectionStyles.TryGetValue(button, out connectionStyle);
      // A fresh style object is created from the type stored for the clicked item, using its
      // parameterless constructor.
      DocumentController.SetConnectionStyle(Activator.CreateInstance(connectionStyle) as IConnectionStyle);
    }

    private void OnConnectionColorClick(object sender, RoutedEventArgs e) {
      var colorPicker = Resources["connectionColorPicker"] as ColorPicker;
      // As for the background: the picker starts from the selected connection's own colour.
      var lineColor = (DocumentController.GetSelected().First() as Connection).LineColor;
      colorPicker.SelectedColor = Color.FromRgb(lineColor.Red, lineColor.Green, lineColor.Blue);
      _connectionColorPickerOriginal = colorPicker.SelectedColor.Value;
      colorPicker.IsOpen = true;

    }

    private void OnConnectionThicknessButtonClick(object sender, RoutedEventArgs e) {
      var button = sender as MenuItem;
      float connectionThickness = 1f;
      // check connectionThickness submenu for hashtable mapping the sender object to a float (thickness)
      _menus.ConnectionThickness.TryGetValue(button, out connectionThickness);
      DocumentController.SetConnectionThickness(connectionThickness);
    }

    private void OnConnectionArrowClick(object sender, RoutedEventArgs e) {
      var button = sender as MenuItem;
      DocumentController.SetConnectionArrow(button.IsChecked);
    }

    private void OnConnectionAddLabelClick(object sender, RoutedEventArgs e) {
      ShowConnectionLabelEditor();
    }

    #endregion

    #region ConnectionLabelEditor
    private void ShowConnectionLabelEditor() {
      connectionLabelTextbox.Visibility = Visibility.Visible;
      // The connection menu opens only when a single connection is selected, so First() is that
      // connection.
      var connection = DocumentController.GetSelected().First() as Connection;
      float x = connection.GetBounds().MidX;
      float y = connection.GetBounds().MidY;

      // offset editor location so that it is hovering center about the connection (based off the connection's bounds)
      ProjectDocumentToScreen(ref x, ref y);
      // Margin sets the box's top-left corner, and subtracting half its size centres it. For
      // example, midpoint (300, 200) with a 120 by 30 box gives a margin of (240, 185).
      connectionLabelTextbox.Margin = new Thickness(x - connectionLabelTextbox.Width / 2, y - connectionLabelTextbox.Height / 2, 0, 0);
      connectionLabelTextbox.Text = connection.Text;
    }

    private void HideConnectionLabelEditor() {
      // Only a visible editor commits its text, so the many mouse presses that call this do not
      // rewrite the label.
      if (connectionLabelTextbox.Visibility == Visibility.Visible) {
        connectionLabelTextbox.Visibility = Visibility.Hidden;
        DocumentController.SetConnectionText(connectionLabelTextbox.Text);
      }
    }

    private void OnConnectionLabelEditorKeyDown(object sender, KeyEventArgs e) {
      // pressing enter key should finalize changes
      if (e.Key == Key.Return) {
        HideConnectionLabelEditor();
      }
    }
    #endregion

    #region Color Pickers
    private void OnConnectionColorChange(object sender, RoutedPropertyChangedEventArgs<Color?> e) {
      if (e.NewValue != null) {
        Color color = e.NewValue.Value;
        // The three-byte SKColor is opaque, so any alpha from the picker is dropped.
        var newValue = new SKColor(color.R, color.G, color.B);
        // Live preview while the picker is open; the close handler records the one step.
        DocumentController?.SetConnectionColor(newValue, true);
      }
    }

    private void OnBackgroundColorChange(object sender, RoutedPropertyChangedEventArgs<Color?> e) {
      if (e.NewValue != null) {
        Color color = e.NewValue.Value;
        var newValue = new SKColor(color.R, color.G, color.B);
        DocumentController?.SetBackgroundColor(newValue, true);
      }
    }

    private void OnConnectionColorPickerClose(object sender, RoutedEventArgs e) {
      var newValue = (sender as ColorPicker).SelectedColor.Value;
      // On close, the document is first set back to the opening colour with the preview flag, then
      // to the chosen colour with false, so the change is recorded as one step from old to new.
      // Example: opening at red and previewing green then blue records red to blue only. If the
      // final colour equals the original, nothing more is set.
      if (_connectionColorPickerOriginal != newValue) {
        var postValue = new SKColor(newValue.R, newValue.G, newValue.B);
        var preValue = new SKColor(_connectionColorPickerOriginal.R, _connectionColorPickerOriginal.G, _connectionColorPickerOriginal.B);
        DocumentController.SetConnectionColor(preValue, true);
        DocumentController.SetConnectionColor(postValue, false);
      }
    }

    private void OnBackgroundColorPickerClose(object sender, RoutedEventArgs e) {
      var newValue = (sender as ColorPicker).SelectedColor.Value;
      // The same two-step recording as for connections, applied to the document background.
      if (_backgroundColorPickerOriginal != newValue) {
        var postValue = new SKColor(newValue.R, newValue.G, newValue.B);
        var preValue = new SKColor(_backgroundColorPickerOriginal.R, _backgroundColorPickerOriginal.G, _backgroundColorPickerOriginal.B);
        DocumentController.SetBackgroundColor(preValue, true);
        DocumentController.SetBackgroundColor(postValue, false);
      }
    }
    #endregion

    private void OnMouseWheel(object sender, MouseWheelEventArgs e) {
      if (!_editing.IsEditorShown) {
        // zoom
        var zoomFactor = (float) Math.Exp((e.Delta / 120.0) * 0.1);

        var oldZoom = Scale;
        Scale *= zoomFactor;

        // fix scroll to a different position as if zooming with the center being the cursor
        var oldX = (float) e.GetPosition(this).X;
        var oldY = (float) e.GetPosition(this).Y;
        var newX = oldX;
        var newY = oldY;

        // The document point under the cursor is found with the old zoom and with the new one, and
        // shifting Scroll by their difference keeps that point under the cursor. Example for a
        // zoom from 1 to 2 with Scroll (0, 0) and the cursor at (100, 100): old point (100, 100),
        // new point (50, 50), Scroll becomes (-50, -50), and (100 - 50) * 2 = 100. If Scale
        // refused the new value, both points match and Scroll is unchanged.
        ProjectScreenToDocument(ref oldX, ref oldY, oldZoom);
        ProjectScreenToDocument(ref newX, ref newY, Scale);
        var dx = newX - oldX;
        var dy = newY - oldY;
        // Scroll itself does not repaint; the repaint queued by the Scale change runs after this
        // assignment.
        Scroll = new Point(Scroll.X + dx, Scroll.Y + dy);
      }
    }
  }
}
