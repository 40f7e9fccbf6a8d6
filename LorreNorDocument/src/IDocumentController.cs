/*
 * Declares the operations a document editor exposes: selection, editing bubbles and connections,
 * background changes, undo and redo, saving, export and import, clipboard, page guides, layout,
 * themes, and queries such as CanUndo or RequiresSave. Several setters take a silent flag, like
 * the one ActionManager.RunAction uses to apply an action without recording it for undo. Listeners
 * learn of changes through the OnDocumentChange event.
 */
using System;
using System.Collections.Generic;
using System.Security;

using LorreNor.Shapes;
using LorreNor.Document.AutoLayout;
using LorreNor.Document.Saving;

using SkiaSharp;

using LorreNor.Common;

namespace LorreNor.Document {
    interface IDocumentController {
        event EventHandler OnDocumentChange;
        void Deselect();
        void Deselect(ISelectable item);
        void SelectObject(ISelectable item);
        bool IsSelected();
        /// <summary>
        /// Read-only view of the current selection; BubbleTransformationAction takes a collection
        /// of this type for the items it transforms.
        /// </summary>
        IReadOnlyCollection<ISelectable> GetSelected();

        void DeleteSelection();
        void SetBubbleText(RichText richText);



        IEnumerable<ISelectable> GetSelectables();
        IEnumerable<ISelectable> Find(string query);
        int FindReplace(string query, string replace);
        Bubble AddBubble(bool toSelected = false);
        Bubble DuplicateBubble();
        void SetBubbleShape(Shape shape);
        void SetBubbleFillColor(SKColor color, bool silent = false);
        void SetBubbleFillStyle(FillStyle fillStyle);
        void SetBubbleImage(SKBitmap image);
        void SetBubbleBorderColor(SKColor color, bool silent = false);
        void SetBubbleBorderThickness(float thickness);
        void SetBubbleBorderStyle(BorderStyle borderStyle);
        void SetBubbleSize(float width, float height, bool silent = false);
        /// <summary>
        /// This takes an absolute position, unlike the deltas that ApplyBubbleTransformation takes.
        /// </summary>
        void SetBubbleLocation(float x, float y, bool silent = false);
        /// <summary>
        /// These are relative deltas, matching the five values BubbleTransformationAction passes to
        /// Shape.Transform and negates on undo.
        /// </summary>
        void ApplyBubbleTransformation(float dx, float dy, float dw, float dh, float da, bool silent = false);
        void ApplyBubbleSpellingCorrection(Bubble bubble, int textFrom, int length, string replacement);
        void AttachNewBubble(Bubble attachTo);

        Connection AddConnection(Bubble bubble1, Bubble bubble2);
        void DeleteConnection(Bubble bubble1, Bubble bubble2);
        void SetConnectionColor(SKColor color, bool silent = false);
        void SetConnectionThickness(float thickness);
        void SetConnectionStyle(IConnectionStyle style);
        void SetConnectionArrow(bool hasArrow);
        void SetConnectionText(string text);
        void SetConnectionTextPaint(SKPaintSavable paint);

        void SetBackgroundColor(SKColor color, bool silent = false);
        void SetBackgroundImage(SKBitmap image);

        void Undo();
        void Redo();

        void Save();
        void SaveAs(String filename, EventHandler callback);
        void SaveAs(JalbeTraSaveFormat saveFormat);
        void SetPasswordProtection(bool enabled, SecureString password = null);
        void Export(SaveFormat format);
        void Import(Document doc);
        SKBitmap GetPrintImage();

        void Copy();
        void Cut();
        void Paste();

        void SetPageGuides(DocumentGuide guides);

        void ApplyAutoLayout(AutoLayout.AutoLayout layout);

        void ApplyTheme(Theme theme);

        bool CanUndo();
        bool CanRedo();
        bool CanCopy();
        bool CanPaste();
        bool IsPasswordProtected();
        bool HasBeenSaved();
        bool RequiresSave();
        Document GetDocument();
    }
}
