/*
 * Runs the editor's main window. Each tab holds a canvas tied to one document controller, and tab
 * index i is kept equal to document index i in DocumentManager, so every handler acts on the
 * selected tab's controller. OnWindowsLoaded does the startup work: it opens a file named on the
 * command line or a blank document, fills menus and combo boxes from MenuTables, checks
 * activation, checks for updates and shows the message of the day. Controllers report edits
 * through OnDocumentChange, which refreshes the toolbar and bubble-style controls, and the
 * _updatingUI flag stops those refreshes from coming back as new edits. Loads and saves can finish
 * off the UI thread, so their callbacks go through the dispatcher before they touch any control.
 */
using Microsoft.Win32;
using LorreNor.Activation;
using LorreNor.Common;
using LorreNor.Desktop.Properties;
using LorreNor.Document;
using LorreNor.Document.AutoLayout;
using LorreNor.Document.Saving;
using LorreNor.Shapes;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace LorreNor.Desktop
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Maps menu and combo box items to the values they stand for, such as zoom levels, page
        /// guides, bubble styles and themes. It is built in OnWindowsLoaded, and the handlers look
        /// up the value of a clicked or selected item here.
        /// </summary>
        private MenuTables _menus;

        // Flag for if code is currently updating the interface, so it doesn't
        // interfere with responding to events because of UI updates.
        private bool _updatingUI;

        /// <summary>
        /// Holds the result of the latest activation check. It is null when the activation dialog
        /// returns no result, and its Status decides which menus VerifyActivation enables or
        /// disables.
        /// </summary>
        private ActivationResult _activation;

        /// <summary>
        /// Builds the window, hooks the shape picker and loads the shared shape library before the
        /// picker lists it.
        /// </summary>
        public MainWindow()
        {
            // The flag is raised before InitializeComponent, so change events fired while XAML
            // sets the first control values are ignored. It stays raised until OnWindowsLoaded has
            // finished its startup work.
            _updatingUI = true;
            InitializeComponent();
            this.shapesPicker.ShapeSelected += OnShapeSelected;
            // ShapeManager has to be filled before LoadShapes so the picker has shapes to show.
            ShapeManager.Instance.LoadShapesFromDirectory(DataStorage.GlobalShapesDirectory);
            this.shapesPicker.LoadShapes();
        }

        /// <summary>
        /// Startup runs in this order: proxy factory, first document, colour history, menus,
        /// activation, trial notice, update check, then the message of the day. Because _updatingUI
        /// is still true through most of this, OnDocumentChange skips toolbar refreshes for the tab
        /// opened here.
        /// </summary>
        private async void OnWindowsLoaded(object sender, EventArgs e)
        {
            // The proxy is built by a factory each time Server asks for one, so edits made later
            // in ProxyDialog apply without a restart. A URL U with port "8080" gives "U:8080", and
            // an empty port string leaves U alone.
            Server.PROXY_SERVER = () =>
            {
                if (Settings.Default.UseProxy)
                {
                    return new WebProxy(Settings.Default.ProxyURL + (Settings.Default.ProxyPort.Length > 0 ? ":" + Settings.Default.ProxyPort : ""));
                }
                else
                {
                    return System.Net.WebRequest.DefaultWebProxy;
                }
            };

            // Index 0 of the command-line arguments is the program itself, so index 1 is the first
            // real argument. It is opened only if a file with that path exists; otherwise a blank
            // document is created.
            if (Environment.GetCommandLineArgs().Length > 1 && File.Exists(Environment.GetCommandLineArgs()[1]))
            {
                OpenDocument((Document.Document doc, JalbeTraSaveFormat saver) =>
                {
                    saver.SaveComplete += OnSaveComplete;
                    // The new document is added before the blank tab is removed. Removing first
                    // would drop the count to zero and make RemoveDocumentTab open another blank
                    // document. With this order, documents [blank, new] become [new], and
                    // NumberOfDocuments - 1 is 0, which is the new document.
                    DocumentManager.AddDocument(doc, saver);

                    // If the only tab is an empty document, delete it
                    if (this.tabPage.Items.Count == 1
                        && !GetCurrentDocumentController().HasBeenSaved()
                        && !GetCurrentDocumentController().RequiresSave())
                    {
                        // The condition means the blank document needs no save, so
                        // RemoveDocumentTab closes it without a prompt.
                        RemoveDocumentTab(0);
                    }

                    OpenDocumentTab(DocumentManager.NumberOfDocuments - 1);
                    this.tabPage.SelectedIndex = DocumentManager.NumberOfDocuments - 1;
                }, Environment.GetCommandLineArgs()[1]);
            }
            else
            {
                CreateDocumentTab();
            }
            

            // Both bubble colour pickers share ColorHistory, so colours used in one show up in the
            // other.
            ColorHistory.RegisterColorPicker(this.bubbleFillColorPicker);
            ColorHistory.RegisterColorPicker(this.bubbleBorderColorPicker);

            // The menus are built after the first tab exists. Nothing reads them before this
            // point, because OnDocumentChange returns early while _updatingUI is set.
            this._menus = new MenuTables();
            MenuTables.PopulateSubmenu(this._menus.PageGuides, this.pageGuidesMenu, OnPageGuideClick);
            MenuTables.PopulateCombobox(this._menus.ZoomOptions, this.zoomComboBox, OnComboBoxItemSelect);
            MenuTables.PopulateCombobox(this._menus.BubbleFillStyles, this.bubbleFillStyleComboBox, OnComboBoxItemSelect);
            MenuTables.PopulateCombobox(this._menus.BubbleBorderStyles, this.bubbleBorderStyleComboBox, OnComboBoxItemSelect);
            MenuTables.PopulateCombobox(this._menus.BubbleBorderThickness, this.bubbleBorderThicknessComboBox, OnComboBoxItemSelect);
            // Adds theme menu items through the same path used after a theme is created.
            InvalidateThemesMenu();

            // VerifyActivation may hide the window, show the activation dialog, or shut the
            // application down when activation fails at startup.
            await VerifyActivation(true);

            // The trial notice is shown only after activation has finished, so it reflects any
            // result returned by the activation dialog.
            if(_activation.Status == ActivationStatus.TRIAL)
            {
                MessageBox.Show("Trial period expires in " + _activation.TrialEnd, "Trial", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }

            // A silent check only speaks up when an update is available. Connection errors and
            // "already latest" messages are suppressed at startup.
            await CheckForUpdatesAsync(true);
            // From here on, control changes made by the user are passed on to the document.
            _updatingUI = false;
            // This call is not awaited, so the message-of-the-day check runs after the window is
            // already usable.
            ShowMOTD();
        }
        
        /// <summary>
        /// Shows the message-of-the-day dialog unless MOTD.IgnoreMOTD returns true. Any exception
        /// from the check or the dialog is caught and dropped.
        /// </summary>
        private async void ShowMOTD()
        {
            try
            {
                if (!(await MOTD.IgnoreMOTD()))
                {
                    MOTD motd = new MOTD();
                    motd.ShowDialog();
                }
            }
            catch(Exception e)
            {

            }
        }

        /// <summary>
        /// Checks activation and sets the window's title and menu states to match the result. At
        /// startup the dialog appears only when the stored status is neither active nor a trial
        /// still within its period. Called from the menu (isStartup false), the dialog is always
        /// shown, and a failed result leaves the window running.
        /// </summary>
        private async Task VerifyActivation(bool isStartup = false)
        {
            this._activation = await LorreNor.Activation.Activator.VerifyActivation();

            
            // The dialog is shown either when this is not startup, or when the status is not
            // ACTIVE and not a TRIAL still inside its period.
            if (!isStartup || !(this._activation.Status == ActivationStatus.ACTIVE || (this._activation.Status == ActivationStatus.TRIAL && this._activation.IsWithinTrialPeriod())))
            {
                // The main window is hidden while the modal activation dialog is open and shown
                // again afterwards.
                this.Visibility = Visibility.Hidden;

                ActivationDialog ad = new ActivationDialog();
                ad.ShowDialog();
                this._activation = ad.Result;

                // A null result counts as a failure, in the same way as an expired trial or any
                // other status.
                if(this._activation == null || !(this._activation.Status == ActivationStatus.ACTIVE || (this._activation.Status == ActivationStatus.TRIAL && this._activation.IsWithinTrialPeriod())))
                {
                    // Only a failed check at startup closes the application; a failed check from
                    // the Activate menu just returns to the window.
                    if(isStartup)
                    {
                        Application.Current.Shutdown();
                        return;
                    }
                }
                else
                {
                    // A valid result enables every save, print, export and cloud menu and hides
                    // the activation menu. If the result is a trial, the block below then turns
                    // print, export and cloud saving off again.
                    Title = "JalbeTra";
                    this.saveMenuItem.IsEnabled = true;
                    this.saveAsMenuItem.IsEnabled = true;
                    this.saveButton.IsEnabled = true;
                    this.printMenuItem.IsEnabled = true;
                    this.passwordProtectMenuItem.IsEnabled = true;
                    this.exportMenuItem.IsEnabled = true;
                    this.dropboxMenuItem.IsEnabled = true;
                    this.activationMenu.Visibility = Visibility.Hidden;
                }

                this.Visibility = Visibility.Visible;
               
            }
            // Runs whether or not the dialog was shown, so a trial found at startup also gets the
            // trial title and limits.
            if(_activation != null && _activation.Status == ActivationStatus.TRIAL)
            {
                Title = "JalbeTra [TRIAL]";
                this.printMenuItem.IsEnabled = false;
                this.exportMenuItem.IsEnabled = false;
                this.dropboxMenuItem.IsEnabled = false;
                this.activationMenu.Visibility = Visibility.Visible;
            }

        }

        /// <summary>
        /// Returns the controller whose index matches the selected tab, or null when no tab is
        /// selected.
        /// </summary>
        private DocumentController GetCurrentDocumentController()
        {
            if (this.tabPage.SelectedIndex < 0)
            {
                return null;
            }
            return DocumentManager.GetDocumentController(this.tabPage.SelectedIndex);
        }

        /// <summary>
        /// The tab's content is the canvas set up in OpenDocumentTab.
        /// </summary>
        private Canvas GetCurrentCanvas()
        {
            return (this.tabPage.SelectedItem as CloseableTabItem).Content as Canvas;
        }

        /// <summary>
        /// CreateNewDocument returns the index of the new document, and a tab is opened for that
        /// index.
        /// </summary>
        private void CreateDocumentTab()
        {
            int n = DocumentManager.CreateNewDocument();
            OpenDocumentTab(n);
        }

        /// <summary>
        /// Builds the tab for document n: a canvas bound to the controller, a clipboard tied to
        /// that canvas, a change subscription, and a closeable tab that is then selected. The tab
        /// is appended to the end, so n is expected to be the last document index, which keeps tabs
        /// and documents aligned.
        /// </summary>
        private void OpenDocumentTab(int n)
        {
            DocumentController docController = DocumentManager.GetDocumentController(n);

            // Create a canvas to draw to, and set its pan/zoom event.
            Canvas canvas = new Canvas();
            // Clipboard work for this document goes through its own canvas.
            docController.Clipboard = new WindowsClipboard(canvas);

            // Connect the document controller's ui change handler, so the user interface is updated.
            docController.OnDocumentChange += OnDocumentChange;

            // Create a new tab for the document and select it.
            CloseableTabItem tabitem = new CloseableTabItem()
            {
                Header = docController.GetDocument().Name,
            };
            // The index is looked up when the tab is closed, not when it is created, so it stays
            // correct after earlier tabs have been removed.
            tabitem.CloseTab += (object sender, RoutedEventArgs e) => RemoveDocumentTab(this.tabPage.Items.IndexOf(sender));
            canvas.DocumentController = docController; // Connects the canvas to this document controller
            tabitem.Content = canvas;  // Also connects the canvas to this document controller
            this.tabPage.Items.Add(tabitem);               // because the element can be found in the TabControl
            // Selecting the new tab triggers a selection change, which refreshes the toolbar for
            // this document.
            this.tabPage.SelectedItem = tabitem;
        }

        /// <summary>
        /// Closes tab n after an optional save prompt. Cancel, or a Save As dialog that is
        /// dismissed, leaves the tab open. The controller and the tab are removed at the same
        /// index, and closing the last tab replaces it with a blank document.
        /// </summary>
        private void RemoveDocumentTab(int n)
        {
            // Save prompts refer to the selected document, so tab n is selected first: its ×
            // may be clicked while another tab is selected.
            this.tabPage.SelectedIndex = n;
            if (GetCurrentDocumentController().RequiresSave())
            {
                MessageBoxResult r = MessageBox.Show("Do you want to save changes to " + GetCurrentDocumentController().GetDocument().Name + "?", "Save Changes", MessageBoxButton.YesNoCancel, MessageBoxImage.Exclamation);
                if (r == MessageBoxResult.Cancel)
                {
                    return;
                }
                if (r == MessageBoxResult.Yes)
                {
                    // Goes through the same path as the Save button, so a document that has never
                    // been saved opens the Save As dialog here.
                    OnSaveClick(this, null);

                    // Will not save if user cancels save as dialog
                    if (GetCurrentDocumentController().RequiresSave())
                    {
                        return;
                    }
                }
            }

            // The controller is closed before the tab is removed, at the same index n, so the
            // tab-to-document alignment still holds afterwards.
            DocumentManager.CloseDocument(n);
            this.tabPage.Items.RemoveAt(n);

            // Open a blank document if there are no documents
            if (DocumentManager.NumberOfDocuments == 0)
            {
                CreateDocumentTab();
                // The new blank document is the only one left, so this selects index 0.
                this.tabPage.SelectedIndex = DocumentManager.NumberOfDocuments - 1;
            }
        }

        /// <summary>
        /// Update the themes menu, so it shows any new themes added by the user
        /// </summary>
        private void InvalidateThemesMenu()
        {
            // Menu items for existing themes are removed first so that repopulating does not add
            // duplicates. The loop goes over the current table before the flag is set.
            foreach(MenuItem m in _menus.Themes.Keys)
            {
                if (this.themesMenu.Items.Contains(m))
                {
                    this.themesMenu.Items.Remove(m);
                }
            }

            // The flag is set before PopulateSubmenu reads the Themes table.
            _menus.InvalidateThemesList = true;
            MenuTables.PopulateSubmenu(this._menus.Themes, this.themesMenu, OnApplyThemeClick);
        }

        //
        // Window event handlers
        //

        /// <summary>
        /// Seek confirmation before closing
        /// </summary>
        private void OnWindowClosing(object sender, CancelEventArgs e)
        {
            // Scans every open document, so a single prompt covers all unsaved tabs.
            bool unsavedWork = false;
            for (int i = 0; i < DocumentManager.NumberOfDocuments; i++)
            {
                if (DocumentManager.GetDocumentController(i).RequiresSave())
                {
                    unsavedWork = true;
                }
            }

            // Only Yes lets the window close; both No and Cancel keep it open. With no unsaved
            // work the window closes without asking.
            if (unsavedWork && MessageBox.Show("There is unsaved work still open.\nAre you sure you want to quit?", "JalbeTra", MessageBoxButton.YesNoCancel, MessageBoxImage.Question) != MessageBoxResult.Yes)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Update interface to reflect changes in the document and selectables
        /// being editted.
        /// </summary>
        private void OnDocumentChange(object sender, EventArgs e)
        {
            // A save completes on the thread pool, so a change raised there is handed to the
            // window's thread, which alone may touch the controls.
            if (!Dispatcher.CheckAccess())
            {
                // BeginInvoke queues the refresh without blocking the calling thread, and the
                // repeated call then passes the CheckAccess test.
                Dispatcher.BeginInvoke(new Action(() => OnDocumentChange(sender, e)));
                return;
            }

            // Changes from documents in background tabs are ignored because the toolbar shows the
            // selected document only. The _updatingUI check stops re-entry when setting control
            // values below fires selection or colour events.
            if (_updatingUI || !sender.Equals(GetCurrentDocumentController()))
            {
                return;
            }
            _updatingUI = true;

            DocumentController docController = sender as DocumentController;

            // An unsaved document gets " *" added to its tab header; for example, a document named
            // "Plan" shows as "Plan *".
            bool requiresSave = docController.RequiresSave();
            (this.tabPage.SelectedItem as CloseableTabItem).Header = docController.GetDocument().Name + (requiresSave ? " *" : "");
            this.passwordProtectMenuItem.IsChecked = docController.IsPasswordProtected();

            // Each toolbar button is disabled and dimmed to half opacity when its action cannot
            // run, and the matching menu item is disabled with it.
            this.undoButton.IsEnabled = docController.CanUndo();
            (this.undoButton.Content as Image).Opacity = docController.CanUndo() ? 1.0f : 0.50f;
            this.undoMenuitem.IsEnabled = docController.CanUndo();

            this.redoButton.IsEnabled = docController.CanRedo();
            (this.redoButton.Content as Image).Opacity = docController.CanRedo() ? 1.0f : 0.50f;
            this.redoMenuItem.IsEnabled = docController.CanRedo();

            this.cutButton.IsEnabled = docController.CanCopy();
            (this.cutButton.Content as Image).Opacity = docController.CanCopy() ? 1.0f : 0.50f;
            this.cutMenuItem.IsEnabled = docController.CanCopy();

            this.copyButton.IsEnabled = docController.CanCopy();
            (this.copyButton.Content as Image).Opacity = docController.CanCopy() ? 1.0f : 0.50f;
            this.copyMenuItem.IsEnabled = docController.CanCopy();

            // Delete is enabled as long as anything is selected, while the bubble controls below
            // need exactly one Bubble.
            this.deleteMenuItem.IsEnabled = docController.IsSelected();

            // Ticks the page-guide menu item that matches the document's current guide.
            MenuTables.CheckMenuItem(this._menus.PageGuides, docController.GetDocument().Guides);
            // P0 formats the scale as a whole percentage; a scale of 1.25 shows as "125%" under an
            // English culture.
            this.zoomComboBox.Text = string.Format("{0:P0}", GetCurrentCanvas().Scale);

            // The bubble panel is enabled only when exactly one object is selected and that object
            // is a Bubble. Multiple selections, or a single non-bubble, fall through to the
            // disabled branch.
            if (GetCurrentDocumentController().IsSelected() && GetCurrentDocumentController().GetSelected().Count == 1 && GetCurrentDocumentController().GetSelected().First() is Bubble)
            {
                Bubble selected = GetCurrentDocumentController().GetSelected().First() as Bubble;

                // Bubble Shape
                this.shapesMenuButton.Opacity = 1.0;
                this.shapesMenuButton.IsEnabled = true;
                (this.shapesMenuButton.Content as Image).Source = ImageConverter.FromSKImage(selected.Shape.Icon);

                // Bubble Fill Color
                this.bubbleFillColorPickerContainer.Opacity = 1.0;
                this.bubbleFillColorPicker.IsEnabled = true;
                // Only red, green and blue are copied, so the picker always shows the colour as
                // fully opaque.
                this.bubbleFillColorPicker.SelectedColor = Color.FromRgb(selected.FillColor.Red, selected.FillColor.Green, selected.FillColor.Blue);
                this.bubbleFillColorPicker.Background = new SolidColorBrush(this.bubbleFillColorPicker.SelectedColor.Value);

                // Bubble Fill Style
                this.bubbleFillStyleComboBox.IsEnabled = true;
                // Selects the combo box entry whose value matches the bubble's fill style.
                MenuTables.SelectComboboxItem(this._menus.BubbleFillStyles, this.bubbleFillStyleComboBox, selected.FillStyle);

                // Bubble Border Color
                this.bubbleBorderColorPickerContainer.Opacity = 1.0;
                this.bubbleBorderColorPicker.IsEnabled = true;
                this.bubbleBorderColorPicker.SelectedColor = Color.FromRgb(selected.BorderColor.Red, selected.BorderColor.Green, selected.BorderColor.Blue);
                this.bubbleBorderColorPicker.Background = new SolidColorBrush(this.bubbleBorderColorPicker.SelectedColor.Value);

                // Bubble Border Thickness
                this.bubbleBorderThicknessComboBox.IsEnabled = true;
                MenuTables.SelectComboboxItem(this._menus.BubbleBorderThickness, this.bubbleBorderThicknessComboBox, selected.BorderThickness);

                // Bubble Border Style
                this.bubbleBorderStyleComboBox.IsEnabled = true;
                MenuTables.SelectComboboxItem(this._menus.BubbleBorderStyles, this.bubbleBorderStyleComboBox, selected.BorderStyle);

                // Image Button
                this.bubbleImageButton.Opacity = 1.0;
                this.bubbleImageButton.IsEnabled = true;
                (this.bubbleImageButton.Content as Image).Source = selected.Image == null ? 
                    new BitmapImage(new Uri("pack://application:,,,/JalbeTra;component/resources/icons/picture-add.png")):
                    new BitmapImage(new Uri("pack://application:,,,/JalbeTra;component/resources/icons/picture-delete.png"));
                // Tag records whether the bubble already has an image. OnBubbleImageButtonClick
                // reads it to decide between removing the image and picking a new one.
                this.bubbleImageButton.Tag = (selected.Image != null);
            }
            else
            {
                // With no single bubble selected, the bubble controls are disabled and their
                // containers dimmed, but their shown values are left as they were.
                this.shapesMenuButton.Opacity = 0.5;
                this.shapesMenuButton.IsEnabled = false;

                this.bubbleFillColorPickerContainer.Opacity = 0.5;
                this.bubbleFillColorPicker.IsEnabled = false;

                this.bubbleFillStyleComboBox.IsEnabled = false;

                this.bubbleBorderColorPickerContainer.Opacity = 0.5;
                this.bubbleBorderColorPicker.IsEnabled = false;

                this.bubbleBorderThicknessComboBox.IsEnabled = false;
                this.bubbleBorderStyleComboBox.IsEnabled = false;

                this.bubbleImageButton.Opacity = 0.5;
                this.bubbleImageButton.IsEnabled = false;
            }

            // The flag is lowered only after every control has been set, so none of the changes
            // above are written back to the document.
            _updatingUI = false;
        }

        /// <summary>
        /// The guard skips the moments during tab removal when there is no selection. Passing the
        /// current controller as sender makes OnDocumentChange's sender check succeed.
        /// </summary>
        private void OnTabChange(object sender, SelectionChangedEventArgs e)
        {
            if (this.tabPage.Items.Count > 0 && this.tabPage.SelectedIndex >= 0)
            {
                OnDocumentChange(GetCurrentDocumentController(), null);
            }
        }

        /// <summary>
        /// The progress bar sits in its own grid row; a height of 5 shows it and a height of 0
        /// collapses the row.
        /// </summary>
        public void ShowProgressBar()
        {
            this.progressBar.Visibility = Visibility.Visible;
            this.progressBarRow.Height = new GridLength(5);
        }
        public void HideProgressBar()
        {
            this.progressBar.Visibility = Visibility.Hidden;
            this.progressBarRow.Height = new GridLength(0);
        }

        /// <summary>
        /// Each Ctrl shortcut checks the same IsEnabled state as its button or menu item, so
        /// features that are disabled, such as printing during a trial, cannot be reached from the
        /// keyboard. Ctrl+F and Ctrl+A have no such check.
        /// </summary>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (e.Key == Key.N && this.newButton.IsEnabled)
                {
                    OnNewClick(this, null);
                }
                else if (e.Key == Key.S && this.saveButton.IsEnabled)
                {
                    OnSaveClick(this, null);
                }
                else if (e.Key == Key.O && this.openButton.IsEnabled)
                {
                    OnOpenClick(this, null);
                }
                else if (e.Key == Key.C && this.copyButton.IsEnabled)
                {
                    OnCopyClick(this, null);
                }
                else if (e.Key == Key.X && this.cutButton.IsEnabled)
                {
                    OnCutClick(this, null);
                }
                else if (e.Key == Key.V && this.pasteButton.IsEnabled)
                {
                    OnPasteClick(this, null);
                }
                else if (e.Key == Key.P && this.printMenuItem.IsEnabled)
                {
                    OnPrintClick(this, null);
                }
                else if (e.Key == Key.Z && this.undoButton.IsEnabled)
                {
                    OnUndoClick(this, null);
                }
                else if (e.Key == Key.Y && this.redoButton.IsEnabled)
                {
                    OnRedoClick(this, null);
                }
                else if (e.Key == Key.F)
                {
                    OnFindClick(this, null);
                }
                else if (e.Key == Key.A)
                {
                    OnSelectAllClick(this, null);
                }
            }
            else if (e.Key == Key.Delete)
            {
                OnDeleteClick(this, null);
            }
        }

        //
        // Input event handlers
        //

        /// <summary>
        /// Create a new document.
        /// </summary>
        private void OnNewClick(object sender, RoutedEventArgs e)
        {
            // Appends a blank document and selects its tab, which is the last one.
            CreateDocumentTab();
            this.tabPage.SelectedItem = this.tabPage.Items.GetItemAt(this.tabPage.Items.Count - 1);
        }

        /// <summary>
        /// Open a save, and launch it in a new tab
        /// </summary>
        private void OnOpenClick(object sender, RoutedEventArgs e)
        {
            // Uses the same tab-replacement steps as the command-line open in OnWindowsLoaded. The
            // saver's SaveComplete is hooked so that later saves of this document hide the
            // progress bar.
            OpenDocument((Document.Document doc, JalbeTraSaveFormat saver) => {
                saver.SaveComplete += OnSaveComplete;
                DocumentManager.AddDocument(doc, saver);

                // If the only tab is an empty document, delete it
                if (this.tabPage.Items.Count == 1
                    && !GetCurrentDocumentController().HasBeenSaved()
                    && !GetCurrentDocumentController().RequiresSave())
                {
                    RemoveDocumentTab(0);
                }

                OpenDocumentTab(DocumentManager.NumberOfDocuments - 1);
                this.tabPage.SelectedIndex = DocumentManager.NumberOfDocuments - 1;
            });
        }

        /// <summary>
        /// Open a save and import it into the currently focused document
        /// </summary>
        private void OnImportClick(object sender, RoutedEventArgs e)
        {
            // The loaded document is merged into the selected document; no tab is opened and the
            // saver is not used.
            OpenDocument((Document.Document doc, JalbeTraSaveFormat saver) => {
                GetCurrentDocumentController().Import(doc);
            });
        }

        /// <summary>
        /// Open a document from disk. An optional filename may be specified.
        /// </summary>
        /// <param name="complete">Callback for when the document finishes loading </param>
        /// <param name="file">File to load (if left null, user will enter a file path)</param>
        private void OpenDocument(Action<Document.Document, JalbeTraSaveFormat> complete, String file = null)
        {
            // Opens a document and passes it to complete on the UI thread. Cancelling the file
            // dialog returns before the progress bar appears.
            if (file == null)
            {
                OpenFileDialog dlg = new OpenFileDialog();
                dlg.Filter = "JalbeTra file (*.opm)|*.opm";
                if (dlg.ShowDialog() != true)
                {
                    return;
                }
                file = dlg.FileName;
            }

            ShowProgressBar();

            // LoadDocument takes three callbacks: one that asks for a password, one for success
            // and one for failure. Each is wrapped in Dispatcher.Invoke because they may be called
            // off the UI thread. The password callback blocks the loader until the user answers
            // the dialog.
            DocumentManager.LoadDocument(file, () => Application.Current.Dispatcher.Invoke(() =>
            { 
                FormDialog.FormDialogTemplate dialogTemplate = new FormDialog.FormDialogTemplate();
                dialogTemplate.FieldNames.Add("Enter document password:");
                dialogTemplate.FieldTypes.Add(FormDialog.FormDialogTemplate.TYPE_PASSWORD);
                dialogTemplate.Title = "Password Protection";

                FormDialog pwDialog = new FormDialog(dialogTemplate);
                pwDialog.ShowDialog();
                // The single password field's value is returned as a SecureString. Returning null
                // tells the loader that no password was given, and the bar is hidden first because
                // the load stops there.
                if (pwDialog.DialogResult == true)
                {
                    return dialogTemplate.FieldValues.First() as System.Security.SecureString;
                }
                HideProgressBar();
                return null;

            }), (Document.Document doc, JalbeTraSaveFormat saver) =>
            {
                // The progress bar is hidden only after complete has added or imported the
                // document.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    complete(doc, saver);
                    HideProgressBar();
                });
            }, (string error) =>
            {
                // On failure the bar is hidden and the loader's error text is shown as it was
                // given.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    HideProgressBar();
                    MessageBox.Show(error, "Open File", MessageBoxButton.OK, MessageBoxImage.Error);
                });
            });
        }

        /// <summary>
        /// Save the document currently being edited.
        /// </summary>
        private void OnSaveClick(object sender, RoutedEventArgs e)
        {
            // The bar is shown before branching. A save that is already running hides it through
            // OnSaveComplete, and a cancelled Save As hides it straight away.
            ShowProgressBar();
            if (GetCurrentDocumentController().HasBeenSaved())
            {
                GetCurrentDocumentController().Save();
            }
            else
            {
                // A document that has never been saved has no file path yet, so it goes through
                // Save As.
                OnSaveAsClick(sender, e);
            }
        }

        /// <summary>
        /// Save the document as a new file.
        /// </summary>
        private void OnSaveAsClick(object sender, RoutedEventArgs e)
        {

            // Only the native file extension is offered. The chosen path becomes the document's
            // save location through SaveAs.
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = "JalbeTra file (*.opm)|*.opm";

            if (dlg.ShowDialog() == true)
            {
                GetCurrentDocumentController().SaveAs(dlg.FileName, OnSaveComplete);
            }
            else
            {
                // Save shows the bar before it falls back to Save As, and no save follows.
                HideProgressBar();
            }
        }

        /// <summary>
        /// Can be called from the thread pool. Invoke blocks until the bar is hidden, and the debug
        /// message is written afterwards.
        /// </summary>
        private void OnSaveComplete(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() => {
                HideProgressBar();
            });
            LorreNor.Common.Debug.Write("save file complete");
        }

        /// <summary>
        /// Apply password protection to a file.
        /// </summary>
        private void OnPasswordProtectClick(object sender, RoutedEventArgs e)
        {
            // When this handler runs, IsChecked already shows the state the click toggled to.
            // Checking asks for the password twice and applies it only if both entries match; a
            // mismatch or a cancel sets the tick back.
            if (this.passwordProtectMenuItem.IsChecked)
            {
                FormDialog.FormDialogTemplate dialogTemplate = new FormDialog.FormDialogTemplate();
                dialogTemplate.FieldNames.Add("Enter password:");
                dialogTemplate.FieldNames.Add("Confirm password:");
                dialogTemplate.FieldTypes.Add(FormDialog.FormDialogTemplate.TYPE_PASSWORD);
                dialogTemplate.FieldTypes.Add(FormDialog.FormDialogTemplate.TYPE_PASSWORD);
                dialogTemplate.Title = "Password Protection";

                FormDialog pwDialog = new FormDialog(dialogTemplate);
                pwDialog.ShowDialog();
                if (pwDialog.DialogResult == true)
                {
                    // Both fields are SecureStrings, and they are compared with IsEqualTo rather
                    // than by reference.
                    if ((dialogTemplate.FieldValues.ElementAt(0) as System.Security.SecureString).IsEqualTo(dialogTemplate.FieldValues.ElementAt(1) as System.Security.SecureString))
                    {
                        GetCurrentDocumentController().SetPasswordProtection(true, dialogTemplate.FieldValues.ElementAt(0) as System.Security.SecureString);
                        // Save As follows straight away so the file is written again under the new
                        // protection setting.
                        OnSaveAsClick(sender, e);
                    }
                    else
                    {
                        MessageBox.Show("The two passwords entered are not the same!", "Password Protection", MessageBoxButton.OK, MessageBoxImage.Error);
                        this.passwordProtectMenuItem.IsChecked = false;
                    }
                }
                else
                {
                    this.passwordProtectMenuItem.IsChecked = false;
                }
            }
            else
            {
                // Unchecking removes protection without asking for a password, then saves the file
                // again through Save As.
                GetCurrentDocumentController().SetPasswordProtection(false, null);
                OnSaveAsClick(sender, e);
            }
        }

        private void OnPrintClick(object sender, RoutedEventArgs e)
        {
            // Prints the whole document as one page. The controller renders a bitmap, the bitmap
            // is encoded as PNG, and that PNG is loaded into a WPF Image. The page size matches
            // the image size, so one page holds the whole picture.
            PrintDialog printDialog = new PrintDialog();
            printDialog.PageRangeSelection = PageRangeSelection.AllPages;
            printDialog.UserPageRangeEnabled = false;
            if (printDialog.ShowDialog() == true)
            {
                using SKBitmap img = GetCurrentDocumentController().GetPrintImage();

                // Convert SKBitmap to WPF Image
                var bitmap = new BitmapImage();
                // The stream is closed only after PrintDocument, because the BitmapImage reads its
                // pixels from StreamSource.
                MemoryStream stream = new MemoryStream();
                using SKImage printImage = SKImage.FromBitmap(img);
                using SKData png = printImage.Encode(SKEncodedImageFormat.Png, 100);
                png.SaveTo(stream);
                stream.Position = 0;
                bitmap.BeginInit();
                bitmap.StreamSource = stream;
                bitmap.EndInit();
                Image printImg = new Image();
                printImg.Source = bitmap;
                printImg.Width = img.Width;
                printImg.Height = img.Height;

                // Page width and height are set to the image's width and height. ColumnWidth is
                // set to the same width so the FlowDocument does not split the image into columns.
                IDocumentPaginatorSource document = new FlowDocument(new BlockUIContainer(printImg))
                {
                    PageWidth = printImg.Width,
                    ColumnWidth = printImg.Width,
                    PageHeight = printImg.Height,
                };

                printDialog.PrintDocument(document.DocumentPaginator, "");
                stream.Close();
            }
        }

        private async void OnCheckForUpdatesClick(object sender, RoutedEventArgs e)
        {
            await CheckForUpdatesAsync(false);
        }

        /// <summary>
        /// Asks DownloadUpdate to check the server. With silent true, error and "already latest"
        /// messages are hidden; an available update is always offered.
        /// </summary>
        private async Task CheckForUpdatesAsync(bool silent = true)
        {
            // The callback gets required (a newer version exists), error (the server could not be
            // reached) and the latest version details; error is checked first.
            await DownloadUpdate.CheckForUpdates((bool required, bool error, JalbeTraVersion latest) =>
            {
                if (error)
                {
                    if (!silent)
                    {
                        MessageBox.Show("Unable to connect to the update server", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                else if (required)
                {
                    if (MessageBox.Show("There is an update available, would you like to download it?", "Update", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        DownloadUpdate d = new DownloadUpdate(latest.DownloadURL, latest.Version);
                        // The main window is closed before the download dialog is shown, so the
                        // normal unsaved-work prompt runs first; if it keeps the window open, no
                        // download starts.
                        bool closed = false;
                        Closed += (s, a) => closed = true;
                        this.Close();
                        if (closed)
                            d.ShowDialog();
                    }
                }
                else
                {
                    // Shows the version reported by the server, not the running build's own
                    // version.
                    if (!silent) MessageBox.Show("You are running the latest version of JalbeTra (" + latest.Version + ")", "Updates", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            });
        }

        private void OnExitClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OnUndoClick(object sender, RoutedEventArgs e)
        {
            GetCurrentDocumentController().Undo();
        }

        private void OnRedoClick(object sender, RoutedEventArgs e)
        {
            GetCurrentDocumentController().Redo();
        }

        private void OnCutClick(object sender, RoutedEventArgs e)
        {
            GetCurrentDocumentController().Cut();
        }

        private void OnCopyClick(object sender, RoutedEventArgs e)
        {
            GetCurrentDocumentController().Copy();
        }

        private void OnPasteClick(object sender, RoutedEventArgs e)
        {
            GetCurrentDocumentController().Paste();
        }

        private void OnDeleteClick(object sender, RoutedEventArgs e)
        {
            GetCurrentDocumentController().DeleteSelection();
        }

        private void OnFindClick(object sender, RoutedEventArgs e)
        {
            FindAndReplaceDialog dialog = new FindAndReplaceDialog(() => GetCurrentDocumentController(), () => GetCurrentCanvas());
            dialog.Show();
        }

        private void OnSelectAllClick(object sender, RoutedEventArgs e)
        {
            GetCurrentDocumentController().GetSelectables().ForEach((item) =>
            {
                GetCurrentDocumentController().SelectObject(item);
            });
        }

        private void OnZoomInClick(object sender, RoutedEventArgs e)
        {
            // Each zoom step adds 0.2 to the scale, with no upper limit here.
            GetCurrentCanvas().Scale += 0.2f;
        }

        private void OnZoomOutClick(object sender, RoutedEventArgs e)
        {
            // Zooming out stops at 0.2: a scale of 0.3 becomes max(0.2, 0.1), which is 0.2.
            GetCurrentCanvas().Scale = Math.Max(0.2f, GetCurrentCanvas().Scale - 0.2f);
        }

        private void OnPageGuideClick(object sender, RoutedEventArgs e)
        {
            DocumentGuide guide;
            // The clicked menu item is looked up in the table to find the guide it stands for.
            _menus.PageGuides.TryGetValue(sender as MenuItem, out guide);
            GetCurrentDocumentController().SetPageGuides(guide);
        }

        /// <summary>
        /// Combo boxes filled by MenuTables get this empty handler. Changes are handled by each
        /// box's own selection-changed handler below.
        /// </summary>
        private void OnComboBoxItemSelect(object sender, RoutedEventArgs e)
        {
            // Handled by the combobox itself.
        }

        private void OnZoomComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.zoomComboBox.SelectedItem != null)
            {
                float z;
                // Uses the scale value stored for the chosen entry in the zoom table.
                _menus.ZoomOptions.TryGetValue(this.zoomComboBox.SelectedItem as ComboBoxItem, out z);
                GetCurrentCanvas().Scale = z;
            }
        }

        private void OnShapesMenuButtonClick(object sender, RoutedEventArgs e)
        {
            // The popup is anchored to the button every time before it opens.
            this.shapesPopup.PlacementTarget = this.shapesMenuButton;
            this.shapesPopup.IsOpen = true;
        }

        private void OnShapeSelected(object sender, RoutedEventArgs e)
        {
            // The picker reports a shape name, which ShapeManager turns into the shape set on the
            // selected bubble.
            string shapeName = this.shapesPicker.SelectedShape;
            Shape shape = ShapeManager.Instance.GetShape(shapeName);
            GetCurrentDocumentController().SetBubbleShape(shape);
        }

        private void OnBubbleColorPickerSelect(object sender, RoutedPropertyChangedEventArgs<Color?> e)
        {
            if (!_updatingUI)
            {
                if (this.bubbleFillColorPicker.SelectedColor.HasValue)
                {
                    Color c = this.bubbleFillColorPicker.SelectedColor.Value;
                    // Alpha is dropped: the three-argument SKColor is fully opaque. The
                    // _updatingUI check stops OnDocumentChange's own writes to the picker from
                    // becoming edits.
                    GetCurrentDocumentController().SetBubbleFillColor(new SKColor(c.R, c.G, c.B), false);
                }
            }
        }

        private void OnBubbleFillStyleSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_updatingUI && this.bubbleFillStyleComboBox.SelectedItem != null)
            {
                FillStyle f;
                // The chosen combo box item is mapped back to its fill style through the table.
                _menus.BubbleFillStyles.TryGetValue(this.bubbleFillStyleComboBox.SelectedItem as ComboBoxItem, out f);
                GetCurrentDocumentController().SetBubbleFillStyle(f);
            }
        }

        private void OnBubbleBorderColorSelected(object sender, RoutedPropertyChangedEventArgs<Color?> e)
        {
            if (!_updatingUI)
            {
                if (this.bubbleBorderColorPicker.SelectedColor.HasValue)
                {
                    Color c = this.bubbleBorderColorPicker.SelectedColor.Value;
                    GetCurrentDocumentController().SetBubbleBorderColor(new SKColor(c.R, c.G, c.B), false);
                }
            }
        }

        private void OnBubbleBorderThicknessSelection(object sender, SelectionChangedEventArgs e)
        {
            if (!_updatingUI && this.bubbleBorderThicknessComboBox.SelectedItem != null)
            {
                float f;
                _menus.BubbleBorderThickness.TryGetValue(this.bubbleBorderThicknessComboBox.SelectedItem as ComboBoxItem, out f);
                // Border thickness is stored as a float against each combo box item.
                GetCurrentDocumentController().SetBubbleBorderThickness(f);
            }
        }

        private void OnBubbleBorderStyleSelection(object sender, SelectionChangedEventArgs e)
        {
            if (!_updatingUI && this.bubbleBorderStyleComboBox.SelectedItem != null)
            {
                BorderStyle b;
                // The chosen combo box item is mapped back to its border style.
                _menus.BubbleBorderStyles.TryGetValue(this.bubbleBorderStyleComboBox.SelectedItem as ComboBoxItem, out b);
                GetCurrentDocumentController().SetBubbleBorderStyle(b);
            }
        }

        private void OnSpellCheckerClick(object sender, RoutedEventArgs e)
        {
            // Build list
            List<string> paragraphs = new List<string>();
            // The paragraph list follows the order of Bubbles, so a paragraph number from the
            // checker is also the bubble's index.
            foreach(Bubble b in GetCurrentDocumentController().GetDocument().Bubbles)
            {
                paragraphs.Add(new string(b.Text.Text.ToArray()));
            }

            // An InvalidOperationException from creating or showing the checker closes it without
            // any message.
            try
            {
                // Each accepted correction replaces TextLength characters starting at TextFrom
                // with Replace in the matching bubble, through the controller.
                SpellCheckerDialog spellChecker = new SpellCheckerDialog(paragraphs, (SpellCheckerChange e2) =>
                {
                    Bubble changed = GetCurrentDocumentController().GetDocument().Bubbles[e2.ParagraphNumber];
                    GetCurrentDocumentController().ApplyBubbleSpellingCorrection(changed, e2.TextFrom, e2.TextLength, e2.Replace);
                });
                spellChecker.ShowDialog();
            }
            catch (InvalidOperationException)
            {
            }
        }

        private void OnBubbleImageButtonClick(object sender, RoutedEventArgs e)
        {
            // A true Tag means the selected bubble has an image, so the click removes it. Any
            // other Tag value opens the file picker instead.
            if(this.bubbleImageButton.Tag is Boolean && (bool)this.bubbleImageButton.Tag)
            {
                GetCurrentDocumentController().SetBubbleImage(null);
            }
            else
            {
                OpenFileDialog dlg = new OpenFileDialog();
                dlg.Filter = "Image File|*.jpg;*.jpeg;*.png;*.gif;*.bmp";
                if (dlg.ShowDialog() == true)
                {
                    using SKManagedStream imageStream = new SKManagedStream(File.OpenRead(dlg.FileName), true);
                    // The stream wrapper is created with ownership of the file stream, so
                    // disposing it also closes the file.
                    SKBitmap bitmap = SKBitmap.Decode(imageStream);
                    GetCurrentDocumentController().SetBubbleImage(bitmap);
                }
            }
        }

        private void OnExportAsPDFClick(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = "Portable Document Format (*.pdf)|*.pdf";

            if(dlg.ShowDialog() == true)
            { 
                // Every export builds a saver for the current document and the chosen path, and
                // Export runs it; the document's own save location stays the same.
                PDFSaveFormat saver = new PDFSaveFormat(GetCurrentDocumentController().GetDocument(), dlg.FileName);
                GetCurrentDocumentController().Export(saver);
            }
        }

        private void OnExportAsXPSClick(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = "Open XML Paper Specification (*.xps)|*.xps";

            if (dlg.ShowDialog() == true)
            {
                XPSSaveFormat saver = new XPSSaveFormat(GetCurrentDocumentController().GetDocument(), dlg.FileName);
                GetCurrentDocumentController().Export(saver);
            }
        }

        private void OnExportAsSVGClick(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = "Scalable Vector Graphics (*.svg)|*.svg";

            if (dlg.ShowDialog() == true)
            {
                SVGSaveFormat saver = new SVGSaveFormat(GetCurrentDocumentController().GetDocument(), dlg.FileName);
                GetCurrentDocumentController().Export(saver);
            }
        }

        private void OnExportAsImageClick(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = "GIF Graphics Interchange Format (*.gif)|*.gif" + 
                "|JPEG File Interchange Format (*.jpg)|*.jpg" + 
                "|PNG Portable Network Graphics Format (*.png)|*.png" + 
                "|Device Independent Bitmap (*.bmp)|*.bmp" + 
                "|Wireless Bitmap (*.wbmp)|*.wbmp" + 
                "|WebP (*.webp)|*.webp";

            if (dlg.ShowDialog() == true)
            {
                // The extension is lower-cased, so "Photo.PNG" gives "png" and maps to Png. Any
                // name not in the list, such as ".jpeg", falls back to Jpeg.
                string fileExt = System.IO.Path.GetExtension(dlg.FileName).TrimStart('.').ToLowerInvariant();
                // I'm not sure how to access the extension list in the SkiaSharp wrapper library,
                // so the hard coded extensions will have to do for now
                SKEncodedImageFormat fileType;
                switch(fileExt)
                {
                    case "gif":
                        fileType = SKEncodedImageFormat.Gif;
                        break;
                    case "jpg":
                        fileType = SKEncodedImageFormat.Jpeg;
                        break;
                    case "png":
                        fileType = SKEncodedImageFormat.Png;
                        break;
                    case "bmp":
                        fileType = SKEncodedImageFormat.Bmp;
                        break;
                    case "wbmp":
                        fileType = SKEncodedImageFormat.Wbmp;
                        break;
                    case "webp":
                        fileType = SKEncodedImageFormat.Webp;
                        break;
                    default:
                        fileType = SKEncodedImageFormat.Jpeg;
                        break;
                }

                ImageSaveFormat saver = new ImageSaveFormat(GetCurrentDocumentController().GetDocument(), dlg.FileName, fileType);
                GetCurrentDocumentController().Export(saver);
            }
        }

        private void OnTreeAutoLayoutClick(object sender, RoutedEventArgs e)
        {
            // All three layouts are built from the current document and then applied through
            // ApplyAutoLayout.
            AutoLayout layout = new TreeAutoLayout(GetCurrentDocumentController().GetDocument());
            GetCurrentDocumentController().ApplyAutoLayout(layout);
        }

        private void OnCondensedAutoLayoutClick(object sender, RoutedEventArgs e)
        {
            AutoLayout layout = new CondensedAutoLayout(GetCurrentDocumentController().GetDocument());
            GetCurrentDocumentController().ApplyAutoLayout(layout);
        }

        private void OnSpaciousAutoLayoutClick(object sender, RoutedEventArgs e)
        {
            AutoLayout layout = new SpaciousAutoLayout(GetCurrentDocumentController().GetDocument());
            GetCurrentDocumentController().ApplyAutoLayout(layout);
        }

        private void OnCreateThemeClick(object sender, RoutedEventArgs e)
        {
            // Returns when no tab is selected, because the theme is built from the current
            // document.
            if (GetCurrentDocumentController() == null)
            {
                return;
            }

            FormDialog.FormDialogTemplate dialogTemplate = new FormDialog.FormDialogTemplate();
            dialogTemplate.FieldNames.Add("A theme will be automatically generated based on the style of the current document: " + GetCurrentDocumentController().GetDocument().Name + "\n");
            dialogTemplate.FieldNames.Add("New theme name:");
            dialogTemplate.FieldTypes.Add(FormDialog.FormDialogTemplate.TYPE_LABEL);
            dialogTemplate.FieldTypes.Add(FormDialog.FormDialogTemplate.TYPE_TEXT);
            dialogTemplate.Title = "Create Theme";

            FormDialog nameDialog = new FormDialog(dialogTemplate);
            nameDialog.ShowDialog();
            if (nameDialog.DialogResult == true)
            {
                // Field 0 is a label, so the typed name is in field 1. An empty or missing name is
                // rejected.
                String name = dialogTemplate.FieldValues[1] as String;
                if (name != null && name.Length > 0)
                {
                    Theme theme = Theme.FromDocument(name, GetCurrentDocumentController());
                    // The file name is a new GUID, so themes with the same display name never
                    // overwrite each other on disk.
                    string filename = DataStorage.UserThemesDirectory + "/" + Guid.NewGuid() + ".theme";
                    theme.Save(filename);
                    this.InvalidateThemesMenu();

                    MessageBox.Show("New theme '" + name + "' created!", "Create Theme", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    MessageBox.Show("A theme can not have a blank name!", "Create Theme", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            
        }

        private void OnApplyThemeClick(object sender, RoutedEventArgs e)
        {
            MenuItem mi = (sender as MenuItem);
            Theme theme;
            // The clicked menu item is looked up to find its theme, which is then applied to the
            // current document.
            _menus.Themes.TryGetValue(mi, out theme);
            GetCurrentDocumentController().ApplyTheme(theme);
        }

        private void OnProxySettingsClick(object sender, RoutedEventArgs e)
        {
            ProxyDialog dialog = new ProxyDialog();
            dialog.ShowDialog();
        }

        private void OnActivateClick(object sender, RoutedEventArgs e)
        {
            // Called with isStartup false, so the activation dialog is always shown and a failure
            // keeps the application running.
            VerifyActivation();
        }

        private void OnPurchaseClick(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo("http://www.vendor.example/pricing/"));
        }

        private void OnSaveDropboxClick(object sender, RoutedEventArgs e)
        {

            // The saver calls back with the list of cloud files and an action that performs the
            // save. The dialog runs on the UI thread, and the save goes ahead only when the user
            // confirms a file name.
            DropboxSaveFormat saver = new DropboxSaveFormat(GetCurrentDocumentController().GetDocument(), (fileList, saveAction) =>
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    CloudSaveDialog dialog = new CloudSaveDialog(fileList, true);
                    dialog.ShowDialog();
                    if (dialog.DialogResult == true)
                    {
                        saveAction(dialog.Filename);
                    }
                });
            });
            // SaveComplete is hooked and the bar is shown before SaveAs starts, so a save that
            // finishes quickly still hides the bar.
            saver.SaveComplete += OnSaveComplete;
            ShowProgressBar();

            GetCurrentDocumentController().SaveAs(saver);
        }

        private async void OnOpenDropboxClick(object sender, RoutedEventArgs e)
        {
            DropboxSaveFormat saver = new DropboxSaveFormat();
            // A null list means no file list was obtained, and nothing else happens.
            List<string> files = await saver.GetDropboxFileList();
            if (files == null)
            {
                return;
            }

            // The file chooser is modal; the bar is shown only once a file has been chosen.
            Application.Current.Dispatcher.Invoke(() => {
                CloudSaveDialog dialog = new CloudSaveDialog(files, false);
                dialog.ShowDialog();
                if (dialog.DialogResult == true)
                {
                    ShowProgressBar();

                    saver.SetFilename(dialog.Filename);
                    // The completion handler is attached before OpenAsync starts, so the result
                    // cannot be missed.
                    saver.OpenComplete += (sender2, e2) =>
                    {
                        Application.Current.Dispatcher.Invoke(() => {
                            if (e2.Success)
                            {
                                // Follows the same add-before-remove order as a local open, so the
                                // new document ends up at the last index.
                                DocumentManager.AddDocument(e2.Document, saver);
                                // If the only tab is an empty document, delete it
                                if (this.tabPage.Items.Count == 1
                                    && !GetCurrentDocumentController().HasBeenSaved()
                                    && !GetCurrentDocumentController().RequiresSave())
                                {
                                    RemoveDocumentTab(0);
                                }

                                OpenDocumentTab(DocumentManager.NumberOfDocuments - 1);
                                this.tabPage.SelectedIndex = DocumentManager.NumberOfDocuments - 1;
                            }
                            else
                            {
                                MessageBox.Show("The following error occured: " + e2.Error, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                            }
                            HideProgressBar();
                        });
                    };
                    // The saver becomes the document's save target, so later saves back to the
                    // cloud hide the progress bar.
                    saver.SaveComplete += OnSaveComplete;
                    saver.OpenAsync();
                }
            });
        }

        private void OnResetViewClick(object sender, RoutedEventArgs e)
        {
            if (GetCurrentCanvas() != null)
            {
                // Resets the view to scale 1 and scroll position (0, 0).
                GetCurrentCanvas().Scale = 1.0f;
                GetCurrentCanvas().Scroll = new Point(0, 0);
            }
        }

        private void OnFitScreenViewClick(object sender, RoutedEventArgs e)
        {
            if (GetCurrentCanvas() != null)
            {
                GetCurrentCanvas().FitToScreen();
            }
        }

        private void OnDocumentationClick(object sender, RoutedEventArgs e)
        {
            // Opens these files and folders from the data directories shown here with the shell.
            System.Diagnostics.Process.Start(DataStorage.BaseDirectory + "/documentation.pdf");
        }

        private void OnWebsiteClick(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("http://www.vendor.example");
        }

        private void OnCreditsClick(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(DataStorage.BaseDirectory + "/Credits.rtf");
        }

        private void OnErrorLogsClick(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(DataStorage.UserErrorLogDirectory);
        }
    }
}
