/*
 * Mediates every edit of one Document. Most changes are wrapped in IAction objects and run through
 * an ActionManager so they can be undone and redone, and grouped edits use a CompoundAction to
 * become one undo step. A HashSet holds the current selection, which most setters read, and many
 * of them act only when exactly one bubble or one connection is selected. Methods with a silent
 * flag change the model directly instead and leave no undo entry. After most changes
 * OnDocumentChange fires so listeners can refresh. Saving goes through a JalbeTraSaveFormat, and
 * RequiresSave compares the ActionManager's last action time with the Stopwatch timestamp of the
 * last save.
 */
using LorreNor.Common;
using LorreNor.Document.Actions;
using LorreNor.Document.AutoLayout;
using LorreNor.Document.Saving;
using LorreNor.Shapes;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text.RegularExpressions;

namespace LorreNor.Document
{
    public class DocumentController : IDocumentController
    {
        private Document _document;
        /// <summary>
        /// Every recorded edit runs here. Its LastActionTime is what RequiresSave measures against
        /// _lastSave.
        /// </summary>
        private ActionManager _actionManager = new ActionManager();

        public event EventHandler OnDocumentChange;

        /// <summary>
        /// A set, so selecting an item twice leaves it selected once. Its enumeration order isn't
        /// defined, which is why the single-item checks guard most uses of First.
        /// </summary>
        private HashSet<ISelectable> _selectedItems = new HashSet<ISelectable>();

        /// <summary>
        /// Stopwatch ticks of the last save. It stays 0 for a document that was never saved, so any
        /// recorded action makes RequiresSave true.
        /// </summary>
        private long _lastSave;
        private JalbeTraSaveFormat _saveFormat;
        private string _file;
        /// <summary>
        /// Kept with _isPasswordProtected so that SaveAs(string, ...) can build an encrypted format
        /// without asking again.
        /// </summary>
        private SecureString _password;
        private bool _isPasswordProtected;

        /// <summary>
        /// Replaceable, and asked both whether it can paste and for the pasted items.
        /// </summary>
        public IClipboard Clipboard { get; set; } = new DefaultClipboard();

        /// <summary>
        /// Without a save format, HasBeenSaved returns false and _lastSave stays 0.
        /// </summary>
        public DocumentController(Document document)
        {
            this._document = document;
        }

        /// <summary>
        /// An opened file fills in the save state. The file name, minus its extension, becomes the
        /// document name (for example "notes.bin" gives "notes"). The password is taken only from
        /// the encrypted format and is null otherwise. Stamping _lastSave now means a freshly
        /// opened document doesn't need saving.
        /// </summary>
        public DocumentController(Document document, JalbeTraSaveFormat saveFormat)
        {
            _document = document;
            this._saveFormat = saveFormat;

            if (_saveFormat != null)
            {
                _file = _saveFormat._file;
                _isPasswordProtected = _saveFormat is JalbeTraEncryptedSaveFormat_5;
                _password = (_saveFormat as JalbeTraEncryptedSaveFormat_5)?.Password;
                _document.Name = System.IO.Path.GetFileNameWithoutExtension(_file);
                _lastSave = System.Diagnostics.Stopwatch.GetTimestamp();
            }
        }

        /// <summary>
        /// The null-conditional call lets this run with no subscribers.
        /// </summary>
        public void FireDocumentChange()
            => OnDocumentChange?.Invoke(this, new EventArgs());

        /// <summary>
        /// Evaluated on every read, from the bubbles currently in the document.
        /// </summary>
        public Bubble FreshDefaultBubble => DefaultItemChooser.ChooseDefaultBubble(_document.Bubbles);

        public Connection FreshDefaultConnection => DefaultItemChooser.ChooseDefaultConnection(_document.Connections);

        /// <summary>
        /// With toSelected, the new bubble is joined to the first selected item, which must be a
        /// bubble. An empty selection makes First throw.
        /// </summary>
        public Bubble AddBubble(bool toSelected = false)
        {
            Bubble newBubble = FreshDefaultBubble;

            if (!toSelected)
            {
                IAction action = new AddBubbleAction(newBubble, this._document);
                _actionManager.RunAction(action);
            }
            else
            {
                IAction addBubbleAction = new AddBubbleAction(newBubble, this._document);

                //*** add connection

                Connection connection = FreshDefaultConnection;
                connection.SetConnectingBubbles(GetSelected().First() as Bubble, newBubble);
                IAction addConnectionAction = new AddConnectionAction(connection, this._document);

                //*** compound

                IAction compoundAction = new CompoundAction(addBubbleAction, addConnectionAction);
                _actionManager.RunAction(compoundAction);
            }

            FireDocumentChange();
            return newBubble;
        }

