/*
 * Hosts a tab control in which each open image is a tab holding a ScrollViewer around a
 * LayersCanvas, and routes ribbon commands and tool messages to whichever canvas is selected.
 * Outside the designer, the constructor fills the recent-files list, binds every ribbon command to
 * one shared pair of CanExecute/Executed handlers, loads the drawing tools into the ribbon and
 * subscribes to messages. It also hooks the main window's Closing event. The command handlers
 * choose what to do by command Name: dialogs and tool windows are handled here, and the rest are
 * passed to the current canvas. Messages arrive on this control's exported aggregator and on the
 * DrawingToolsManager aggregator, and both act on CurrentCanvas. When the window closes, unsaved
 * tabs lead to a prompt, and the user can cancel the close or save every changed tab.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls.Ribbon;
using YAPP.Controls;
using YAPP.Dialogs;
using YAPP.Framework;
using YAPP.Importing;
using YAPP.ObjectParams;
using YAPP.SelectionTools;
using YAPP.Properties;
using log4net;
using YAPP.FileClipboardTools;
using YAPP.OtherTools;
using YAPP.TransformTools;
using UserControl = System.Windows.Controls.UserControl;
using System.ComponentModel.Composition;

namespace YAPP
{
  /// <summary>
  /// Interaction logic for GridPaintControl.xaml
  /// </summary>
  public partial class GridPaintControl : UserControl
  {
    /// <summary>
    /// Kept so that a second flood-fill request brings the open configuration window forward
    /// instead of creating another one.
    /// </summary>
    private FloodFillConfigure _floodFillConfigure;
    static private ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    /// <summary>
    /// The composition Export attribute lets other parts import this same aggregator instance; the
    /// tools loaded in Init receive it, and HookMessages subscribes to it.
    /// </summary>
    [Export]
    private IEventAggregator _eventAggregator = new EventAggregator();
    /// <summary>
    /// Like the layers window below, this is reused while it is visible and is created again once
    /// it has been closed.
    /// </summary>
    private UndoRedoStack _undoRedoStackControl;
    private LayersWindow _layersWindow;
    /// <summary>
    /// Every ribbon toggle button that has raised Loaded; Tool_Checked walks this list to keep only
    /// one tool checked.
    /// </summary>
    private readonly List<RibbonToggleButton> _loadedTools = new List<RibbonToggleButton>();
    private ObservableCollection<FileInfo> _mostRecentFiles = new ObservableCollection<FileInfo>();
    /// <summary>
    /// Set while Tool_Checked changes other buttons, so any nested call that this triggers returns
    /// at once instead of recursing.
    /// </summary>
    private bool _handling;

    /// <summary>
    /// In the designer, only InitializeComponent runs, so settings, tool loading and the
    /// Application.Current.MainWindow hook are skipped.
    /// </summary>
    public GridPaintControl()
    {
      InitializeComponent();

      if (!DesignerProperties.GetIsInDesignMode(this))
      {
        logger.Debug("Begining Init of Main Control");
        UpdateMRU();

        Init();

        logger.Debug("Init of Main Control Completed");

        Application.Current.MainWindow.Closing += MainWindow_Closing;
      }
    }

    /// <summary>
    /// Expects every tab's content to be a ScrollViewer wrapping a LayersCanvas and returns true at
    /// the first canvas with HasChanges; with no tabs it returns false.
    /// </summary>
    public bool CheckForChanges()
    {
      foreach (TabItem tabitem in tabControl1.Items)
      {
        var sv = tabitem.Content as ScrollViewer;
        var graphicsArea = sv.Content as LayersCanvas;
        if (graphicsArea.HasChanges)
          return true;
      }
      return false;
    }

    /// <summary>
    /// A Cancel choice keeps the window open. With SaveAll, each tab is saved if it changed and
    /// then removed, and a failed DoFileSave cancels the close with the remaining tabs left open.
    /// Any other choice lets the close go ahead without saving.
    /// </summary>
    private void MainWindow_Closing(object sender, CancelEventArgs e)
    {
      if (CheckForChanges())
      {
        // hey there are modified images, want to save them first
        var saveQues = new ModifiedImagesQuestion();
        saveQues.ShowDialog();

        if (saveQues.Choice == ModifiedImagesQuestion.eTypeOfSave.Cancel)
        {
          e.Cancel = true;
          return;
        }
        else if (saveQues.Choice == ModifiedImagesQuestion.eTypeOfSave.SaveAll)
        {
          while (CurrentCanvas != null)
          {
            if (CurrentCanvas.HasChanges)
            {
              if (!CurrentCanvas.DoFileSave())
              {
                e.Cancel = true;
                return;
              }
            }
            // Removing the selected tab moves the selection to another tab, so the loop reaches
            // each canvas in turn; when no tab is left, CurrentCanvas is null and the loop ends.
            tabControl1.Items.Remove(tabControl1.SelectedItem);
          }
        }
      }
    }

    /// <summary>
    /// Unchecks every other loaded tool button, then activates the tool named after this button's
    /// Name, or clears the active tool with an empty name if the button itself ended up unchecked.
    /// </summary>
    private void Tool_Checked(object sender, RoutedEventArgs e)
    {
      if (_handling)
        return;
      _handling = true;
      var tb = sender as RibbonToggleButton;
      if (tb != null)
      {
        foreach (RibbonToggleButton other in _loadedTools)
        {
          if (other != tb)
          {
            if (other.IsChecked.Value)
              other.IsChecked = false;
          }
        }
        if (tb.IsChecked.Value)
          DrawingToolsManager.Instance.SetActiveTool(tb.Name);
        else
          DrawingToolsManager.Instance.SetActiveTool(string.Empty);
      }
      _handling = false;
    }
    /// <summary>
    /// Loaded can fire more than once for the same element, so the Contains check keeps each button
    /// in the list only once.
    /// </summary>
    private void Tool_Loaded(object sender, RoutedEventArgs e)
    {
      var tool = sender as RibbonToggleButton;
      if (tool != null && !_loadedTools.Contains(tool))
        _loadedTools.Add(tool);
    }


    /// <summary>
    /// Order matters: command bindings first, then the tools, which receive the aggregator, the
    /// ribbon and the ObjectParams panel, and then the message subscriptions.
    /// </summary>
    private void Init()
    {
      // add command bindings for UI to be friendly
      HookCommands();

      // get tools collection and add the buttons to the tab group....
      DrawingToolsManager.Instance.LoadTools(this._eventAggregator, Ribbon, ObjectParams);
      // hook up more messages in the drawing manager
      HookMessages();

      // Each time the control becomes visible, a blank "New Image" tab is opened.
      IsVisibleChanged += GridPaintControl_IsVisibleChanged;
    }

    /// <summary>
    /// Every command shares command_Executed and command_CanExecute, which branch on the command's
    /// Name.
    /// </summary>
    private void AddSimpleCommand(ICommand command)
    {
      CommandBindings.Add(new CommandBinding(command, command_Executed, command_CanExecute));
    }

    private void HookCommands()
    {
      AddSimpleCommand(FilterChoiceControl.RoutedUICommand);
      AddSimpleCommand(SelectAllTool.RoutedUICommand);
      AddSimpleCommand(AcquireTool.RoutedUICommand);
      AddSimpleCommand(CutTool.RoutedUICommand);
      AddSimpleCommand(DeleteTool.RoutedUICommand);
      AddSimpleCommand(UndoTool.RoutedUICommand);
      AddSimpleCommand(CopyTool.RoutedUICommand);
      AddSimpleCommand(FileClose.RoutedUICommand);
      AddSimpleCommand(FileNew.RoutedUICommand);
      AddSimpleCommand(FileOpenTool.RoutedUICommand);
      AddSimpleCommand(FileSave.RoutedUICommand);
      AddSimpleCommand(FileSaveAs.RoutedUICommand);
      AddSimpleCommand(PasteTool.RoutedUICommand);
      AddSimpleCommand(PrintTool.RoutedUICommand);
      AddSimpleCommand(PrintSetupTool.RoutedUICommand);
      AddSimpleCommand(RedoTool.RoutedUICommand);
      AddSimpleCommand(ResizeTool.RoutedUICommand);
      AddSimpleCommand(ResizeSelectionTool.RoutedUICommand);
      AddSimpleCommand(RotateTool.RoutedUICommand);
      AddSimpleCommand(FloodFillParamTool.RoutedUICommand);
      AddSimpleCommand(YappSettings.RoutedUICommand);
      AddSimpleCommand(FlipSelection.RoutedUICommand);
      AddSimpleCommand(UndoRedoShow.RoutedUICommand);
      AddSimpleCommand(LayersShow.RoutedUICommand);
    }
    private void HookMessages()
    {
      // Published once for each file dropped on the tabs; opens the file in its own tab and then
      // refreshes the recent-files list.
      _eventAggregator.Subscribe<DoFileOpenMessage>(message =>
      {
        string filename = message.Properties["FileName"] as string;
        LayersCanvas.FileOpen(tabControl1, filename, true);
        UpdateMRU();
      });
      // Records the opened file in the saved MRU settings and rebuilds the visible list from them.
      _eventAggregator.Subscribe<FileOpenMessage>(message =>
      {
        string filename = message.Properties["FileName"] as string;

        Settings.Default.MRU.Insert(filename);

        UpdateMRU();
      });
      _eventAggregator.Subscribe<LiveTransformMessage>(message =>
      {
        if (tabControl1.Items.Count > 0 )
          CurrentCanvas.DoLiveTransformMessage(message);
      });
      _eventAggregator.Subscribe<ZoomMessage>(message =>
      {
        if (tabControl1.Items.Count > 0)
          CurrentCanvas.Zoom(message);
      });
      // The message's keys choose the action. "Current" is a query that this handler answers by
      // writing the canvas size (Width by ActualHeight) back into the message. "Size" resizes,
      // using the "OnlyCanvas" flag. Otherwise, "Rotate" gives an angle.
      _eventAggregator.Subscribe<ResizeMessage>(message =>
      {
        if (tabControl1.Items.Count > 0)
        {
          if (message.Properties.Contains("Current"))
          {
            message.Properties["Current"] = new Size(CurrentCanvas.Width, CurrentCanvas.ActualHeight);
          }
          else if (message.Properties.Contains("Size"))
            CurrentCanvas.Resize((Size)(message.Properties["Size"]), (bool)(message.Properties["OnlyCanvas"]));
          else
            CurrentCanvas.Rotate((double)message.Properties["Rotate"]);
        }
      });
      // Dispatcher.Invoke runs the update on the control's thread. Progress works as a sequence:
      // UpdateCountStart sets Maximum to Count, and each UpdateCount adds Count. For example, a
      // start of 200 followed by four updates of 50 fills the bar, and UpdateCountComplete resets
      // it and shows the text.
      _eventAggregator.Subscribe<StatusMessage>(message =>
      {
        Dispatcher.Invoke(new Action(() =>
          {
            if (message.Type == StatusMessage.eMessageType.UpdateCountStart)
            {
              statusBarError.Background = null;
              statusBarError.Text = string.Empty;
              pgbStatus.Maximum = message.Count;
              pgbStatus.Value = 0;
            }
            else if (message.Type == StatusMessage.eMessageType.UpdateCount)
            {
              statusBarError.Background = null;
              pgbStatus.Value += message.Count;
            }
            else if (message.Type == StatusMessage.eMessageType.UpdateCountComplete)
            {
              statusBarError.Background = null;
              pgbStatus.Value = 0;
              statusBarF1.Text = message.Text;
            }
            else
            {
              statusBarF1.Text = message.Text;
              logger.Debug("Status Message : " + message.Text);
            }
            // ShowError is not a count type, so it has already passed through the else branch
            // above; its text therefore appears in both status fields, with the error field turned
            // red.
            if (message.Type == StatusMessage.eMessageType.ShowError)
            {
              logger.Debug("Status ERROR Message : " + message.Text);
              statusBarError.Text = message.Text;
              statusBarError.Background = Brushes.Red;
            }
          }));
      });
      _eventAggregator.Subscribe<LayersMessage>(message =>
      {
        // Each flag reads the property whose key has the same name. The layers window can still
        // list layers once the last image is closed; with no image the request is ignored.
        if (CurrentCanvas == null)
          return;
        // Only one action runs per message, tested in the order removal, selection, up, down,
        // merge.
        if (message.IsRemoval)
          CurrentCanvas.RemoveLayer(message.Properties["Removal"] as PainterCanvas);
        else if (message.IsSelection)
          CurrentCanvas.SelectLayer(message.Properties["Selection"] as PainterCanvas);
        else if (message.IsUp)
          CurrentCanvas.UpLayer(message.Properties["Up"] as PainterCanvas);
        else if (message.IsDown)
          CurrentCanvas.DownLayer(message.Properties["Down"] as PainterCanvas);
        else if (message.IsMerge)
          CurrentCanvas.MergeLayers(message.Properties["Merge"] as PainterCanvas);
      });
      // listen for undo redos / text done happening
      // so we can insert into this windows undo redo stack
      DrawingToolsManager.Instance.EventAggregator.Subscribe<UndoRedoMessage>(message =>
      {
        // After any undo or redo, the current canvas publishes its layer state again so listeners
        // see the restored layers.
        if (CurrentCanvas != null)
        {
          CurrentCanvas.PublishLayerState();
        }
      });
      DrawingToolsManager.Instance.EventAggregator.Subscribe<TextToolMessage>(message =>
      {
        if (message.IsDoneMessage)
        {
          // StartUndo must come before SaveUndo so the finished text is recorded as a single undo
          // step labelled "Text Added".
          CurrentCanvas.StartUndo("Text Added");
          CurrentCanvas.SaveUndo();
        }
      });
    }

    void GridPaintControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      if (IsVisible)
      {
        DoNewImage("New Image");
      }
    }

    private void command_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      LayersCanvas current = CurrentCanvas;

      // Each case must match the Name given where the command is declared, not its ribbon label.
      // Commands not listed need no image and are always enabled.
      switch (((RoutedUICommand)e.Command).Name)
      {
        case "FloodFillConfigure":
        case "SelectAll":
        case "Paste":
        case "FlipSelection":
        case "Transform":
        case "Resize":
        case "Rotate":
        case "SaveAs":
        case "Print":
        case "PrintSetup":
        case "Save":
        case "Close":
          e.CanExecute = (current != null);
          e.Handled = true;
          break;

        // These act on a selection, so they are enabled only when the current canvas reports
        // HasCopy.
        case "ResizeSelection":
        case "Copy":
        case "Cut":
        case "Delete":
          e.CanExecute = current != null ? current.HasCopy : false;
          e.Handled = true;
          break;
        case "Redo":
          e.CanExecute = (current != null) ? current.HasRedo : false;
          e.Handled = true;
          break;

        case "Undo":
          e.CanExecute =  (current != null) ? current.HasUndo : false;
          e.Handled = true;
          break;

        default:
          e.CanExecute = true;
          e.Handled = true;
          break;
      }
    }

    /// <summary>
    /// Names that open dialogs or windows, or that create or open images, are handled here. Every
    /// other name goes to CurrentCanvas.DoAction, which relies on command_CanExecute having
    /// disabled canvas commands while no image is open.
    /// </summary>
    private void command_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      string commandName = ((RoutedUICommand)e.Command).Name;
      logger.Debug("Command Execute called : " + commandName);

      switch (commandName)
      {
        case "LayersShow":
          ShowLayersWindow();
          break;

        case "UndoRedoShow":
          ShowUndoRedo();
          break;

        case "YAPPSettings":
          ShowProperties();
          break;

        case "FloodFillConfigure":
          EditFloodFill();
          break;

        case "Resize":
          ApplyResize();
          break;
        
        case "ResizeSelection":
          ApplySelectionResize();
          break;

        case "Rotate":
          ApplyRotate();
          break;

        case "New":
          DoNewImage("New Image");
          break;

        case "Acquire":
          DoAcquire();
          break;

        case "SelectAll":
          DoSelectAll();
          break;

        case "Open":
          DoFileOpen();
          break;

        default:
          // tell the canvas to deal with it..
          CurrentCanvas.DoAction(commandName);
          break;
      }
    }

    private void ShowProperties()
    {
      var optionsDialog = new OptionsDialog();
      optionsDialog.ShowDialog();
    }

    private void DoSelectAll()
    {
      CurrentCanvas.DoSelectAllTool();
    }

    private void DoAcquire()
    {
      try
      {
        // Any failure during acquisition or conversion lands in the catch below, so no tab is
        // created.
        var image = WIAImport.WPDSnapImage();
        BitmapSource source;
        // The GDI handle and the scanned bitmap are released once the pixels are copied out.
        using (image)
          source = YAPP.TransformObjects.WPFUnmanagedImage.FromHBitmap((image as System.Drawing.Bitmap).GetHbitmap());
        // The scan opens as a new tab titled "Scanned Image", and the converted bitmap becomes its
        // starting image.
        var canvas = DoNewImage("Scanned Image");
        canvas.InsertStartImage(source);
      }
      catch (Exception)
      {
        // nothing acquired...so just abort
      }
    }

    private void DoFileOpen()
    {
      LayersCanvas.FileOpen(tabControl1);
    }

    /// <summary>
    /// Passing false with a title creates a blank tab named after it; the canvas is returned so
    /// callers such as DoAcquire can fill it.
    /// </summary>
    private LayersCanvas DoNewImage(string name)
    {
      return LayersCanvas.FileOpen(tabControl1, name, false);
    }

    /// <summary>
    /// Null when no tab is selected; otherwise reads the LayersCanvas inside the selected tab's
    /// ScrollViewer.
    /// </summary>
    private LayersCanvas CurrentCanvas
    {
      get
      {
        if (tabControl1.SelectedContent != null)
          return (tabControl1.SelectedContent as ScrollViewer).Content as LayersCanvas;
        else
          return null;
      }
    }

    /// <summary>
    /// UpdateMRU clears and refills this same instance, so observers receive change notifications
    /// rather than a new collection.
    /// </summary>
    public ObservableCollection<FileInfo> MostRecentFiles
    {
      get { return _mostRecentFiles; }
    }

    private void ApplyRotate()
    {
      // Rotate direct paint and always applies...
      var rotateWindow = new RotateWindow();
      rotateWindow.ShowDialog();
      // A null or false DialogResult, from closing or cancelling, leaves the image untouched; only
      // true applies the chosen angle.
      if (rotateWindow.DialogResult.HasValue)
      {
        if (rotateWindow.DialogResult.Value)
        {
          // get rotation angle
          DoApplyRotate(rotateWindow.SelectedAngle);
        }
      }
    }

    private void ApplySelectionResize()
    {
      CurrentCanvas.ApplySelectionResize();
    }

    private void ApplyResize()
    {   
      // The dialog opens with the current canvas Width and ActualHeight as its starting size.
      var resizeWindow = new ResizeWindow(new Size(CurrentCanvas.Width,CurrentCanvas.ActualHeight));
      resizeWindow.ShowDialog();
      if (resizeWindow.DialogResult.HasValue)
      {
        if (resizeWindow.DialogResult.Value)
        {
          // get resize from user
          DoApplyResize(resizeWindow.SelectedSize, resizeWindow.OnlyCanvas);
        }
      }
    }

    // you can call these directly using this control from code
    public void DoApplyRotate(double angle)
    {
      // Passes the work, with this control's aggregator, to the tool's static helper, as
      // DoApplyResize below does.
      RotateTool.ApplyRotate(_eventAggregator,angle);
    }

    public void DoApplyResize(Size sz, bool onlyCanvas)
    {
      ResizeTool.ApplyResize(_eventAggregator, sz, onlyCanvas);
    }

    // it configures for the next flood fill.
    public void EditFloodFill()
    {
      // A visible window is brought forward. Otherwise a new one opens with the manager's current
      // tolerance colour, stays topmost and is owned by the main window.
      if (_floodFillConfigure != null && _floodFillConfigure.IsVisible)
      {
        _floodFillConfigure.Activate();
        _floodFillConfigure.BringIntoView();
      }
      else
      {
        _floodFillConfigure = new FloodFillConfigure(DrawingToolsManager.Instance.ToleranceColour);
        _floodFillConfigure.Show();
        _floodFillConfigure.Topmost = true;
        _floodFillConfigure.Owner = Application.Current.MainWindow;
      }
    }

    /// <summary>
    /// Opens the clicked recent file in a tab. Clearing the selection lets the same entry be
    /// clicked again; that clearing raises this handler with no added items, which the Count check
    /// ignores. If opening fails, the list is simply rebuilt.
    /// </summary>
    private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      try
      {
        if (e.AddedItems.Count > 0)
        {
          LayersCanvas.FileOpen(tabControl1, (e.AddedItems[0] as FileSystemInfo).FullName, true);
          mruList.SelectedItem = null;
          UpdateMRU();
          CurrentCanvas.UpdateURGui();
        }
      }
      catch
      {
        UpdateMRU();
      }
    }

    /// <summary>
    /// Creates and saves the MRU setting if it is missing, then drops entries whose files no longer
    /// exist. Removal happens in a second pass because changing the collection inside its foreach
    /// would break the enumeration. The remaining entries are sorted and copied into
    /// MostRecentFiles.
    /// </summary>
    private void UpdateMRU()
    {
      logger.Debug("Init of MRUs");

      _mostRecentFiles.Clear();
      try
      {
        if (Settings.Default.MRU == null)
          Settings.Default.MRU = new RecentFileInfos();
        Settings.Default.Save();

        var tobeRemoved = new List<RecentFileInfos.RecentFileInfo>();

        foreach (RecentFileInfos.RecentFileInfo info in Settings.Default.MRU)
        {
          var fi = new FileInfo(info.FilePath);
          // if it doesn't exist remove it...
          if (!fi.Exists)
            tobeRemoved.Add(info);
        }

        foreach (var remove in tobeRemoved)
        {
          Settings.Default.MRU.Remove(remove);
        }

        Settings.Default.MRU.Sort();

        // The check comes after each entry and decrements after comparing, so 15 counts down to 0
        // on the sixteenth entry: at most 16 files are listed.
        int count = 15;
        foreach (RecentFileInfos.RecentFileInfo info in Settings.Default.MRU)
        {
          var fi = new FileInfo(info.FilePath);
          // Checked again because a file can disappear between the cleanup pass and this one.
          if (fi.Exists)
          {
            _mostRecentFiles.Add(fi);
            logger.Debug("MRU " + fi.Name);
          }

          if (count-- == 0)
            break;
        }

        Settings.Default.Save();
      }
      catch (Exception e)
      {
        // Only logged, so the list keeps whatever entries were added before the failure.
        logger.Error( "Problem with mru setup", e);
      }
    }

    /// <summary>
    /// Does nothing without an open image. A visible window is activated; otherwise a new one owned
    /// by the main window is shown, and the canvas refreshes after Show.
    /// </summary>
    private void ShowLayersWindow()
    {
      if (CurrentCanvas != null)
      {
        if (_layersWindow != null && _layersWindow.IsVisible)
        {
          _layersWindow.Activate();
        }
        else
        {
          if (CurrentCanvas != null)
          {
            _layersWindow = new LayersWindow();
            _layersWindow.Owner = Application.Current.MainWindow;
            _layersWindow.Show();
            CurrentCanvas.UpdateURGui();
          }
        }
      }
    }
    private void ShowUndoRedo()
    {
      // An existing visible window is reused even without a canvas; a new one is created only
      // while an image is open.
      if (_undoRedoStackControl != null && _undoRedoStackControl.IsVisible)
      {
        _undoRedoStackControl.Activate();
      }
      else
      {
        if (CurrentCanvas != null)
        {
          _undoRedoStackControl = new UndoRedoStack();
          _undoRedoStackControl.Owner = Application.Current.MainWindow;
          _undoRedoStackControl.Show();
          CurrentCanvas.UpdateURGui();
        }
      }
    }

    private void tabControl1_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // Posting defers the refresh until the tab control has finished switching, so CurrentCanvas
      // reads the newly selected tab.
      SynchronizationContext.Current.Post(state =>
      {
        if (CurrentCanvas != null)
          CurrentCanvas.UpdateURGui();
      }, null);
    }

    private void tabControl1_Drop(object sender, DragEventArgs e)
    {
      if (e.Data.GetDataPresent(DataFormats.FileDrop))
      {
        // Each dropped path is published as a DoFileOpenMessage, which the subscription in
        // HookMessages opens in its own tab.
        var files = e.Data.GetData(DataFormats.FileDrop, true) as string[];
        foreach (var file in files)
          DoFileOpenMessage.Publish(file);
      }
    }
  }
}
