// Stand-in for the RichTextBox of Extended.Wpf.Toolkit, which is not served here: WPF's own
// RichTextBox with the Clear() that the spell checker calls.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public class RichTextBox : System.Windows.Controls.RichTextBox
    {
        /// <summary>
        /// Removes all of the document's content.
        /// </summary>
        public void Clear()
        {
            Document.Blocks.Clear();
        }
    }
}