        public Connection AddConnection(Bubble bubble1, Bubble bubble2)
        {
            Connection connection = FreshDefaultConnection;
            connection.SetConnectingBubbles(bubble1, bubble2);
            IAction action = new AddConnectionAction(connection, this._document);
            _actionManager.RunAction(action);
            FireDocumentChange();
            return connection;
        }

        /// <summary>
        /// Layout.Run yields a target point per bubble. Each point becomes its own location action,
        /// all run as one compound, so one undo restores the whole previous arrangement.
        /// </summary>
        public void ApplyAutoLayout(AutoLayout.AutoLayout layout)
        {
            var bubbleToLocationMap = layout.Run();
            List<IAction> actions = new List<IAction>();
            foreach (Bubble b in bubbleToLocationMap.Keys)
            {
                // The key comes from the same map, so the lookup always finds it.
                bubbleToLocationMap.TryGetValue(b, out SKPoint location);
                actions.Add(new SetBubbleLocationAction(b, location.X, location.Y));
            }
            // An empty map records no action, but the change event still fires.
            if (actions.Count > 0)
            {
                _actionManager.RunAction(new CompoundAction(actions.ToArray()));
            }
            FireDocumentChange();
        }

        public void ApplyTheme(Theme theme)
        {
            // The theme is applied to the selection when there is one, and to the whole document
            // otherwise.
            if (IsSelected())
            {
                IAction action = theme.ApplyTheme(GetSelected());
                _actionManager.RunAction(action);
            }
            else
            {
                IAction action = theme.ApplyTheme(_document);
                _actionManager.RunAction(action);
            }
            FireDocumentChange();
        }

        public void ApplyBubbleTransformation(float dx, float dy, float dw, float dh, float da, bool silent = false)
        {
            // The silent path moves only bubble shapes, directly: it leaves no undo entry and
            // fires no change event.
            if (silent)
            {
                foreach (ISelectable item in GetSelected())
                {
                    if (item is Bubble)
                    {
                        (item as Bubble).Shape.Transform(dx, dy, dw, dh, da);
                    }
                }
            }
            else
            {
                // The selection is copied into a new list, so deselecting later doesn't change
                // which items the recorded action holds.
                IAction action = new BubbleTransformationAction(new List<ISelectable>(GetSelected()), dx, dy, dw, dh, da);
                _actionManager.RunAction(action);
                FireDocumentChange();
            }
        }

        public void AttachNewBubble(Bubble attachTo)
        {
            // Does nothing unless exactly one bubble is selected, which is then joined to
            // attachTo.
            if (IsSingleBubbleSelected())
            {
                AddConnection(GetSelected().First() as Bubble, attachTo);
            }
        }

        public void ApplyBubbleSpellingCorrection(Bubble bubble, int textFrom, int length, string replacement)
        {
            // Works on a clone, so the bubble's current text stays untouched for the action to
            // swap out and back.
            RichText text = (bubble.Text as RichTextView).Clone() as RichText;
            // The replacement takes the paint of the first replaced character, so it keeps that
            // character's style. textFrom must index an existing character, or ElementAt throws.
            SKPaintSavable paint = text.Paints.ElementAt(textFrom);
            text.RemoveCharRange(textFrom, length);
            text.InsertText(textFrom, replacement, paint);
            text.Tidy();
            IAction action = new SetBubbleTextAction(bubble, text);
            _actionManager.RunAction(action);
            FireDocumentChange();
        }

        public bool CanCopy()
        {
            // A selection of connections alone can't be copied. With at least one bubble, the
            // whole selection, connections included, goes to the clipboard.
            if (IsSelected())
            {
                return GetSelected().Any(item => item is Bubble);
            }
            return false;
        }

        public bool CanRedo() => _actionManager.CanRedo();

