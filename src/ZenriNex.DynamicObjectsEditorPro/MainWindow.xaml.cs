/*
 * Main editor window that opens a binary file of DynamicObject records into an
 * ObservableCollection bound to the data grid, lets the user edit it, and writes it back. Loading
 * and saving run on two BackgroundWorker resources, Load and Save refuse to start while either is
 * busy, and each completion handler moves the window to its next State. UIStateChanged sets the
 * flags, grid enablement, progress bar and title, and the CanExecute handlers and discard prompts
 * read those flags.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Microsoft.Win32;
using System.Diagnostics;

namespace ZenriNex.DynamicObjectsEditorPro
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// These are the states passed to UIStateChanged; each one stands for a fixed combination
        /// of the flags below, which the rest of the code tests.
        /// </summary>
        enum State
        {
            Idle,
            Loading,
            Loaded,
            LoadError,
            Saving,
            Saved,
            SaveError,
            NewFile,
            Closed
        };

        /// <summary>
        /// True for a collection created with New and never saved, so that Save asks for a path.
        /// </summary>
        Boolean _newFile = false;
        /// <summary>
        /// True while a collection, new or loaded, is open for editing; it gates the Loaded
        /// commands and the discard prompts on New, Open and drop.
        /// </summary>
        Boolean _loadedFile = false;
        Boolean _loadingFile = false;
        /// <summary>
        /// Becomes false once a cell edit begins; the plain Save and Close prompts appear only
        /// while it is false.
        /// </summary>
        Boolean _savedFile = false;
        Boolean _savingFile = false;
        Boolean _fileLocationChanged = false;
        /// <summary>
        /// Path of the file on disk; an empty value means there is none, and SaveError uses this to
        /// return to NewFile rather than Loaded.
        /// </summary>
        String _fileLocation = String.Empty;

        /// <summary>
        /// Collection bound to the grid, null when nothing is open; the save worker reads it
        /// directly.
        /// </summary>
        ObservableCollection<DynamicObject> _instance = null;

        BackgroundWorker _backgroundWorkerLoad;
        BackgroundWorker _backgroundWorkerSave;

        public MainWindow()
        {
            InitializeComponent();

            // Must come after InitializeComponent, because UIStateChanged uses dataGrid and
            // progressBar, which exist only after the XAML is loaded.
            UIStateChanged(State.Idle);

            // Setting up the BackgroundWorkers
            _backgroundWorkerLoad = (BackgroundWorker)FindResource("backgroundWorkerLoad");
            _backgroundWorkerSave = (BackgroundWorker)FindResource("backgroundWorkerSave");
        }

        #region Event Handlers

        /// <summary>
        /// Shows the drop cursor only for a single existing file; several files are refused, and
        /// directories fail File.Exists. Setting Handled keeps default handling from overriding
        /// Effects.
        /// </summary>
        private void Window_Drag(object sender, DragEventArgs e)
        {
            e.Handled = true;

            if (!e.Data.GetDataPresent(DataFormats.FileDrop, false))
            {
                e.Effects = DragDropEffects.None;
                return;
            }

            var fileList = (string[])e.Data.GetData(DataFormats.FileDrop, false);

            if (fileList.Length > 1 || !System.IO.File.Exists(fileList[0]))
            {
                e.Effects = DragDropEffects.None;
                return;
            }

            e.Effects = DragDropEffects.All;
        }

        /// <summary>
        /// Loads the first dropped path, asking before it discards an open collection. The prompt
        /// defaults to No, so pressing Enter keeps the current data.
        /// </summary>
        private void Window_Drop(object sender, DragEventArgs e)
        {
            e.Handled = true;

            var fileList = (string[])e.Data.GetData(DataFormats.FileDrop, false);
            String toLoad = fileList[0];

            if (_loadedFile && MessageBox.Show(Properties.Resources.OpenPromtText + Environment.NewLine + Properties.Resources.OpenPromtText2,
                Properties.Resources.OpenPromtTitle, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes)
                return;

            Load(toLoad);
        }

        #endregion

        #region Visual Changes

        /// <summary>
        /// Moves the window into a state by setting the flags, enabling the grid only in editing
        /// states, showing the progress bar while a worker runs and updating the title.
        /// </summary>
        void UIStateChanged(State state)
        {
            switch (state)
            {
                case State.Idle:
                case State.LoadError:
                case State.Closed:
                    // Nothing is open here, so the path is forgotten and every flag cleared; as a
                    // result New, Open and drop stop prompting and the Loaded commands disable.
                    if (_fileLocation != String.Empty)
                        _fileLocation = String.Empty;
                    _fileLocationChanged = _newFile = _loadedFile = _loadingFile = _savedFile = _savingFile = false;

                    dataGrid.IsEnabled = false;

                    progressBar.Value = 0;
                    progressBar.Visibility = System.Windows.Visibility.Hidden;

                    Title = Properties.Resources.MainWindowTitle;

                    break;

                case State.NewFile:
                    if (_fileLocation != String.Empty)
                        _fileLocation = String.Empty;
                    _fileLocationChanged = _loadingFile = _savedFile = _savingFile = false;
                    // A new collection counts as loaded so the Loaded commands work, and _newFile
                    // makes the next Save show the dialog.
                    _loadedFile = _newFile = true;

                    dataGrid.IsEnabled = true;

                    progressBar.Value = 0;
                    progressBar.Visibility = System.Windows.Visibility.Hidden;

                    Title = Properties.Resources.MainWindowTitle + " — " + Properties.Resources.MainWindowTitleNewFile;

                    break;

                case State.Loading:
                    _fileLocationChanged = _newFile = _loadedFile = _savedFile = _savingFile = false;
                    // _loadedFile is cleared while loading, so the Loaded commands disable. The
                    // bar value is not reset here but by the state that later hides the bar.
                    _loadingFile = true;

                    dataGrid.IsEnabled = false;

                    progressText.Text = Properties.Resources.ProgressLoading;
                    progressBar.Visibility = System.Windows.Visibility.Visible;

                    Title = Properties.Resources.MainWindowTitle + " — " + Properties.Resources.ProgressLoading;

                    break;

                case State.Loaded:
                    _fileLocationChanged = _newFile = _loadingFile = _savingFile = false;
                    _loadedFile = _savedFile = true;

                    dataGrid.IsEnabled = true;

                    progressBar.Value = 0;
                    progressBar.Visibility = System.Windows.Visibility.Hidden;

                    // The %filepath% placeholder in the resource string is replaced with the
                    // current path.
                    Title = Properties.Resources.MainWindowTitle + " — " + Properties.Resources.MainWindowTitleOpenedFile.Replace("%filepath%", _fileLocation);

                    break;

                case State.Saving:
                    // Unlike Loading, this state leaves _loadedFile and _savedFile as they were;
                    // Saved or SaveError sets them when the worker ends.
                    _fileLocationChanged = _newFile = _loadingFile = false;
                    _savingFile = true;

                    dataGrid.IsEnabled = false;

                    progressText.Text = Properties.Resources.ProgressSaving;
                    progressBar.Visibility = System.Windows.Visibility.Visible;

                    Title = Properties.Resources.MainWindowTitle + " — " + Properties.Resources.ProgressSaving;

                    break;

                case State.SaveError:
                    // Back to editing, so that the unsaved edits can be saved again
                    UIStateChanged(_fileLocation == String.Empty ? State.NewFile : State.Loaded);
                    // Set after the recursive call because Loaded sets _savedFile to true. The
                    // edits are still unsaved, so Close must keep prompting.
                    _savedFile = false;

                    break;

                case State.Saved:
                    _fileLocationChanged = _newFile = _loadingFile = _savingFile = false;
                    _savedFile = _loadedFile = true;

                    dataGrid.IsEnabled = true;

                    progressBar.Value = 0;
                    progressBar.Visibility = System.Windows.Visibility.Hidden;

                    Title = Properties.Resources.MainWindowTitle + " — " + Properties.Resources.MainWindowTitleOpenedFile.Replace("%filepath%", _fileLocation);

                    break;
            }
        }

        void RemoveInstance()
        {
            dataGrid.ItemsSource = null;
            _instance = null;
        }

        private void dataGrid_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            _savedFile = false;
        }

        #endregion

        #region Commands

        #region CanExecute

        private void CommandCanExecute_Every(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void CommandCanExecute_Loaded(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enables commands that need an open collection; NewFile, Loaded and Saved set this
            // flag.
            e.CanExecute = _loadedFile;
        }

        private void CommandCanExecute_Background(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _loadingFile || _savingFile;
        }

        #endregion

        #region File

        private void NewFileCommand_Executed(object target, ExecutedRoutedEventArgs e)
        {
            // Asks before discarding whenever a collection is open, even when there are no unsaved
            // edits; the prompt defaults to No.
            if (_loadedFile && MessageBox.Show(Properties.Resources.NewPromtText + Environment.NewLine + Properties.Resources.NewPromtText2,
                Properties.Resources.NewPromtTitle, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes)
                return;

            RemoveInstance();
            _instance = new ObservableCollection<DynamicObject>();
            dataGrid.ItemsSource = _instance;

            UIStateChanged(State.NewFile);
        }

        private void OpenFileCommand_Executed(object target, ExecutedRoutedEventArgs e)
        {
            // Displaying the file choice dialog
            OpenFileDialog dialog = new OpenFileDialog()
            {
                Title = Properties.Resources.OpenTitle,
                Multiselect = false,
                Filter = Properties.Resources.OpenFilter,
                FileName = "dynamicobjects.data"
            };

            if (dialog.ShowDialog() == true)
            {
                // The discard prompt comes only after a file is picked, so cancelling the file
                // dialog never asks.
                if (_loadedFile && MessageBox.Show(Properties.Resources.OpenPromtText + Environment.NewLine + Properties.Resources.OpenPromtText2,
                    Properties.Resources.OpenPromtTitle, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes)
                    return;

                Load(dialog.FileName);
            }
        }

        private void SaveFileCommand_Executed(object target, ExecutedRoutedEventArgs e)
        {
            Boolean saveAs;
            // The command parameter selects Save As. A string such as True or true turns it on,
            // while null or any text that Boolean.TryParse rejects, e.g. yes, means a plain save.
            if (e.Parameter == null || !Boolean.TryParse(e.Parameter.ToString(), out saveAs))
                saveAs = false;

            if (saveAs || _newFile)
            {
                // Displaying the file save dialog
                SaveFileDialog dialog = new SaveFileDialog()
                {
                    Title = Properties.Resources.SaveTitle,
                    Filter = Properties.Resources.SaveFilter,
                    FileName = "dynamicobjects.data",
                    OverwritePrompt = true
                };

                if (dialog.ShowDialog() == true)
                    Save(dialog.FileName);
            }
            else
            {
                // With unsaved edits the user must confirm overwriting the current file; with
                // none, the file is written again without a prompt.
                if (!_savedFile && MessageBox.Show(Properties.Resources.SavePromtText, Properties.Resources.SavePromtTitle,
                    MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes)
                    return;

                Save(_fileLocation);
            }
        }

        private void CloseFileCommand_Executed(object target, ExecutedRoutedEventArgs e)
        {
            // Prompts only while _savedFile is false, which includes a new collection that was
            // never saved.
            if (!_savedFile && MessageBox.Show(Properties.Resources.ClosePromtText + Environment.NewLine + Properties.Resources.ClosePromtText2,
                Properties.Resources.ClosePromtTitle, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes)
                return;

            RemoveInstance();
            UIStateChanged(State.Closed);
        }

        private void ExitApplicationCommand_Executed(object target, ExecutedRoutedEventArgs e)
        {
            // Ends the process at once with exit code 0, and nothing checks for unsaved edits
            // first.
            Environment.Exit(0);
        }

        #endregion

        #region Help

        private void VisitZenriNexCommand_Executed(object target, ExecutedRoutedEventArgs e)
        {
            Process.Start("http://project-home.example/");
        }

        private void AboutCommand_Executed(object target, ExecutedRoutedEventArgs e)
        {
            new AboutWindow(this).ShowDialog();
        }

        #endregion

        #region Misc

        private void StopBackgroundActionsCommand_Executed(object target, ExecutedRoutedEventArgs e)
        {
            // Only requests cancellation; each DoWork loop checks CancellationPending before every
            // record and then ends as cancelled.
            if (_backgroundWorkerLoad != null && _backgroundWorkerLoad.WorkerSupportsCancellation)
                _backgroundWorkerLoad.CancelAsync();

            if (_backgroundWorkerSave != null && _backgroundWorkerSave.WorkerSupportsCancellation)
                _backgroundWorkerSave.CancelAsync();
        }

        #endregion

        #endregion

        #region Background Workers

        #region File Loading

        private void Load(String fromLocation)
        {
            if (_backgroundWorkerLoad.IsBusy || _backgroundWorkerSave.IsBusy)
                return;

            // The current collection is dropped before reading starts, so a failed load leaves the
            // grid empty.
            if (_loadedFile)
                RemoveInstance();

            UIStateChanged(State.Loading);
            _backgroundWorkerLoad.RunWorkerAsync(fromLocation);
        }

        /// <summary>
        /// Runs on a worker thread. Setting e.Cancel after a message makes the completion handler
        /// see Cancelled and switch to LoadError.
        /// </summary>
        void BackgroundWorkerLoad_DoWork(object sender, DoWorkEventArgs e)
        {
            String fileName = (String)e.Argument;
            // Eight bytes is the smallest valid file, holding the 4-byte header value and the
            // 4-byte record count.
            if (new FileInfo(fileName).Length < 8)
            {
                MessageBox.Show(Properties.Resources.OpenErrorWrongSize + Environment.NewLine + Properties.Resources.OpenErrorTip,
                    Properties.Resources.OpenErrorTitle, MessageBoxButton.OK, MessageBoxImage.Error);

                e.Cancel = true;

                return;
            }

            using (BinaryReader reader = new BinaryReader(new FileStream(fileName, FileMode.Open, FileAccess.Read)))
            {
                int version = reader.ReadInt32();
                // The header must equal the value the save worker writes, and it is then passed to
                // each Read call.
                if (version != 0x504D4944)
                {
                    MessageBox.Show(Properties.Resources.OpenErrorWrongVersion + Environment.NewLine + Properties.Resources.OpenErrorTip,
                        Properties.Resources.OpenErrorTitle, MessageBoxButton.OK, MessageBoxImage.Error);

                    e.Cancel = true;

                    return;
                }
                int instNum = reader.ReadInt32();
                // Each record takes at least 8 bytes (id and length prefix), so N records need at
                // least 8 + 8N bytes, e.g. a count of 3 needs 32. A negative count passes this
                // check and yields an empty list.
                if (new FileInfo(fileName).Length < 8 + instNum * 8)
                {
                    MessageBox.Show(Properties.Resources.OpenErrorWrongSize + Environment.NewLine + Properties.Resources.OpenErrorTip,
                        Properties.Resources.OpenErrorTitle, MessageBoxButton.OK, MessageBoxImage.Error);

                    e.Cancel = true;

                    return;
                }

                ObservableCollection<DynamicObject> dynamicObjectsList = new ObservableCollection<DynamicObject>();

                BackgroundWorker worker = ((BackgroundWorker)sender);

                for (int i = 0; i < instNum; i++)
                {
                    // A cancelled load returns before setting e.Result, so the records read so far
                    // are discarded.
                    if (worker.CancellationPending)
                    {
                        // Cancelling the task
                        e.Cancel = true;
                        return;
                    }

                    dynamicObjectsList.Add(DynamicObject.Read(reader, version));

                    // Reports progress at i = 0, 10, 20 and so on; with 50 records, i = 10 gives
                    // 20 and the last report is 80. The bar is reset afterwards.
                    if (i % 10 == 0)
                        worker.ReportProgress((int)Math.Round((double)i / instNum * 100));

                }

                e.Result = dynamicObjectsList;
                
            }

            // Reached only after a full read, so the path changes only on success and is ready
            // when Loaded puts it in the title.
            if (_fileLocation != fileName)
            {
                _fileLocation = fileName;
                _fileLocationChanged = true;
            }

        }

        private void BackgroundWorkerLoad_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Exceptions from reading, e.g. the file ending inside a record's id or length, arrive
            // in e.Error and go to LoadError with no message. e.Result is read only on success,
            // because it throws when the work was cancelled or failed.
            if (e.Cancelled || e.Error != null)
                UIStateChanged(State.LoadError);
            else
            {
                _instance = e.Result as ObservableCollection<DynamicObject>;
                dataGrid.ItemsSource = _instance;

                UIStateChanged(State.Loaded);
            }
        }

        #endregion

        #region File Saving

        private void Save(String toLocation)
        {
            if (_backgroundWorkerLoad.IsBusy || _backgroundWorkerSave.IsBusy)
                return;

            UIStateChanged(State.Saving);
            _backgroundWorkerSave.RunWorkerAsync(toLocation);
        }

        private void BackgroundWorkerSave_DoWork(object sender, DoWorkEventArgs e)
        {
            String fileName = (String)e.Argument;

            // The whole file is built in memory and written with one WriteAllBytes call at the
            // end, so a cancel or exception before that point leaves the target file untouched.
            using (BinaryWriter writer = new BinaryWriter(new MemoryStream()))
            {
                int version = 0x504D4944;
                writer.Write(version);
                int instNum = _instance.Count;
                writer.Write(instNum);

                BackgroundWorker worker = ((BackgroundWorker)sender);

                for (int i = 0; i < instNum; i++)
                {
                    if (worker.CancellationPending)
                    {
                        // Cancelling the task, the file is left as it was
                        e.Cancel = true;
                        return;
                    }

                    DynamicObject.Write(writer, _instance[i], version);

                    if (i % 10 == 0)
                        worker.ReportProgress((int)Math.Round((double)i / instNum * 100));
                }

                File.WriteAllBytes(fileName, ((MemoryStream)writer.BaseStream).ToArray());
            }

            // Reached only after the write succeeds, so after Save As the new path becomes the
            // current file used by later plain saves.
            if (_fileLocation != fileName)
            {
                _fileLocation = fileName;
                _fileLocationChanged = true;
            }

        }

        private void BackgroundWorkerSave_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Write errors are shown to the user, while a cancelled save is silent. Both go to
            // SaveError, which returns to editing with the edits still marked unsaved.
            if (e.Error != null)
                MessageBox.Show(e.Error.Message, Properties.Resources.SavePromtTitle, MessageBoxButton.OK, MessageBoxImage.Error);

            if (e.Cancelled || e.Error != null)
                UIStateChanged(State.SaveError);
            else
                UIStateChanged(State.Saved);
        }

        #endregion

        private void BackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Shows the percentage a worker reported; UIStateChanged resets it to 0 when it hides
            // the bar.
            progressBar.Value = e.ProgressPercentage;
        }

        #endregion
    }
}
