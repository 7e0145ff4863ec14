  /*
   * Runs the chosen image filter over the canvas as a live preview, keeping at most one run in
   * progress and one waiting behind it. Event-aggregator messages and the filter dialogs call
   * PushRequest, which wakes a background RequestLoop that starts one AbortableBackgroundWorker at
   * a time, and that worker calls RunFilter. RunFilter builds the filter, and RunScans cuts the
   * frame into overlapping horizontal strips that are filtered on up to MaxThreadCount background
   * workers. Each successful strip is sent to the UI thread and copied into the shared canvas
   * bitmap wbm. A CountdownEvent holds RunScans until every strip is drawn or dropped, and setting
   * wbm to null under lock(this) cancels the remaining strip work.
   */
  using System;
  using System.Reflection;
  using System.Windows;
  using System.Windows.Media;
  using System.Windows.Media.Imaging;
  
  using AForge.Imaging.Filters;
  using YAPP.Dialogs;
  using YAPP.Framework;
  using YAPP.TransformObjects.FilterConfigs;
  using YAPP.UndoRedo;
  using YAPP.Controls;
  using YAPP.SelectionObjects;
  using YAPP.Framework.PropertyControl;
  using log4net;
  using System.ComponentModel;
using System.Threading;
using System.Windows.Threading;
using Rectangle = System.Drawing.Rectangle;
using YAPPAddinCore;

  namespace YAPP.TransformObjects
  {
    /// <summary>
    /// Owned by a FilterChoiceControl, whose ChosenFilter names the filter and whose Dispatcher
    /// receives strip updates. syncme guards the request fields _loopWorker, _waitingReq and
    /// _runningReq, and lock(this) guards wbm.
    /// </summary>
    public class TransformManager
    {
      /// <summary>
      /// Rows shared by consecutive strips. With SectionHeight 100, each strip after the first
      /// starts 95 rows below the start of the one before it.
      /// </summary>
      private const int Overlap = 5;
      static ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
      /// <summary>
      /// Rows per strip. The last strip is cut down to whatever remains of the frame.
      /// </summary>
      public static int SectionHeight = 100;
      /// <summary>
      /// Upper bound on strip workers filtering at once, read when RunScans creates
      /// threadControlSemaphore.
      /// </summary>
      public static int MaxThreadCount = 3;
      /// <summary>
      /// Returns the image a strip worker filters for rows offset to offset + height of bms. The
      /// in-place path returns bms whole.
      /// </summary>
      private delegate BitmapSource GetSource(BitmapSource bms, int offset, int height);

      private readonly FilterChoiceControl _ownerControl;
      private readonly FilterLoaderManager _filterLoaderManager = new FilterLoaderManager();
      /// <summary>
      /// Starts at 1, and RunFilter resets it to 1. RunScans adds one per strip and signals the
      /// initial count only after all strips are queued, so Wait cannot finish while strips are
      /// still being created.
      /// </summary>
      private CountdownEvent scansCountdown = new CountdownEvent(1);

      /// <summary>
      /// Accumulates filtered strips in selection-frame coordinates when a selection is active. It
      /// is created lazily on the UI thread and dropped at the start of each scan.
      /// </summary>
      private WriteableBitmap writeableBitmapForGUIUpdates;
      private Semaphore threadControlSemaphore;
      private BackgroundWorker _loopWorker;
      /// <summary>
      /// At most one request waits and at most one runs. Pushes made while a request is waiting
      /// reuse it, so a burst of updates collapses into one rerun.
      /// </summary>
      private AbortableBackgroundWorker _waitingReq = null;
      private AbortableBackgroundWorker _runningReq = null;
      /// <summary>
      /// Auto-reset, so each Set wakes RequestLoop for a single pass.
      /// </summary>
      private AutoResetEvent _event = new AutoResetEvent(false);

      private IFilter filter;
      private IFilter preFilter;
      private BitmapFrame topFrame;
      private BitmapFrame startFrame;
      private ISelectionObject selTool;
      /// <summary>
      /// Canvas bitmap the preview is written into. Null means there is no run or it was cancelled,
      /// and every writer checks it under lock(this).
      /// </summary>
      private WriteableBitmap wbm;

      /// <summary>
      /// Taken by RequestLoop, PushRequest, worker_DoWork and the cancel paths whenever they read
      /// or change the request fields.
      /// </summary>
      private object syncme = new object();
      public TransformManager(FilterChoiceControl ownerControl)
      {
        _ownerControl = ownerControl;
        FilterLoaderManager.LoadFilters();

        // Without an aggregator no messages arrive, so only direct calls to DoRunFilter,
        // ConfigureFilter and GetCurrentFilterParam start work.
        if (DrawingToolsManager.Instance != null && DrawingToolsManager.Instance.EventAggregator != null)
        {
          DrawingToolsManager.Instance.EventAggregator.Subscribe<RunTransformMessage>(message => DoRunFilter());

          DrawingToolsManager.Instance.EventAggregator.Subscribe<TransformConfigUpdateMessage>(message =>
          {
            // A Type change reruns the preview with the current settings. If no frames have been
            // set through Init, RunFilter returns at once.
            if (message.Properties.Contains("Type")) //Type Changed
            {
              PushRequest();
            }
          });
          DrawingToolsManager.Instance.EventAggregator.Subscribe<TransformMessage>(message =>
          {
            if (message.Properties.Contains("GetCurrentFilter"))
            {
              GetCurrentFilterParam(message);
            }
          });
        }
      }

      internal FilterLoaderManager FilterLoaderManager
      {
        get { return _filterLoaderManager; }
      }

      /// <summary>
      /// runs worker threads off a queue so only one runs at a time
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void RequestLoop(object sender, DoWorkEventArgs e)
      {
        while (true)
        {
          // Woken by PushRequest when nothing is running, or by worker_DoWork when a request ends.
          _event.WaitOne();

          bool lockWasTaken = false;
          try
          {
            Monitor.Enter(syncme, ref lockWasTaken);

            // If a request is still running, this pass does nothing. Its end sets the event again,
            // and the waiting request is started then.
            if (_runningReq == null && _waitingReq != null)
            {
              _runningReq = _waitingReq;
              _runningReq.RunWorkerAsync();
              _waitingReq = null;
            }
            else if (_runningReq == null && _waitingReq == null)
            {
              // With both slots empty the loop exits, and it clears _loopWorker inside the lock. A
              // later PushRequest checks that field under the same lock and so starts a fresh
              // loop.
              _loopWorker = null;
              break;
            }
          }
          finally
          {
            if (lockWasTaken)
            {
              Monitor.Exit(syncme);
            }
          }
        }
      }

      /// <summary>
      /// Atomically ran function which starts worker threads
      /// </summary>
      private void PushRequest()
      {
        // Freezes the pen and its brush so they can be read off the UI thread, where the filter
        // runs. A frozen Freezable is usable from any thread.
        if (DrawingToolsManager.Instance.SelectedEdgePen.CanFreeze)
          DrawingToolsManager.Instance.SelectedEdgePen.Freeze();
        if (DrawingToolsManager.Instance.SelectedEdgePen.SelectedBrush.CanFreeze)
          DrawingToolsManager.Instance.SelectedEdgePen.SelectedBrush.Freeze();
        if (DrawingToolsManager.Instance.SelectedEdgePen.CanFreeze)
          DrawingToolsManager.Instance.SelectedEdgePen.Freeze();

        bool lockWasTaken = false;
        try
        {
          Monitor.Enter(syncme, ref lockWasTaken);

          if (_loopWorker == null)
          {
            _loopWorker = new BackgroundWorker();
            _loopWorker.DoWork += RequestLoop;
            _loopWorker.RunWorkerAsync();
          }


          // A request already queued is reused, so several pushes before it starts produce a
          // single run.
          if (_waitingReq == null)
          {
            _waitingReq = new AbortableBackgroundWorker();
            _waitingReq.DoWork += worker_DoWork;
          }
          // If a request is running, its completion in worker_DoWork sets the event instead.
          if (_runningReq == null)
          {
            _event.Set();
          }
        }
        finally
        {
          if (lockWasTaken)
          {
            Monitor.Exit(syncme);
          }
        }
      }
      /// <summary>
      /// worker thread
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void worker_DoWork(object sender, DoWorkEventArgs e)
      {
        // Runs on the AbortableBackgroundWorker's thread and returns only after RunScans has seen
        // every strip finish.
        RunFilter();

        bool lockWasTaken = false;
        try
        {
          Monitor.Enter(syncme, ref lockWasTaken);
          // Clearing the running slot and then setting the event lets RequestLoop start the
          // waiting request or, if there is none, exit.
          _runningReq = null;
          _event.Set();
        }
        finally
        {
          if (lockWasTaken)
          {
            Monitor.Exit(syncme);
          }
        }
      }

      /// <summary>
      /// The selected filter
      /// </summary>
      private string ChosenFilter
      {
        get { return _ownerControl.ChosenFilter; }
      }

      /// <summary>
      /// Returns props of the current filter or null.
      /// </summary>
      /// <returns></returns>
      private PropertiesConfigure GetProps()
      {
        //See if it is addin
        if (_filterLoaderManager.HasFilter(ChosenFilter))
        {
          // Null for built-in filters and for add-ins that supply no property configuration.
          // Callers then fall back to the add-in's own form or to the cancel dialog.
          var props = _filterLoaderManager.GetProps(ChosenFilter);
          if (props != null)
            return props;
        }
        return null;
      }

      /// <summary>
      /// Called when intializing the options page (and on cancel / init)
      /// </summary>
      private void Init(LiveTransformMessage msg)
      {
        // After Init(null), any RunFilter reached returns at once because topFrame is null.
        if (msg == null)
        {
          wbm = null;
          topFrame = startFrame = null;
        }
        else
        {
          // The message is read back after the caller's Publish, so these fields are whatever the
          // subscribers filled in.
          wbm = msg.WBM;
          topFrame = msg.TopFrame;
          startFrame = msg.SelFrame;

          // No selection frame means the whole top frame is filtered and strips are written
          // straight into wbm.
          if (startFrame == null)
          {
            startFrame = topFrame;
            selTool = null;
          }
          else
          {
            selTool = msg.SelObject;
          }
        }
      }

      private void RunFilter()
      {
        DateTime now = DateTime.Now;
        try
        {
          // Frames are null before any Init and after Init(null).
          if (topFrame == null)
            return;

          // Returns the count to its initial 1 for this run.
          scansCountdown.Reset();

          TransformMessage msg = new TransformMessage();
          CurrentFilterAsMessage(msg);
          filter = msg.Filter;
          preFilter = msg.PreFilter;
          // The progress total is rows / (SectionHeight - Overlap). For example, a 1000-row frame
          // reports 1000 / 95 = 10.
          StatusMessage.PublishUpdate(StatusMessage.eMessageType.UpdateCountStart, startFrame.PixelHeight / (SectionHeight - Overlap));
          // Filters implementing IInPlacePartialFilter take the whole frame plus a rectangle for
          // each strip. Other filters get a separate image cut out of a copy of the frame for each
          // strip.
          if (filter is IInPlacePartialFilter)//The best case
          {
            RunScans(startFrame, GetInPlacePart, ApplyInPlaceWorker);
          }
          else
          {//Not the best case
            // A WriteableBitmap copy exposes a BackBuffer that GetOldStylePart slices by pointer.
            // Freezing it lets strip workers on other threads read it.
            WriteableBitmap sourceBitmap = new WriteableBitmap(startFrame);
            sourceBitmap.Freeze();
            RunScans(sourceBitmap, GetOldStylePart, ApplyFilterWorker);
          }
          StatusMessage.Publish(StatusMessage.eMessageType.UpdateCountComplete, "Transform took :" + (int)(DateTime.Now - now).TotalMilliseconds);
        }
        catch (ThreadAbortException)
        {
          // Raised when a cancel path aborts the running request.
          logger.Error("filter aborted");
        }
        catch (Exception exp)
        {
          logger.Error("problem running filter", exp);
          StatusMessage.Publish(StatusMessage.eMessageType.ShowError, exp.Message);
        }  
      }
      /// <summary>
      /// Builds a new BitmapSource of height rows from the frozen copy, using startFrame's width,
      /// DPI, format and palette.
      /// </summary>
      private BitmapSource GetOldStylePart(BitmapSource bms, int offset, int height)//Slowish but works
      {
        var source = bms as WriteableBitmap;
        // Points at row offset of the source buffer; with a stride of 4000 bytes and offset 95
        // that is 380000 bytes in. The strip spans stride times height bytes.
        IntPtr offsetPtr = source.BackBuffer + (source.BackBufferStride * offset);
        return BitmapSource.Create(startFrame.PixelWidth, height, startFrame.DpiX, startFrame.DpiY, startFrame.Format, startFrame.Palette, offsetPtr, source.BackBufferStride * height, source.BackBufferStride);
      }
      /// <summary>
      /// The in-place filter is told its rows by a rectangle, so every strip receives the whole
      /// image.
      /// </summary>
      private BitmapSource GetInPlacePart(BitmapSource bms, int offset, int height)//Fastest
      {
        return bms;
      }
      private void RunScans(BitmapSource bms, GetSource getSource, DoWorkEventHandler worker)
      {
        // A fresh semaphore is made for each scan. Strip workers wait on it, so at most
        // MaxThreadCount filter at once while the rest stay queued.
        threadControlSemaphore = new Semaphore(MaxThreadCount, MaxThreadCount);
        int currentHeight = SectionHeight;
        writeableBitmapForGUIUpdates = null;//Release old one
        // Frozen so strip workers on other threads may read it.
        startFrame.Freeze();
        for (int currentLine = 0; currentLine < startFrame.PixelHeight; )
        {
          // A cancel (wbm null) stops further strips from being queued. Strips already queued
          // still signal the countdown.
          lock (this)
          {
              if (wbm == null)
            break;
          }
          // Trace for 250 rows: strips cover rows 0-99, then 95-194, then start at 190 with the
          // height cut to 60, which ends the loop at 250.
          if (currentLine + currentHeight > startFrame.PixelHeight)
          {
            currentHeight = startFrame.PixelHeight - currentLine;
          }
          BitmapSource strip = getSource.Invoke(bms, currentLine, currentHeight);
          strip.Freeze();
          // Counted before the worker starts, so the count cannot reach zero while that worker
          // runs.
          scansCountdown.AddCount();
          var bw = new BackgroundWorker();
          bw.DoWork += worker;
          bw.RunWorkerCompleted += bw_RunWorkerCompleted;
          bw.RunWorkerAsync(new Tuple<BitmapSource, int, int>(strip, currentLine, currentHeight));
          // Non-final strips step back Overlap rows. The final strip steps to the end, which ends
          // the loop.
          if (currentLine + currentHeight < startFrame.PixelHeight)
          {
            currentLine += currentHeight - Overlap;
          }
          else
          {
            currentLine += currentHeight;
          }
        }
        // Releases the initial count now that all strips are queued.
        scansCountdown.Signal();
        // Blocks until the count reaches zero. Strips signal from the UI thread once their update
        // is drawn or dropped, or from the worker when skipped after cancel or failed, so this
        // must not run on the UI thread; here it runs inside a background worker.
        scansCountdown.Wait();
      }

      /// <summary>
      /// e.Result is the strip tuple set by the worker, and Item2 is its first row.
      /// </summary>
      private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
      {
        var result = e.Result as Tuple<BitmapSource, int, int>;
        logger.Debug("Finished filter section " + result.Item2);
      }

      private void ApplyFilterWorker(object sender, DoWorkEventArgs e)
      {
        // Blocks this BackgroundWorker thread until one of the MaxThreadCount slots frees.
        threadControlSemaphore.WaitOne();
        lock (this)//wbm may become null if the filtering is cancled
        {
          // On a cancel the strip is dropped, but it is still signalled and its slot released.
          if (wbm == null)
          {
            e.Result = e.Argument;
            scansCountdown.Signal();
            threadControlSemaphore.Release();
            return;
          }
        }

        var args = e.Argument as Tuple<BitmapSource, int, int>;

        // Item1 is the cut-out strip, so bmf holds only that strip's rows. The UI thread places it
        // at row Item2.
        BitmapFrame bmf = WPFUnmanagedImage.ApplyFilter(filter, preFilter, args.Item1);
        if (bmf != null)
        {
          bmf.Freeze();
          startFrame.Freeze();//once we start pulling off part of it, it can't be displayed
          // A frozen bmf can cross to the UI thread, and Background priority keeps input and
          // rendering ahead of these updates. ApplyFilterToGUI signals the countdown.
          _ownerControl.Dispatcher.BeginInvoke((Action)(() => ApplyFilterToGUI(bmf, args.Item2)), DispatcherPriority.Background, null);
        }
        else
        {
          scansCountdown.Signal();//no UI update is queued for a strip that failed
        }

        e.Result = e.Argument;
        // The slot is freed once the update is queued, not after it is drawn.
        threadControlSemaphore.Release();

      }

      private void ApplyInPlaceWorker(object sender, DoWorkEventArgs e)
      {
        threadControlSemaphore.WaitOne();

        lock (this)//wbm may become null if the filtering is cancled
        {
          if (wbm == null)
          {
            e.Result = e.Argument;
            scansCountdown.Signal();
            threadControlSemaphore.Release();
            return;
          }
        }

        var args = e.Argument as Tuple<BitmapSource, int, int>;
        logger.Debug("Starting filter section " + args.Item2);
        // The rectangle spans the full width from row Item2 for Item3 rows. The result keeps
        // full-frame coordinates, which ApplyFilterInPlaceToGUI relies on when it reads rows
        // offset to offset + height.
        BitmapSource bmf = WPFUnmanagedImage.ApplyFilter(filter as IInPlacePartialFilter, args.Item1, new Rectangle(0, args.Item2, startFrame.PixelWidth, args.Item3));
        if (bmf != null)
        {
          bmf.Freeze();
          startFrame.Freeze();//once we start pulling off part of it, it can't be displayed
          // Copies captured by the lambda below.
          int offsetCopy = args.Item2;
          int heightCopy = args.Item3;
          _ownerControl.Dispatcher.BeginInvoke((Action)(() => ApplyFilterInPlaceToGUI(bmf, offsetCopy, heightCopy)), DispatcherPriority.Background, null);
        }
        else
        {
          // A failed strip queues no UI update, so it signals here.
          scansCountdown.Signal();
        }

        e.Result = e.Argument;
        threadControlSemaphore.Release();
      }
      /// <summary>
      /// Runs on the UI thread. With a selection it redraws the whole canvas from the accumulated
      /// strips; without one it copies only the strip's rows into wbm.
      /// </summary>
      private void ApplyFilterToGUI(BitmapFrame bmf, int offsetForMe)
      {
        logger.Debug("Applying filter section to gui " + offsetForMe);

        try
        {
          if (selTool != null)
          {
            if (writeableBitmapForGUIUpdates == null)
            {
              // Starts as a copy of the unfiltered selection frame, so rows not yet filtered show
              // their original pixels.
              writeableBitmapForGUIUpdates = new WriteableBitmap(startFrame);
            }
            writeableBitmapForGUIUpdates.Lock();
            // Writes the strip at row offsetForMe. With a stride of 4000 bytes and offset 190, the
            // target is 760000 bytes into the buffer.
            bmf.CopyPixels(new Int32Rect(0, 0, bmf.PixelWidth, bmf.PixelHeight), writeableBitmapForGUIUpdates.BackBuffer + writeableBitmapForGUIUpdates.BackBufferStride * offsetForMe, writeableBitmapForGUIUpdates.BackBufferStride * bmf.PixelHeight, writeableBitmapForGUIUpdates.BackBufferStride);
            writeableBitmapForGUIUpdates.Unlock();

            //Create the new image
            Vector dpi = FineUndoRedoManager.GetDPI();
            // Sized from topFrame's Width and Height, which are DIP values cast to int, at the DPI
            // from FineUndoRedoManager.
            RenderTargetBitmap newRtb = new RenderTargetBitmap((int)topFrame.Width, (int)topFrame.Height, dpi.X, dpi.Y, PixelFormats.Pbgra32);
            DrawingVisual dv = new DrawingVisual();
            using (DrawingContext dc = dv.RenderOpen())
            {
              // The filtered selection pixels are drawn first, at the selection's bounds.
              dc.DrawImage(writeableBitmapForGUIUpdates, selTool.SelBounds);

              // FlipSelection runs twice so the tool ends as it began. Between the calls, its
              // SelectionMask limits where topFrame is painted over the filtered pixels.
              selTool.FlipSelection();
              dc.PushOpacityMask(selTool.SelectionMask);
              dc.DrawImage(topFrame, new Rect(new Point(), new Size(topFrame.Width, topFrame.Height)));
              dc.Pop();
              selTool.FlipSelection();
            }
            newRtb.Render(dv);

            // Checked under the lock because a cancel may have nulled wbm since the strip was
            // queued.
            lock (this)
            {
              if (wbm == null)
                return;
              try
              {
                wbm.Lock();
                // The whole composite replaces wbm, so the dirty rect covers the full bitmap.
                newRtb.CopyPixels(new Int32Rect(0, 0, wbm.PixelWidth, wbm.PixelHeight), wbm.BackBuffer, wbm.BackBufferStride * wbm.PixelHeight, wbm.BackBufferStride);
                wbm.AddDirtyRect(new Int32Rect(0, 0, wbm.PixelWidth, wbm.PixelHeight));
              }
              finally
              {
                wbm.Unlock();
              }
            }
          }
          else
          {
            lock (this)
            {
              // On a cancel this returns, but the finally below still signals. UpdateCount is then
              // not published for this strip.
              if (wbm == null)
                return;
              try
              {
                wbm.Lock();
                // The strip's rows go straight to their place, and only that band is marked dirty.
                bmf.CopyPixels(new Int32Rect(0, 0, bmf.PixelWidth, bmf.PixelHeight), wbm.BackBuffer + offsetForMe * wbm.BackBufferStride, wbm.BackBufferStride * bmf.PixelHeight, wbm.BackBufferStride);
                wbm.AddDirtyRect(new Int32Rect(0, offsetForMe, bmf.PixelWidth, bmf.PixelHeight));
              }
              finally
              {
                wbm.Unlock();
              }
            }
          }
        }
        catch (Exception exp)
        {
          logger.Error("Problem applying filter", exp);
          StatusMessage.Publish(StatusMessage.eMessageType.ShowError, exp.Message);
        }
        finally
        {
          // Signalled on every path, the early returns after cancel included, or RunScans waits for ever.
          scansCountdown.Signal();
        }
        // Skipped after the cancel returns. It still runs after an error caught above.
        StatusMessage.PublishUpdate(StatusMessage.eMessageType.UpdateCount, 1);
      }
      /// <summary>
      /// Works like ApplyFilterToGUI, but bmf is the full frame, so the source rectangle selects
      /// rows offsetForMe to offsetForMe + heightForMe.
      /// </summary>
      private void ApplyFilterInPlaceToGUI(BitmapSource bmf, int offsetForMe, int heightForMe)
      {
        try
        {
          if (selTool != null)
          {
            if (writeableBitmapForGUIUpdates == null)
            {
              writeableBitmapForGUIUpdates = new WriteableBitmap(startFrame);
            }
            writeableBitmapForGUIUpdates.Lock();
            // Reads the strip's rows from the full-frame bmf and writes them at the same row in
            // the selection buffer.
            bmf.CopyPixels(new Int32Rect(0, offsetForMe, bmf.PixelWidth, heightForMe), writeableBitmapForGUIUpdates.BackBuffer + writeableBitmapForGUIUpdates.BackBufferStride * offsetForMe, writeableBitmapForGUIUpdates.BackBufferStride * bmf.PixelHeight, writeableBitmapForGUIUpdates.BackBufferStride);
            writeableBitmapForGUIUpdates.Unlock();

            //Create the new image
            Vector dpi = FineUndoRedoManager.GetDPI();
            RenderTargetBitmap newRtb = new RenderTargetBitmap((int)topFrame.Width, (int)topFrame.Height, dpi.X, dpi.Y, PixelFormats.Pbgra32);
            DrawingVisual dv = new DrawingVisual();
            using (DrawingContext dc = dv.RenderOpen())
            {
              dc.DrawImage(writeableBitmapForGUIUpdates, selTool.SelBounds);

              selTool.FlipSelection();
              dc.PushOpacityMask(selTool.SelectionMask);
              dc.DrawImage(topFrame, new Rect(new Point(), new Size(topFrame.Width, topFrame.Height)));
              dc.Pop();
              selTool.FlipSelection();
            }
            newRtb.Render(dv);

            lock (this)
            {
              if (wbm == null)
                return;
              try
              {
                wbm.Lock();
                newRtb.CopyPixels(new Int32Rect(0, 0, wbm.PixelWidth, wbm.PixelHeight), wbm.BackBuffer, wbm.BackBufferStride * wbm.PixelHeight, wbm.BackBufferStride);
                wbm.AddDirtyRect(new Int32Rect(0, 0, wbm.PixelWidth, wbm.PixelHeight));
              }
              finally
              {
                wbm.Unlock();
              }
            }
          }
          else
          {
            lock (this)
            {
              if (wbm == null)
                return;
              try
              {
                wbm.Lock();
                bmf.CopyPixels(new Int32Rect(0, offsetForMe, bmf.PixelWidth, heightForMe), wbm.BackBuffer + offsetForMe * wbm.BackBufferStride, wbm.BackBufferStride * heightForMe, wbm.BackBufferStride);
                // Only the heightForMe rows starting at the strip's offset are marked dirty.
                wbm.AddDirtyRect(new Int32Rect(0, offsetForMe, wbm.PixelWidth, heightForMe));
              }
              finally
              {
                wbm.Unlock();
              }
            }
          }
        }
        catch (Exception exp)
        {
          logger.Error("Problem applying filter", exp);
          StatusMessage.Publish(StatusMessage.eMessageType.ShowError, exp.Message);
        }
        finally
        {
          // Signalled on every path, the early returns after cancel included, or RunScans waits for ever.
          scansCountdown.Signal();
        }
        StatusMessage.PublishUpdate(StatusMessage.eMessageType.UpdateCount, 1);
      }

      /// <summary>
      /// Handles RunTransformMessage. It opens the live preview, starts a run and shows a modal
      /// dialog, then reports the outcome by publishing the same LiveTransformMessage with IsDone
      /// set. Each of the three kinds of filter takes its own path.
      /// </summary>
      internal void DoRunFilter()
      {
        try
        {
          // An add-in with a property configuration is edited in a modal PropertyContainerWindow
          // while the preview runs. This branch aborts nothing on cancel.
          var props = GetProps();
          if (props != null)
          {
            var message = new LiveTransformMessage();
            // This first publish, with IsDone unset, asks subscribers to fill in the frames and
            // the canvas bitmap.
            DrawingToolsManager.Instance.EventAggregator.Publish(message);
            Init(message);
            PushRequest();
            PropertyContainerWindow paw = new PropertyContainerWindow(props, true);
            paw.ShowDialog();

            // The property window's DialogResult, which is null if it closed without one.
            message.IsDone = paw.DialogResult;
            DrawingToolsManager.Instance.EventAggregator.Publish(message);

          }
          else if(_filterLoaderManager.HasFilter(ChosenFilter))
          {
            // An add-in with its own form is configured first, and the preview starts only if that
            // dialog returns true.
            IPaintFilterAddin pfa = _filterLoaderManager.GetForm(ChosenFilter);
            var message = new LiveTransformMessage();
            DrawingToolsManager.Instance.EventAggregator.Publish(message);
            // The rect spans the top frame's full size in DIPs.
            bool? result = pfa.RunDialog(message.TopFrame, new Rect(0, 0, message.TopFrame.Width, message.TopFrame.Height));
            if (result.Value)
            {
              Init(message);
              PushRequest();

              SimpleFilterCancel sfc = new SimpleFilterCancel();
              result = sfc.ShowDialog();
            }
            // IsDone carries the form's result if the form was not accepted, and the cancel
            // dialog's result otherwise.
            message.IsDone = result;
            DrawingToolsManager.Instance.EventAggregator.Publish(message);


            // On cancel the running request is aborted and both slots are cleared. With
            // _runningReq null, the next PushRequest sets the event and RequestLoop resumes.
            lock (syncme)
            {
              if (!result.HasValue || !result.Value)
              {
                if (_runningReq != null && _runningReq.IsBusy)
                {
                  _runningReq.Abort();
                  _runningReq.Dispose();
                  _runningReq = null;
                  _waitingReq = null;
                }
              }
            }

          }
          else
          {
            // Built-in filters run at once, and SimpleFilterCancel is their only dialog.
            var message = new LiveTransformMessage();
            DrawingToolsManager.Instance.EventAggregator.Publish(message);
            Init(message);
            PushRequest();

            SimpleFilterCancel sfc = new SimpleFilterCancel();
            var result = sfc.ShowDialog();
            message.IsDone = result;
            DrawingToolsManager.Instance.EventAggregator.Publish(message);

            lock (syncme)
            {
              if (!result.HasValue || !result.Value)
              {
                if (_runningReq != null && _runningReq.IsBusy)
                {
                  _runningReq.Abort();
                  _runningReq.Dispose();
                  _runningReq = null;
                  _waitingReq = null;
                }
              }
            }
          }
        }
        catch (Exception exp)
        {
          logger.Error("Problem running filter", exp);
        }
        // Every path ends here. The null wbm stops the remaining strips and GUI updates from
        // writing to the bitmap.
        lock (this)
        {
          if (wbm != null)
          {
            wbm.Freeze();//allow DirtyRects
            wbm = null;
          }
        }
      }
      /// <summary>
      /// Fills msg for the chosen filter, trying add-in filters through the loader before the
      /// built-in names. An unknown name sets nothing.
      /// </summary>
      private void CurrentFilterAsMessage(TransformMessage msg)
      {

        if (_filterLoaderManager.GetFilterAsMessage(ChosenFilter, msg))
        {
          return;
        }
        switch (ChosenFilter)
        {
          case "Gray Scale":
            msg.Properties["Filter"] = Grayscale.CommonAlgorithms.BT709;
            break;
          case "Sepia":
            msg.Properties["Filter"] = new Sepia();
            break;
          case "Invert":
            msg.Properties["Filter"] = new Invert();
            break;
          case "Rotate Channel":
            msg.Properties["Filter"] = new RotateChannels();
            break;
          case "Saturation Adjusting":
            // Adjusts saturation by 0.15.
            msg.Properties["Filter"] = new SaturationCorrection(.15f);
            break;
          case "Brightness Adjusting":
            msg.Properties["Filter"] = new BrightnessCorrection();
            break;
          case "Contrast Adjusting":
            msg.Properties["Filter"] = new ContrastCorrection();
            break;
          case "HSL":
            // Hue bounds of 330 and 30, with saturation and luminance ranges of 0 to 1.
            msg.Properties["Filter"] = new HSLFiltering(new AForge.IntRange(330, 30), new AForge.Range(0f, 1), new AForge.Range(0f, 1));
            break;
          case "YCbCr Linear":
            YCbCrLinear linear = new YCbCrLinear();
            linear.InCb = new AForge.Range(-0.3f, 0.3f);
            msg.Properties["Filter"] = linear;
            break;
          case "YCbCr":
            msg.Properties["Filter"] = new YCbCrFiltering(new AForge.Range(0.2f, 0.9f), new AForge.Range(-0.3f, 0.3f), new AForge.Range(-0.3f, 0.3f));
            break;
          case "Threshold":
            // These filters take grayscale input in AForge, so an RMY grayscale conversion is set
            // as the PreFilter passed to ApplyFilter.
            msg.Properties["PreFilter"] = Grayscale.CommonAlgorithms.RMY;
            msg.Properties["Filter"] = new Threshold();
            break;
          case "Floyd":
            msg.Properties["PreFilter"] = Grayscale.CommonAlgorithms.RMY;
            msg.Properties["Filter"] = new FloydSteinbergDithering();
            break;
          case "Ordered Dithering":
            msg.Properties["PreFilter"] = Grayscale.CommonAlgorithms.RMY;
            msg.Properties["Filter"] = new OrderedDithering();
            break;
          case "Convolution":
            // A 5x5 kernel whose weights sum to 74 (9 + 17 + 22 + 17 + 9). AForge's Convolution
            // divides by the kernel sum by default, which gives a centre-weighted average.
            msg.Properties["Filter"] = new Convolution(new int[,]
              {{1,2,3,2,1},
              {2,4,5,4,2},
              {3,5,6,5,3},
              {2,4,5,4,2},
              {1,2,3,2,1}});
            break;
          case "Sharpen":
            msg.Properties["Filter"] = new Sharpen();
            break;
          case "Difference Edges":
            msg.Properties["PreFilter"] = Grayscale.CommonAlgorithms.RMY;
            msg.Properties["Filter"] = new DifferenceEdgeDetector();
            break;
          case "Homogenity Edges":
            msg.Properties["PreFilter"] = Grayscale.CommonAlgorithms.RMY;
            msg.Properties["Filter"] = new HomogenityEdgeDetector();
            break;
          case "Sobel Edges":
            msg.Properties["PreFilter"] = Grayscale.CommonAlgorithms.RMY;
            msg.Properties["Filter"] = new SobelEdgeDetector();
            break;
          case "Jitter":
            msg.Properties["Filter"] = new Jitter();
            break;
          case "Texture":
            msg.Properties["Filter"] = new Texturer(new AForge.Imaging.Textures.TextileTexture(), 1, .8);
            break;
          case "Posterization":
            msg.Properties["Filter"] = new SimplePosterization();
            break;
          case "Water Wave":
            WaterWave ww = new WaterWave();
            ww.HorizontalWavesCount = 10;
            ww.HorizontalWavesAmplitude = 5;
            ww.VerticalWavesCount = 3;
            ww.VerticalWavesAmplitude = 15;
            msg.Properties["Filter"] = ww;
            break;
        }

      }

      /// <summary>
      /// Opens the configuration without running a preview. Add-ins with property configurations
      /// get a non-modal window after Init(null), so any reruns their updates trigger find no
      /// frames and return in RunFilter. Add-ins with a form run it against the top frame.
      /// </summary>
      internal void ConfigureFilter()
      {
        var props = GetProps();
        if (props != null)
        {
          Init(null);
          PropertyContainerWindow paw = new PropertyContainerWindow(props, false);
          // Show returns at once and leaves the window open.
          paw.Show();
        }
        else if (_filterLoaderManager.HasFilter(ChosenFilter))
        {
          IPaintFilterAddin pfa = _filterLoaderManager.GetForm(ChosenFilter);
          var message = new LiveTransformMessage();
          DrawingToolsManager.Instance.EventAggregator.Publish(message);
          pfa.RunDialog(message.TopFrame, new Rect(0, 0, message.TopFrame.Width, message.TopFrame.Height));
          // Configuring does not run the filter, so the preview opened above is closed unchanged.
          message.IsDone = false;
          DrawingToolsManager.Instance.EventAggregator.Publish(message);
        }
      }

      internal void GetCurrentFilterParam(TransformMessage message)
      {
        LiveTransformMessage ltm = new LiveTransformMessage();
        // Set before publishing so subscribers see it while filling in the message.
        ltm.DontApplyToCanvas = true;
        DrawingToolsManager.Instance.EventAggregator.Publish(ltm);

        var props = GetProps();
        if (props == null && FilterLoaderManager.HasFilter(ChosenFilter))
        {
          IPaintFilterAddin pfa = FilterLoaderManager.GetForm(ChosenFilter);
          bool? result = pfa.RunDialog(ltm.TopFrame, new Rect(0, 0, ltm.TopFrame.Width, ltm.TopFrame.Height));
          // Cancelling the add-in's dialog runs nothing; message.WBM stays null, as on cancel below.
          if (result == false) return;
        }

        Init(ltm);
        PushRequest();

        SimpleFilterCancel sfc = new SimpleFilterCancel();
        // Modal, and the scan runs on background threads in the meantime.
        var result2 = sfc.ShowDialog();

        // Only an explicit true returns the bitmap. Closing without a result counts as a cancel.
        if (result2.HasValue && result2.Value)
        {
          message.WBM = ltm.WBM;
        }
        else
        {
          message.WBM = null;
        }

        // The same abort as in DoRunFilter, except that wbm is left set here.
        lock (syncme)
        {
          if (!result2.HasValue || !result2.Value)
          {
            if (_runningReq != null && _runningReq.IsBusy)
            {
              _runningReq.Abort();
              _runningReq.Dispose();
              _runningReq = null;
              _waitingReq = null;
            }
          }
        }
      }
    }
  }