        public bool CanUndo() => _actionManager.CanUndo();

        public bool CanPaste() => Clipboard.CanPaste();

        public void Copy()
        {
            if (CanCopy())
            {
                Clipboard.Copy(GetSelected());
            }
        }

        /// <summary>
        /// The copy goes to the clipboard outside the undo history. Only the deletion can be
        /// undone.
        /// </summary>
        public void Cut()
        {
            if (CanCopy())
            {
                Clipboard.Copy(GetSelected());
                DeleteSelection();
            }
        }

        public void DeleteConnection(Bubble bubble1, Bubble bubble2)
        {
            // The lookup ignores the order of the two bubbles. When they aren't joined, nothing is
            // recorded and no event fires.
            Connection connection = _document.FindConnection(bubble1, bubble2);
            if (connection != null)
            {
                _actionManager.RunAction(GetDeleteConnectionAction(connection));
                FireDocumentChange();
            }
        }

        /// <summary>
        /// A bubble's connections are deleted before the bubble itself, so no connection is left
        /// pointing at a removed bubble. A connection that is both selected and attached to a
        /// selected bubble, or that joins two selected bubbles, gets one delete action.
        /// </summary>
        public void DeleteSelection()
        {
            List<IAction> actions = new List<IAction>();
            // Tracks connections already scheduled for deletion, so none gets a second delete
            // action.
            HashSet<Connection> deleted = new HashSet<Connection>();

            foreach (ISelectable item in GetSelected())
            {

                if (item is Bubble)
                {
                    foreach (Connection connection in _document.GetConnectionsToBubble(item as Bubble))
                    {
                        // HashSet.Add returns false for a connection that is already scheduled.
                        if (deleted.Add(connection))
                            actions.Add(GetDeleteConnectionAction(connection));
                    }
                    actions.Add(new DeleteBubbleAction(item as Bubble, _document));
                }
                else if (item is Connection && deleted.Add(item as Connection))
                {
                    actions.Add(GetDeleteConnectionAction(item as Connection));
                }
            }

            if (actions.Count > 0)
            {
                _actionManager.RunAction(new CompoundAction(actions.ToArray()));
                // The deleted items are cleared from the selection, so no setter acts on them
                // afterwards.
                Deselect();
                FireDocumentChange();
            }
        }

        /// <summary>
        /// Fires the change event even when nothing was selected.
        /// </summary>
        public void Deselect()
        {
            _selectedItems.Clear();
            FireDocumentChange();
        }

        public void Deselect(ISelectable item)
        {
            _selectedItems.Remove(item);
            FireDocumentChange();
        }

        public Bubble DuplicateBubble()
        {
            // Returns null, and records nothing, unless exactly one bubble is selected. Unlike
            // Paste, no offset is applied here.
            if (IsSingleBubbleSelected())
            {
                Bubble newBubble = (GetSelected().First() as Bubble).Clone() as Bubble;
                IAction action = new AddBubbleAction(newBubble, _document);
                _actionManager.RunAction(action);
                FireDocumentChange();
                return newBubble;
            }
            return null;
        }

        /// <summary>
        /// Starts the format's save without awaiting it. It doesn't touch _saveFormat or _lastSave,
        /// so it doesn't affect RequiresSave.
        /// </summary>
        public void Export(SaveFormat format)
        {
            format.SaveAsync();
        }

        public IEnumerable<ISelectable> Find(string query)
        {
            // A set, so each item appears once in the results.
            HashSet<ISelectable> results = new HashSet<ISelectable>();

            foreach (Bubble bubble in _document.Bubbles)
            {
                // The bubble's text is assembled from its character sequence into a plain string
                // for matching.
                string bubbleText = new string(bubble.Text.Text.ToArray());
                // Matching is a case-insensitive substring test. An empty query matches every
                // bubble and connection, since Contains("") is true.
                if (bubbleText.ToLower().Contains(query.ToLower()))
                {
                    results.Add(bubble);
                }
            }

            foreach (Connection connection in _document.Connections)
            {
                string connectionText = connection.Text;
                if (connectionText.ToLower().Contains(query.ToLower()))
                {
                    results.Add(connection);
                }
            }

            return results;
        }

