/*
 * Walks a list of plain-text paragraphs one at a time through a spell-checking rich text editor,
 * highlighting each error the editor reports and offering its suggestions. NextParagraph loads a
 * paragraph and hands off to NextMistake, which highlights the next error or falls back to
 * NextParagraph; when the paragraphs run out, ReachedEnd shows a message and closes the window.
 * Ignore, Add and Change advance through NextMistake, while Ignore All ends the run at once.
 * Change rewrites the held paragraph string and reports each replacement through the callback as a
 * SpellCheckerChange. The chosen language is saved in application settings and reloaded at
 * construction.
 */
using Xceed.Wpf.Toolkit;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using LorreNor.Common;
using System.Windows.Threading;

namespace LorreNor.Desktop
{
    public partial class SpellCheckerDialog : Window
    {
        /// <summary>
        /// Maps culture name to display name; the combo box shows the display names and
        /// OnLanguageSelectionChange maps a selection back to its name.
        /// </summary>
        Dictionary<string, string> languages;

        private Action<SpellCheckerChange> _callback;

        private List<string> _paragraphs;
        /// <summary>
        /// Counts the errors shown so far; NextMistake increments it each time it highlights one.
        /// </summary>
        private int _mistakesFound;
        private int _currentParagraph;
        /// <summary>
        /// Paragraph text as updated by earlier replacements in it; the offsets sent in
        /// SpellCheckerChange refer to this updated text.
        /// </summary>
        private string _paragraph;
        private string _mistake;
        /// <summary>
        /// Position where the next error search starts; NextMistake moves it past each error it
        /// shows.
        /// </summary>
        private TextPointer _nextMistake;
        /// <summary>
        /// Range of the highlighted error in the editor; Change uses its start to find the same
        /// error in the paragraph string.
        /// </summary>
        private TextRange _currentMistake;

        public SpellCheckerDialog(List<string> paragraphs, Action<SpellCheckerChange> callback)
        {
            InitializeComponent();

            this.languages = new Dictionary<string, string>();

            foreach (var culture in System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.AllCultures))
            {
                this.languages.Add(culture.Name, culture.DisplayName);
            }

            this.spellingLanguageCombobox.ItemsSource = this.languages.Values;

            string currentLanguageId = Properties.Settings.Default.SpellingLanguage;
            string currentLanguage;
            // If the saved name is not a known culture, currentLanguage stays null and no item is
            // selected, but SetSpellingLanguage still applies the saved name.
            this.languages.TryGetValue(currentLanguageId, out currentLanguage);
            this.spellingLanguageCombobox.SelectedItem = currentLanguage;

            this.SetSpellingLanguage(currentLanguageId);

            // Loads the custom dictionary file that OnAddClick appends to, so words added earlier
            // are not reported.
            Uri uri = new Uri("file:///" + DataStorage.SpellingDictionaryFile);
            this.text.SpellCheck.CustomDictionaries.Add(uri);

            // Starts at -1 because NextParagraph increments before reading, so the first paragraph
            // read is index 0; these fields must be set before NextParagraph, which reads all of
            // them.
            _currentParagraph = -1;
            _paragraphs = paragraphs;
            _callback = callback;
            _mistakesFound = 0;
            NextParagraph();
        }

        private void NextParagraph()
        {
            _currentParagraph++;

            // An empty list goes straight to ReachedEnd, which shows the message and closes.
            if (_currentParagraph >= _paragraphs.Count)
            {
                ReachedEnd();

                return;
            }

            this.text.Clear();

            _paragraph = _paragraphs[_currentParagraph];

            this.text.AppendText(_paragraph);

            // A paragraph with no reported error is skipped by calling NextParagraph again.
            if (this.text.GetNextSpellingErrorPosition(this.text.Document.ContentStart, LogicalDirection.Forward) == null)
            {
                NextParagraph();
                return;
            }

            _nextMistake = this.text.Document.ContentStart;
            NextMistake();
        }

        private void NextMistake()
        {
            TextPointer currentMistake = this.text.GetNextSpellingErrorPosition(_nextMistake, LogicalDirection.Forward);

            if (currentMistake == null)
            {
                NextParagraph();
                return;
            }

            _mistakesFound++;

            // Removes the previous error's red bold before the new one is highlighted.
            ClearFormatting();

            _currentMistake = this.text.GetSpellingErrorRange(currentMistake);
            _mistake = _currentMistake.Text;

            _currentMistake.ApplyPropertyValue(TextElement.ForegroundProperty, new SolidColorBrush(Colors.Red));
            _currentMistake.ApplyPropertyValue(TextElement.FontWeightProperty, FontWeights.Bold);

            // With no suggestions a single disabled placeholder item is shown; disabling the list
            // makes Change skip the replacement.
            if (this.text.GetSpellingError(currentMistake).Suggestions.Count() == 0)
            {
                this.changeButton.IsEnabled = false;
                this.suggestions.ItemsSource = new List<ListBoxItem>() { new ListBoxItem() { Content = new Label() { Content = "(No suggestions)", FontStyle = FontStyles.Italic } } };
                this.suggestions.IsEnabled = false;
            }
            else
            {
                this.changeButton.IsEnabled = true;
                this.suggestions.ItemsSource = this.text.GetSpellingError(currentMistake).Suggestions;
                // Preselecting the first suggestion lets Change and Change All act without a
                // click.
                this.suggestions.SelectedIndex = 0;
                this.suggestions.IsEnabled = true;
            }

            // Moves the search start two context positions beyond the error's end, so the
            // following search begins after this error instead of finding it again.
            _nextMistake = _currentMistake.End.GetNextContextPosition(LogicalDirection.Forward).GetNextContextPosition(LogicalDirection.Forward);
        }

