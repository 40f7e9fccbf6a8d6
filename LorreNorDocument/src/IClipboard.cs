/*
 * Declares the copy-and-paste contract, plus a default clipboard that never has anything to paste:
 * Copy discards its input and Paste returns a new empty set.
 */
using System.Collections.Generic;

namespace LorreNor.Document
{
    public interface IClipboard
    {
        bool CanPaste();
        void Copy(IEnumerable<ISelectable> selection);
        ISet<ISelectable> Paste(DocumentController documentController);
    }

    class DefaultClipboard : IClipboard
    {
        public bool CanPaste()
        {
            return false;
        }

        public void Copy(IEnumerable<ISelectable> selection)
        {

        }

        public ISet<ISelectable> Paste(DocumentController documentController)
        {
            return new HashSet<ISelectable>();
        }
    }
}