        /// <summary>
        /// Returns the number of replaced occurrences. All changes are recorded as one compound, so
        /// a single undo reverts every replacement.
        /// </summary>
        public int FindReplace(string query, string replace)
        {

            int matchingSegments = 0;
            List<IAction> actions = new List<IAction>();

            foreach (Bubble bubble in _document.Bubbles)
            {
                string text = new string(bubble.Text.Text.ToArray());
                if (text.ToLower().Contains(query.ToLower()))
                {
                    RichText newText = (bubble.Text as RichTextView).Clone() as RichText;
                    // For bubbles, the count is whatever RichText.Replace reports, applied to a
                    // clone that the text action swaps in.
                    matchingSegments += newText.Replace(query, replace);
                    actions.Add(new SetBubbleTextAction(bubble, newText));
                }
            }

            foreach (Connection connection in _document.Connections)
            {
                if (connection.Text.ToLower().Contains(query.ToLower()))
                {
                    // For connections, occurrences are counted as non-overlapping matches in the
                    // lowered text. Regex.Escape makes characters such as "." match literally, so
                    // query "ab" in "Ab x AB" counts 2.
                    matchingSegments += Regex.Matches(connection.Text.ToLower(), Regex.Escape(query.ToLower())).Count;
                    string newText = connection.Text.ReplaceCaseInsensitiveFind(query, replace);
                    actions.Add(new SetConnectionTextAction(connection, newText));
                }
            }
            // Runs even when nothing matched, recording a compound with no actions.
            IAction compoundAction = new CompoundAction(actions.ToArray());
            _actionManager.RunAction(compoundAction);
            FireDocumentChange();
            return matchingSegments;
        }

        public Document GetDocument()
        {
            return _document;
        }

        public SKBitmap GetPrintImage()
        {
            // Bounds are read before the guides are swapped out, so with guides on, the page size
            // still sets the image size.
            SKRect bounds = _document.Bounds;

            // Width and height are truncated to whole pixels, so 200.7 gives 200. The caller owns
            // the returned bitmap.
            SKBitmap bitmap = new SKBitmap((int)bounds.Width, (int)bounds.Height);
            using SKCanvas canvas = new SKCanvas(bitmap);

            // Shifts the drawing so the bounds' top-left corner lands at pixel (0,0). For example,
            // bounds starting at (-20, 10) give Translate(20, -10).
            canvas.Translate(-bounds.Left, -bounds.Top);

            DocumentGuide guides = _document.Guides;
            // A default DocumentGuide is drawn in place of the document's own guides, which are
            // put back right after drawing.
            _document.Guides = new DocumentGuide();

            _document.Draw(canvas);

            _document.Guides = guides;

            return bitmap;
        }

        public IEnumerable<ISelectable> GetSelectables()
        {
            // Yields the connections first, then the bubbles.
            return _document.Connections.Concat<ISelectable>(_document.Bubbles);
        }

        public IReadOnlyCollection<ISelectable> GetSelected() => _selectedItems;

        /// <summary>
        /// True as soon as a save format is set, whether from opening a file or from SaveAs, even
        /// before the save completes.
        /// </summary>
        public bool HasBeenSaved()
        {
            return this._saveFormat != null;
        }

        public bool IsPasswordProtected() => _isPasswordProtected;
        public bool IsSelected() => _selectedItems.Count > 0;

        public void Import(Document doc)
        {
            List<IAction> importActions = new List<IAction>();

            // Bubbles are queued before connections, so the bubbles are added before any
            // connection that refers to them. Everything is recorded as one undo step.
            importActions.AddRange(doc.Bubbles.Select(bubble => new AddBubbleAction(bubble, _document)));
            importActions.AddRange(doc.Connections.Select(con => new AddConnectionAction(con, _document)));

            if (importActions.Count > 0)
            {
                _actionManager.RunAction(new CompoundAction(importActions.ToArray()));
                FireDocumentChange();
            }
        }