        private void ClearFormatting()
        {
            TextRange textRange = new TextRange(this.text.Document.ContentStart, this.text.Document.ContentEnd);
            textRange.ApplyPropertyValue(TextElement.ForegroundProperty, new SolidColorBrush(Colors.Black));
            textRange.ApplyPropertyValue(TextElement.FontWeightProperty, FontWeights.Normal);
        }

        private void ReachedEnd()
        {
            System.Windows.MessageBox.Show("Spell check complete!", "Spell Checker", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
            Close();
        }

        private void OnIgnoreClick(object sender, System.Windows.RoutedEventArgs e)
        {
            NextMistake();
        }

        private void OnIgnoreAllClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // Ends the whole run at once: no further errors are shown and no more changes are
            // reported.
            ReachedEnd();
        }

        /// <summary>
        /// Replaces the mistake's occurrence in the paragraph string, reports it
        /// through the callback, then advances whether or not a replacement was made.
        /// </summary>
        private void Change()
        {
            // Requires a real suggestion; the placeholder list shown when there are none is
            // disabled, so it is passed over.
            if (this.suggestions.SelectedItem != null && this.suggestions.IsEnabled == true)
            {
                string suggestion = this.suggestions.SelectedItem as string;

                // The mistake is the occurrence of its text that follows as many occurrences as
                // the editor holds before it, so the same letters earlier in the paragraph are
                // passed over.
                string before = new TextRange(this.text.Document.ContentStart, _currentMistake.Start).Text;
                int index = _paragraph.IndexOf(_mistake);
                // Counts how many times the error text occurs in the editor text before the error
                // and skips that many matches in the paragraph. For paragraph "teh cat teh" with
                // the second error, before is "teh cat ", which holds one match at 0, so index
                // moves from 0 to the match at 8.
                for (int from = before.IndexOf(_mistake); from >= 0 && index >= 0; from = before.IndexOf(_mistake, from + 1))
                    index = _paragraph.IndexOf(_mistake, index + 1);

                // If the paragraph holds fewer matches than counted, index ends at -1 and nothing
                // is replaced or reported.
                if (index >= 0)
                {
                    _paragraph = _paragraph.Remove(index, _mistake.Length);
                    _paragraph = _paragraph.Insert(index, suggestion);

                    // TextFrom and TextLength are measured in the paragraph as already changed by
                    // earlier replacements in it, so the receiver must apply changes in the order
                    // they are reported.
                    SpellCheckerChange change = new SpellCheckerChange();
                    change.ParagraphNumber = _currentParagraph;
                    change.TextFrom = index;
                    change.TextLength = _mistake.Length;
                    change.Replace = suggestion;

                    _callback(change);

                    // Writes the suggestion into the editor too, keeping its text in step with
                    // _paragraph for later occurrence counts.
                    _currentMistake.Text = suggestion;
                }
            }

            NextMistake();
        }

        private void OnChangeClick(object sender, System.Windows.RoutedEventArgs e)
        {
            Change();
        }

        private void OnChangeAllClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // Each Change replaces the current error with its preselected first suggestion and
            // advances; errors without suggestions are passed over. The loop ends once
            // NextParagraph moves past the last paragraph, which also shows the completion message
            // and closes.
            while (_currentParagraph < _paragraphs.Count)
            {
                Change();
            }
        }

        private void OnLanguageSelectionChange(object sender, SelectionChangedEventArgs e)
        {
            // Finds the culture name whose display name is selected; if several share a display
            // name, the first one enumerated wins.
            foreach (var key in this.languages.Keys)
            {
                string culture;
                this.languages.TryGetValue(key, out culture);
                if (culture.Equals(this.spellingLanguageCombobox.SelectedItem))
                {
                    this.SetSpellingLanguage(key);
                    return;
                }
            }
        }

        private void SetSpellingLanguage(string id)
        {
            // The editor spell-checks in the language set here, and the choice is saved at once so
            // the next dialog opens with it.
            this.text.Language = XmlLanguage.GetLanguage(id);

            Properties.Settings.Default.SpellingLanguage = id;
            Properties.Settings.Default.Save();
        }

        private void OnCancelClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog; changes already sent
            // through the callback stay sent.
            DialogResult = false;
        }

        private void OnAddClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // Opens the custom dictionary file in append mode and adds the word on its own line.
            using (StreamWriter w = new StreamWriter(DataStorage.SpellingDictionaryFile, true))
            {
                w.WriteLine(_mistake);
            }

            System.Windows.MessageBox.Show("Added '" + _mistake + "' to the dictionary", "Spelling", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);

            NextMistake();
        }
    }

    /// <summary>
    /// One replacement as reported to the callback.
    /// </summary>
    public struct SpellCheckerChange
    {
        public int ParagraphNumber { get; set; }
        /// <summary>
        /// Start offset within the paragraph text as changed by earlier replacements in the same
        /// paragraph.
        /// </summary>
        public int TextFrom { get; set; }
        /// <summary>
        /// Length of the replaced error text, which may differ from the length of Replace.
        /// </summary>
        public int TextLength { get; set; }
        public string Replace { get; set; }
    }
}
