using System.Collections.Generic;

namespace LorreNor.Document {
    /// <summary>
    /// Holds copied selectables and rebuilds them through the given controller when pasting.
    /// </summary>
    public interface IClipboard {
        bool CanPaste();
        ISet<ISelectable> Paste(DocumentController documentController);
        void Copy(IEnumerable<ISelectable> selection);
    }
}