        public void Paste()
        {
            if (this.CanPaste())
            {
                List<IAction> pasteActions = new List<IAction>();
                // The clipboard is passed this controller, and returns the items to insert.
                ISet<ISelectable> selectables = this.Clipboard.Paste(this);

                //*** We need to translate the bubbles involved, so they don't
                //*** land exactly on (possibly multiple) instances of what they were copied from.
                foreach (ISelectable selectable in selectables)
                {
                    if (selectable is Bubble)
                    {
                        (selectable as Bubble).Shape.Transform(-100, -100, 0, 0, 0);
                        pasteActions.Add(new AddBubbleAction(selectable as Bubble, this._document));
                    }
                    else if (selectable is Connection)
                    {
                        pasteActions.Add(new AddConnectionAction(selectable as Connection, this._document));
                    }
                }

                // An empty paste records nothing and fires no event.
                if (pasteActions.Count > 0)
                {
                    CompoundAction pasteAction = new CompoundAction(pasteActions.ToArray());
                    this._actionManager.RunAction(pasteAction);
                    this.FireDocumentChange();
                }
            }
        }

        public void Redo()
        {
            // The selection is cleared first, so it can't keep items that the redo or undo
            // removes. Deselect fires its own change event as well.
            Deselect();
            _actionManager.Redo();
            FireDocumentChange();
        }

        /// <summary>
        /// Compares the Stopwatch timestamps of the last action and the last save.
        /// </summary>
        public bool RequiresSave()
        {
            return _actionManager.LastActionTime > this._lastSave;
        }

        /// <summary>
        /// Needs a save format, as HasBeenSaved reports. The timestamp is taken before the save
        /// starts, so an edit made while saving still counts as unsaved.
        /// </summary>
        public void Save()
        {
            this._lastSave = System.Diagnostics.Stopwatch.GetTimestamp();
            this._saveFormat.SaveAsync();
            FireDocumentChange();
        }

        /// <summary>
        /// The file is taken once the save completes, since a format such as Dropbox's learns its
        /// file name while saving.
        /// </summary>
        public void SaveAs(JalbeTraSaveFormat saveFormat)
        {
            this._saveFormat = saveFormat;
            // The timestamp is taken at the start, as in Save.
            this._lastSave = System.Diagnostics.Stopwatch.GetTimestamp();
            // The handler uses the saveFormat parameter, and fires a second change event once
            // saving ends.
            _saveFormat.SaveComplete += (sender, e) =>
            {
                // A save cancelled before a file was chosen leaves the name as it was.
                if (saveFormat._file != null)
                {
                    this._file = saveFormat._file;
                    this._document.Name = System.IO.Path.GetFileNameWithoutExtension(_file);
                }
                FireDocumentChange();
            };
            this._saveFormat.SaveAsync();

            FireDocumentChange();
        }

        /// <summary>
        /// Builds a new version-5 format for the given file. The format is encrypted with the
        /// stored password when protection is on. Unlike the other overload, the document is
        /// renamed at once.
        /// </summary>
        public void SaveAs(string filename, EventHandler callback)
        {
            this._lastSave = System.Diagnostics.Stopwatch.GetTimestamp();
            this._file = filename;
            if (_isPasswordProtected)
            {
                this._saveFormat = new JalbeTraEncryptedSaveFormat_5(_document, _file, _password);
            }
            else
            {
                this._saveFormat = new JalbeTraSaveFormat_5(_document, _file);
            }
            // The callback is attached before the save starts, so it is in place when SaveComplete
            // is raised.
            this._saveFormat.SaveComplete += callback;
            this._document.Name = System.IO.Path.GetFileNameWithoutExtension(_file);
            this._saveFormat.SaveAsync();
            FireDocumentChange();
        }

        /// <summary>
        /// Only records the choice. It takes effect at the next SaveAs(string, EventHandler), since
        /// Save reuses the existing format.
        /// </summary>
        public void SetPasswordProtection(bool enabled, SecureString password = null)
        {
            this._isPasswordProtected = enabled;
            this._password = password;
        }

        /// <summary>
        /// Fires the change event even when the item was already selected.
        /// </summary>
        public void SelectObject(ISelectable item)
        {
            _selectedItems.Add(item);
            FireDocumentChange();
        }

        public void SetBackgroundColor(SKColor color, bool silent = false)
        {
            // The silent path sets the colour without an undo entry, but still fires the change
            // event.
            if (silent)
            {
                _document.Fill.Color = color;
                FireDocumentChange();
            }
            else
            {
                IAction action = new SetDocumentBackgroundColorAction(_document, color);
                _actionManager.RunAction(action);
                FireDocumentChange();
            }
        }

        public void SetBackgroundImage(SKBitmap image)
        {
            IAction action = new SetDocumentBackgroundImageAction(_document, image);
            _actionManager.RunAction(action);
            FireDocumentChange();
        }

        /// <summary>
        /// Border colour, thickness and style share one action. The two values not being changed
        /// are copied from the bubble, so only one of them changes.
        /// </summary>
        public void SetBubbleBorderColor(SKColor color, bool silent = false)
        {
            if (IsSingleBubbleSelected())
            {
                Bubble selected = GetSelected().First() as Bubble;
                IAction action = new SetBubbleBorderAction(selected, color, selected.BorderThickness, selected.BorderStyle);
                _actionManager.RunAction(action);
                FireDocumentChange();
            }
        }

        public void SetBubbleBorderStyle(BorderStyle borderStyle)
        {
            if (IsSingleBubbleSelected())
            {
                Bubble selected = GetSelected().First() as Bubble;
                IAction action = new SetBubbleBorderAction(selected, selected.BorderColor, selected.BorderThickness, borderStyle);
                _actionManager.RunAction(action);
                FireDocumentChange();
            }
        }

        public void SetBubbleBorderThickness(float thickness)
        {
            if (IsSingleBubbleSelected())
            {
                Bubble selected = GetSelected().First() as Bubble;
                IAction action = new SetBubbleBorderAction(selected, selected.BorderColor, thickness, selected.BorderStyle);
                _actionManager.RunAction(action);
                FireDocumentChange();
            }
        }

        /// <summary>
        /// Colour and fill style share one action. The value not being changed is copied from the
        /// bubble.
        /// </summary>
        public void SetBubbleFillColor(SKColor color, bool silent = false)
        {
            if (IsSingleBubbleSelected())
            {
                Bubble selected = GetSelected().First() as Bubble;
                IAction action = new SetBubbleFillAction(selected, color, selected.FillStyle);
                _actionManager.RunAction(action);
                FireDocumentChange();
            }
        }

        public void SetBubbleFillStyle(FillStyle fillStyle)
        {
            if (IsSingleBubbleSelected())
            {
                Bubble selected = GetSelected().First() as Bubble;
                IAction action = new SetBubbleFillAction(selected, selected.FillColor, fillStyle);
                _actionManager.RunAction(action);
                FireDocumentChange();
            }
        }

        public void SetBubbleImage(SKBitmap image)
        {
            if (IsSingleBubbleSelected())
            {
                IAction action = new SetBubbleImageAction(GetSelected().First() as Bubble, image);
                _actionManager.RunAction(action);
                FireDocumentChange();
            }
        }

        /// <summary>
        /// Needs a selection whose first item is a bubble.
        /// </summary>
        public void SetBubbleLocation(float x, float y, bool silent = false)
        {
            if (silent)
            {
                (GetSelected().First() as Bubble).SetLocation(x, y);
            }
            else
            {
                Bubble selected = GetSelected().First() as Bubble;
                // The absolute target becomes an offset from the shape's top-left corner. For
                // example, left 50 and top 80 with a target of (120, 60) give dx 70 and dy -20.
                // The same offset then moves every selected item.
                float dx = x - selected.Shape.Bounds.Left;
                float dy = y - selected.Shape.Bounds.Top;

                IAction action = new BubbleTransformationAction(GetSelected(), dx, dy, 0, 0, 0);
                _actionManager.RunAction(action);
                FireDocumentChange();
            }
        }

        public void SetBubbleShape(Shape shape)
        {
            if (IsSingleBubbleSelected())
            {
                IAction action = new SetBubbleShapeAction(GetSelected().First() as Bubble, shape);
                _actionManager.RunAction(action);
                FireDocumentChange();
            }
        }

        public void SetBubbleSize(float width, float height, bool silent = false)
        {
            if (silent)
            {
                (GetSelected().First() as Bubble).SetSize(width, height);
            }
            else
            {
                Bubble selected = GetSelected().First() as Bubble;
                // The target size becomes a change in size. For example, a width of 100 set to 160
                // gives dw 60, and this change applies to every selected item.
                float dw = width - selected.Shape.Bounds.Width;
                float dh = height - selected.Shape.Bounds.Height;

                IAction action = new BubbleTransformationAction(GetSelected(), 0, 0, dw, dh, 0);
                _actionManager.RunAction(action);
                FireDocumentChange();
            }
        }

        public void SetConnectionColor(SKColor color, bool silent = false)
        {
            if (IsSingleConnectionSelected())
            {
                Connection selected = GetSelected().First() as Connection;
                // The silent path sets the line colour directly, with no undo entry, but the
                // change event still fires.
                if (!silent)
                {
                    IAction action = new SetConnectionStyleAction(selected, selected.ConnectionStyle, color, selected.LineThickness);
                    _actionManager.RunAction(action);
                }
                else
                {
                    selected.LineColor = color;
                }
                FireDocumentChange();
            }
        }

        public void SetConnectionStyle(IConnectionStyle style)
        {
            if (IsSingleConnectionSelected())
            {
                Connection selected = GetSelected().First() as Connection;
                IAction action = new SetConnectionStyleAction(selected, style, selected.LineColor, selected.LineThickness);
                _actionManager.RunAction(action);
                FireDocumentChange();
            }
        }

        public void SetConnectionArrow(bool hasArrow)
        {
            if (IsSingleConnectionSelected())
            {
                Connection connection = GetSelected().First() as Connection;
                // Only styles that implement IArrowConnection have an arrow. With any other style,
                // nothing changes.
                if (connection.ConnectionStyle is IArrowConnection)
                {
                    // The style is cloned, so the connection's current style stays intact for
                    // undo.
                    IArrowConnection style = connection.ConnectionStyle.Clone() as IArrowConnection;

                    style.HasArrow = hasArrow;
                    IAction action = new SetConnectionStyleAction(connection, style, connection.LineColor, connection.LineThickness);
                    _actionManager.RunAction(action);
                    FireDocumentChange();
                }
            }
        }

        public void SetConnectionThickness(float thickness)
        {
            if (IsSingleConnectionSelected())
            {
                Connection selected = GetSelected().First() as Connection;
                IAction action = new SetConnectionStyleAction(selected, selected.ConnectionStyle, selected.LineColor, thickness);
                _actionManager.RunAction(action);
                FireDocumentChange();
            }
        }

        public void SetConnectionText(string text)
        {
            if (IsSingleConnectionSelected())
            {
                IAction action = new SetConnectionTextAction(GetSelected().First() as Connection, text);
                _actionManager.RunAction(action);
                FireDocumentChange();
            }
        }

        /// <summary>
        /// Not recorded as an action: the paint is set on the one selected connection.
        /// </summary>
        public void SetConnectionTextPaint(SKPaintSavable paint)
        {
            // Has no effect unless exactly one connection is selected.
            if (IsSingleConnectionSelected())
            {
                (GetSelected().First() as Connection).TextPaint = paint;
                FireDocumentChange();
            }
        }

        /// <summary>
        /// No single-item check here: the selection must be non-empty, with a bubble as its first
        /// item.
        /// </summary>
        public void SetBubbleText(RichText richText)
        {
            IAction action = new SetBubbleTextAction(GetSelected().First() as Bubble, richText);
            _actionManager.RunAction(action);
            FireDocumentChange();
        }

        /// <summary>
        /// Replaces the guides directly, so the change can't be undone.
        /// </summary>
        public void SetPageGuides(DocumentGuide guides)
        {
            _document.Guides = guides;
            FireDocumentChange();
        }

        public void Undo()
        {
            Deselect();
            _actionManager.Undo();
            FireDocumentChange();
        }

        private IAction GetDeleteConnectionAction(Connection connection)
        {
            return new DeleteConnectionAction(connection, this._document);
        }

        /// <summary>
        /// Guards setters that read GetSelected().First(), so that item is the only one selected
        /// and is a bubble.
        /// </summary>
        private bool IsSingleBubbleSelected()
        {
            return IsSelected() && GetSelected().Count == 1 && GetSelected().First() is Bubble;
        }

        private bool IsSingleConnectionSelected()
        {
            // The same check as the bubble version, but for exactly one selected connection.
            return IsSelected() && GetSelected().Count == 1 && GetSelected().First() is Connection;
        }
    }
}
