/*
 * Runs a paint editor window in which mouse input on the canvas is handed to one tool object
 * (`IState`), and `SelectState` rebuilds that object from the checked radio button. Every tool and
 * every menu command shares one `UndoBuffer`. After an edit, `InvokeMemoryImageChanged` hides the
 * overlay shapes, renders the canvas as a PNG into the shared `imageStream` and passes that stream
 * to subscribers. Loading an image copies it into `imageStream`, then calls
 * `ResetImageEnvironment`, which clears undo history, resets element transforms, rebuilds the
 * preview bitmap and recreates the tool, in that order. Separate handlers on the canvas border pan
 * and zoom the view through transforms on `cB`, and the window hides instead of closing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using Microsoft.Win32;
using GraphicsUtilities.UI;
using WpfPaintUtils.PaintCommands;
using WpfPaintUtils.States;
using DoubleUpDown = Xceed.Wpf.Toolkit.DoubleUpDown;

namespace WpfPaintUtils.Windows
{
    /// <summary>
    /// Interaction logic for PaintWindow.xaml
    /// </summary>
    public partial class PaintWindow
    {
        /// <summary>
        /// Null until Save As succeeds; after that, Save writes straight to this path without
        /// showing a dialog.
        /// </summary>
        private Uri saveUri;
        /// <summary>
        /// The single stream that `LoadImage` copies into and `InvokeMemoryImageChanged` overwrites
        /// with each PNG snapshot; subscribers always receive this same instance, so a held
        /// reference sees later snapshots.
        /// </summary>
        private MemoryStream imageStream = new MemoryStream();
        private DispatcherTimer timer = new DispatcherTimer();

        /// <summary>Memory stream of the image on the canvas.</summary>
        public MemoryStream ImageStream { get { return imageStream; } }

        /// <summary>Event is invoked if the memory stream is changed.</summary>
        public event Action<MemoryStream> OnMemoryImageChanged;

        /// <summary>
        /// Shared by every tool state and menu command in this window; `ResetImageEnvironment`
        /// clears it whenever a new image is loaded.
        /// </summary>
        private UndoBuffer undoBuffer = new UndoBuffer();

        /// <summary>
        /// Overlay elements on the canvas: `ResetImageEnvironment` skips them when resetting
        /// transforms, and `HideCanvasHelpers` hides them so they never appear in saved or
        /// published snapshots.
        /// </summary>
        private List<UIElement> helperShapes = new List<UIElement>();

        /// <summary>
        /// Added to the canvas and to `helperShapes` once, in `Initialize`; it is shown only while
        /// the rotate tool is selected.
        /// </summary>
        private Polygon rotationCenter = new Polygon();

        public PaintWindow()
        {
            // Must run before `Initialize`, which uses the named XAML elements that it creates.
            InitializeComponent();
            Initialize();
        }

        /// <summary>Initializes the PaintWindow.</summary>
        private void Initialize()
        {
            // The 0.5 border set here is the same thickness that `ShowCanvasHelpers` writes back
            // to the first `Border` on the canvas after `HideCanvasHelpers` has set it to 0 for a
            // snapshot.
            drawingImage.Name = "DrawingImage";
            imageBorder.Child = drawingImage;
            imageBorder.BorderThickness = new Thickness(0.5);
            imageBorder.BorderBrush = Brushes.Green;

            // Child order matters: `canvasBorder_MouseWheel` casts `Children[0]` to
            // `ScaleTransform`, while panning looks up the `TranslateTransform` by type, so
            // inserting anything before the scale breaks zooming.
            TransformGroup transG = new TransformGroup();
            ScaleTransform scaleT = new ScaleTransform();
            transG.Children.Add(scaleT);
            TranslateTransform transT = new TranslateTransform();
            transG.Children.Add(transT);

            cB.RenderTransform = transG;

            //Init rotation center
            rotationCenter.Visibility = Visibility.Hidden;
            // Stops the marker from taking mouse input over the area it covers.
            rotationCenter.IsHitTestVisible = false;
            canvas.Children.Add(rotationCenter);
            helperShapes.Add(rotationCenter);
        }

        /// <summary>
        /// Null until `SelectState` first runs, which is why every canvas handler checks it before
        /// forwarding.
        /// </summary>
        private IState currentState;

        #region Painting Functions
        /// <summary>Forwards the mouse down event 
        /// to the current state.</summary>
        private void canvas_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Middle-button presses are kept from the tool because the middle button pans the view
            // in `canvasBorder_MouseDown`.
            if (currentState != null && e.MiddleButton != MouseButtonState.Pressed)
                currentState.HandleMouseDownEvent(e);
        }

        /// <summary>Forwards the mouse move event 
        /// to the current state.</summary>
        private void canvas_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (currentState != null)
                currentState.HandleMouseMoveEvent(e);

            // With dynamic repaint on, every mouse move renders and publishes a fresh PNG
            // snapshot.
            if (dynamicRepaint.IsChecked)
            {
                InvokeMemoryImageChanged();
            }
        }

        /// <summary>Forwards the mouse up event 
        /// to the current state.</summary>
        private void Canvas_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (currentState != null)
                currentState.HandleMouseUpEvent(e);

            // The rotate tool is skipped here; its result is published when Return ends the
            // rotation in `rotation_PreviewKeyDown`.
            if (!(currentState is States.RotateState))
                InvokeMemoryImageChanged();
        }
       
        /// <summary>Forwards the mouse leave event 
        /// to the current state.</summary>
        private void canvas_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (currentState != null)
                currentState.HandleMouseLeaveEvent(e);
        }
        #endregion

        #region Image Loading
        /// <summary>Loads an image from a specific stream.</summary>
        /// <param name="s">Stream to the image.</param>
        public void LoadImage(Stream s)
        {
            // Both positions are rewound so the copy reads `s` from its start and writes over
            // `imageStream` from its start; when `s` is `imageStream` itself (for example via
            // `ImageStream`), the copy is skipped and the stream is simply reread.
            imageStream.Position = 0;
            s.Position = 0;
            if (s != imageStream)
                s.CopyTo(imageStream);

            // A new image makes the old undo history, element transforms and preview size
            // meaningless, so the environment is reset right after the display is updated.
            UIUtils.UpdateImage(canvas, drawingImage, imageStream);

            ResetImageEnvironment();
        }

        /// <summary>Loads an image from an url.</summary>
        /// <param name="fileUri">Url to the image.</param>
        public void LoadImage(Uri fileUri)
        {
            // `LocalPath` turns a file URI into a path; the file can be closed as soon as
            // `LoadImage` returns because its bytes now live in `imageStream`.
            using (FileStream fs = File.OpenRead(fileUri.LocalPath))
                LoadImage(fs);
        }
        #endregion

        #region Paint Options
        private void brushColor_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color> e)
        {
            // Passes null because `PaintOptionsChanged` never reads its event argument.
            PaintOptionsChanged(sender, null);
        }

        private void PaintOptionsChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Only draw states take live option changes; an empty brush size box is sent as 0.
            if (currentState is States.IDrawState)
                ((States.IDrawState)currentState).PaintOptionsChanged(brushSize.Value ?? 0, brushColor.SelectedColor);
        }
        #endregion

        #region Events and Handles
        /// <summary>Invokes the memory image changed event.</summary>
        public void InvokeMemoryImageChanged()
        {
            // With no subscribers, no snapshot is made at all and `imageStream` keeps its previous
            // content.
            if (OnMemoryImageChanged != null)
            {
           
                // Overlays are hidden so the PNG has only the image; the third argument is 5 when
                // the quality box is checked and 1 otherwise, and the helpers are shown again
                // after the event.
                HideCanvasHelpers();
                if(imageQualityBox.IsChecked)
                    UIUtils.CreatePNGSnapShot(canvas, imageStream, 5);
                else
                    UIUtils.CreatePNGSnapShot(canvas, imageStream, 1);
                OnMemoryImageChanged(imageStream);
                ShowCanvasHelpers();
            }
        }
        #endregion

        #region Canvas Management
        /// <summary>Changes the state of the program depending
        /// on the current type of operation.
        /// May only be called after the EditorView is loaded.<para />
        /// Renews every state in every call.</summary>
        private void CommandStateChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes and radio clicks (`radio_Click`) both end up in `SelectState`.
            SelectState();
        }

        private void SelectState()
        {

            // The outgoing state gets to run its cleanup before it is replaced.
            if (currentState != null)
                currentState.CleanUpState();
            //Setup GUI

            rotationCenter.Visibility = Visibility.Hidden;

            // All option controls start collapsed, and each branch below makes visible only the
            // ones its tool uses.
            rotation.Visibility = Visibility.Collapsed;
            rotateLabel.Visibility = Visibility.Collapsed;
            tolerance.Visibility = Visibility.Collapsed;
            toleranceLabel.Visibility = Visibility.Collapsed;
            brushSize.Visibility = Visibility.Collapsed;
            brushLabel.Visibility = Visibility.Collapsed;
            brushColor.Visibility = Visibility.Collapsed;
            brushColorLabel.Visibility = Visibility.Collapsed;

            // `IsChecked` is `bool?`, so `== true` treats an indeterminate radio as unchecked; a
            // fresh state object is built on every call, so nothing in progress carries over from
            // the previous tool.
            if (rDraw.IsChecked == true)
            {
                // Brush size and colour are read from the controls at creation; later changes
                // reach the state through `PaintOptionsChanged`.
                currentState = new States.DrawPixelsState(this.undoBuffer, drawingImage, brushSize.Value ?? 0, brushColor.SelectedColor);
                brushSize.Visibility = Visibility.Visible;
                brushLabel.Visibility = Visibility.Visible;
                brushColor.Visibility = Visibility.Visible;
                brushColorLabel.Visibility = Visibility.Visible;
            }
            else if (rLineDraw.IsChecked == true)
            {
                currentState = new States.DrawLineState(this.undoBuffer, drawingImage, previewImage, brushSize.Value ?? 0, brushColor.SelectedColor);
                brushSize.Visibility = Visibility.Visible;
                brushLabel.Visibility = Visibility.Visible;
                brushColor.Visibility = Visibility.Visible;
                brushColorLabel.Visibility = Visibility.Visible;
            }
            else if (rFill.IsChecked == true)
            {                
                currentState = new States.FillState(this.undoBuffer, drawingImage, brushColor.SelectedColor);
                // The tolerance box is bound two-way to the new `FillState`'s `Tolerance`, and is
                // rebound on every call because each call creates a new instance;
                // `PropertyChanged` pushes each edit immediately instead of on focus loss.
                Binding toleranceBinding = new Binding("Tolerance") { Source = currentState, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged, Mode = BindingMode.TwoWay };
                tolerance.SetBinding(DoubleUpDown.ValueProperty, toleranceBinding);

                tolerance.Visibility = Visibility.Visible;
                toleranceLabel.Visibility = Visibility.Visible;
                brushColor.Visibility = Visibility.Visible;
                brushColorLabel.Visibility = Visibility.Visible;
            }
            else if (rRotate.IsChecked == true)
            {
                // The rotation marker is shown only in this branch; every `SelectState` call hides
                // it above.
                rotationCenter.Visibility = Visibility.Visible;
                currentState = new States.RotateState(this.undoBuffer, canvas, helperShapes, this);
                // Binds the rotation box to this new `RotateState`'s `RotationAngle` in both
                // directions, so edits in either one update the other.
                Binding valueBinding = new Binding("RotationAngle") { Source = currentState, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged, Mode = BindingMode.TwoWay };
                rotation.SetBinding(DoubleUpDown.ValueProperty, valueBinding);

                rotation.Visibility = Visibility.Visible;
                rotateLabel.Visibility = Visibility.Visible;
            }
            else if (rTranslate.IsChecked == true)
            {
                // The translate tool has no option controls, so all of them stay collapsed.
                currentState = new States.TranslateState(this.undoBuffer, canvas, helperShapes);
            }
        }

        /// <summary>
        /// True only between a middle-button press and the release on the canvas border; `panStart`
        /// holds the last pointer position in `canvasBorder` coordinates.
        /// </summary>
        private bool canvasPanning;
        private Point panStart;
        private void canvasBorder_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only the middle button starts a pan, which is the button `canvas_MouseDown` keeps
            // from the tools.
            if (e.MiddleButton != MouseButtonState.Pressed) return;
            // Capturing the mouse keeps move and up events arriving even when the pointer leaves
            // `cB` during the drag.
            cB.CaptureMouse();
            canvasPanning = true;
            panStart = e.GetPosition(canvasBorder);
        }

        private void canvasBorder_MouseMove(object sender, MouseEventArgs e)
        {
            if (!cB.IsMouseCaptured || !canvasPanning) return;
            // `panStart` is moved forward after each move, so each step adds only the new delta; a
            // move from (100,50) to (110,45) shifts the view by (10,-5).
            TranslateTransform translate = (TranslateTransform)((TransformGroup)cB.RenderTransform).Children.First(tr => tr is TranslateTransform);
            Vector moveVector = e.GetPosition(canvasBorder) - panStart;
            translate.X += moveVector.X;
            translate.Y += moveVector.Y;
            panStart = e.GetPosition(canvasBorder);
        }

        private void canvasBorder_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Without this guard, an ordinary button release would also release a capture this
            // handler never took.
            if (!canvasPanning) return;
            cB.ReleaseMouseCapture();
            canvasPanning = false;
        }

        private void canvasBorder_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            TransformGroup transG = (TransformGroup)cB.RenderTransform;

            // Index 0 is the scale added first in `Initialize`; each wheel event changes both axes
            // by 0.2 whatever the delta's size, so 1.0 becomes 1.2 on one notch up.
            ScaleTransform scaleT = (ScaleTransform)transG.Children[0];

            double value = e.Delta > 0 ? 0.2 : -0.2;
            scaleT.ScaleX += value;
            scaleT.ScaleY += value;
        }
        #endregion

        #region Menu Events
        private void UndoExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // After undoing, a new snapshot lets subscribers see the restored image.
            undoBuffer.UndoCommand();
            InvokeMemoryImageChanged();
        }
        private void UndoCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // WPF queries this to enable the Undo command, so it is disabled while the buffer has
            // nothing to undo.
            e.CanExecute = undoBuffer.HasUndoCommands;
        }

        private void RedoExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            undoBuffer.RedoCommand();
            InvokeMemoryImageChanged();
        }
        private void RedoCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = undoBuffer.HasRedoCommands;
        }

        private void SaveExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The first Save has no path yet and falls through to Save As.
            if (saveUri != null)
            {
                // `FileMode.Create` overwrites an existing file; this runs the same hide, render,
                // show sequence as `InvokeMemoryImageChanged`, but writes to the file and leaves
                // `imageStream` unchanged.
                using (FileStream fs = File.Open(saveUri.LocalPath, FileMode.Create))
                {

                    HideCanvasHelpers();
                    if(imageQualityBox.IsChecked)
                        UIUtils.CreatePNGSnapShot(canvas, fs, 5);
                    else
                        UIUtils.CreatePNGSnapShot(canvas, fs, 1);
                    ShowCanvasHelpers();
                }

                MessageBox.Show("File Saved!", "Saved", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
                SaveAsExecuted(sender, e);
        }
        private void SaveAsExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            // Only PNG is offered because the snapshot is always written as PNG.
            dlg.Filter = "Png Files (*.png)|*.png";
            if (dlg.ShowDialog() == true)
            {
                using (FileStream fs = File.Open(dlg.FileName, FileMode.Create))
                {
                    HideCanvasHelpers();

                    if (imageQualityBox.IsChecked)
                        UIUtils.CreatePNGSnapShot(canvas, fs, 5);
                    else
                        UIUtils.CreatePNGSnapShot(canvas, fs, 1);

                    ShowCanvasHelpers();
                }
                
                // The path is stored only after a successful write, so later Save calls overwrite
                // this same file.
                saveUri = new Uri(dlg.FileName);
                
                MessageBox.Show("File Created!", "Saved", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }


        #region Image Creation & Editing
        /// <summary>Resets the whole Editor View.
        /// Clears the undo buffer, resets the transformation
        /// and repaints the editorImage.
        /// Any method that changes the EditorImage should
        /// call this method afterwards.</summary>
        internal void ResetImageEnvironment()
        {
            // Loaded or new images start with an empty history, so undo can't step back into a
            // differently sized image.
            undoBuffer.Clear();

            // Each non-helper child gets a fresh group of two identity `MatrixTransform`s, which
            // discards any earlier rotation or translation.
            foreach (UIElement uiElement in canvas.Children)
            {
                if (helperShapes.Contains(uiElement)) continue;

                TransformGroup transG = new TransformGroup();
                transG.Children.Add(new MatrixTransform());
                transG.Children.Add(new MatrixTransform());
                uiElement.RenderTransform = transG;
            }

            // Order matters: the preview must match the new image size before `SelectState` builds
            // a tool that is given `previewImage`.
            CreatePreviewBitmap();

            SelectState();        
        }

        /// <summary>Creates the preview image's source bitmap.
        /// Call this if you create a new image to dimensions of the displayImage!</summary>
        public void CreatePreviewBitmap()
        {
            // The preview copies the drawing's pixel size and DPI; an 800×600 image at 96 dpi
            // gives a blank 800×600 `Bgra32` preview at 96 dpi.
            WriteableBitmap oldBitmap = drawingImage.Source as WriteableBitmap;

            previewImage.Source = new WriteableBitmap(
                oldBitmap.PixelWidth, oldBitmap.PixelHeight,
                oldBitmap.DpiX, oldBitmap.DpiY,
                PixelFormats.Bgra32, null);
        }
        #endregion


        /// <summary>Makes the helpers shapes on the canvas visible</summary>
        internal void ShowCanvasHelpers()
        {
            // Only the rotation marker is shown again, and only with the rotate tool, which
            // matches `SelectState` hiding it for every other tool.
            if (currentState is States.RotateState)
                rotationCenter.Visibility = Visibility.Visible;
            
            // Layout is updated at once so the visuals are current before the next render or
            // input.
            canvas.Children.OfType<Border>().First().BorderThickness = new Thickness(0.5);
            canvas.UpdateLayout();
            
        }

        /// <summary>Makes the helpers shapes on the canvas invisible</summary>
        internal void HideCanvasHelpers()
        {
            // The border goes to 0 and every helper is hidden; `UpdateLayout` applies this before
            // the caller renders its snapshot.
            canvas.Children.OfType<Border>().First().BorderThickness = new Thickness(0.0);
            foreach (UIElement uiElement in helperShapes)
                uiElement.Visibility = Visibility.Hidden;
            canvas.UpdateLayout();
        }


        /// <summary>Gets called when a setting in the tool menu is fired.</summary>
        private void outScaleBox_Checked(object sender, RoutedEventArgs e)
        {
            // Changing a tool-menu setting such as quality re-renders at once so subscribers get
            // an image that reflects it.
            InvokeMemoryImageChanged();
        }

        private void window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing is cancelled and the window hidden, so it keeps its image, undo history and
            // subscribers and can be shown again.
            e.Cancel = true;
            Hide();
        }

        private void canvas_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Entering and resizing are forwarded to the tool, like the other canvas mouse events.
            if (currentState != null)
                currentState.HandleMouseEnterEvent(e);
        }

        private void canvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (currentState != null)
                currentState.HandleSizeChangedEvent(e);
        }

        private void CreateNewImage(object sender, ExecutedRoutedEventArgs e)
        {
            // The resize dialog is reused for a new image: both resize options are preset to
            // checked and hidden, as is Abort, so the user only enters a size.
            ResizeWindow resizeWnd = new ResizeWindow(this);
            // Centres the dialog over this window; with `Left` 100, width 800 and dialog width
            // 300, the result is 100 + (400 − 150) = 350.
            resizeWnd.Left = Left + (this.Width / 2.0 - resizeWnd.Width / 2.0);
            resizeWnd.Top = Top + (this.Height / 2.0 - resizeWnd.Height / 2.0);
            resizeWnd.resizeCanvas.IsChecked = true;
            resizeWnd.resizeCanvas.Visibility = System.Windows.Visibility.Hidden;
            resizeWnd.resizeImage.Visibility = System.Windows.Visibility.Hidden;
            resizeWnd.resizeImage.IsChecked = true;
            resizeWnd.Title = "Create new Image";
            resizeWnd.AbortButton.Visibility = System.Windows.Visibility.Hidden;
            if (resizeWnd.ShowDialog() == true)
            {
                // Like every menu command here, it is executed first and only then added to the
                // undo buffer.
                CreateNewImageCommand cmd = new CreateNewImageCommand(this, Convert.ToInt32(resizeWnd.width.Text), Convert.ToInt32(resizeWnd.height.Text));
                cmd.Execute();
                undoBuffer.AddCommand(cmd, true);
            }
        }

        private void AnimateExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Follows the same execute-then-record pattern as the other image commands.
            AnimateCommand cmd = new AnimateCommand(this);
            cmd.Execute();
            undoBuffer.AddCommand(cmd, true);
        }

        private void ResizeCanvasExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ResizeWindow resizeWnd = new ResizeWindow(this);
            resizeWnd.Left = Left + (this.Width / 2.0 - resizeWnd.Width / 2.0);
            resizeWnd.Top = Top + (this.Height / 2.0 - resizeWnd.Height / 2.0);
            if (resizeWnd.ShowDialog() == true)
            {
                // An indeterminate checkbox (null) counts as unchecked for both resize options.
                ResizeCommand cmd = new ResizeCommand(
                this, Convert.ToInt32(resizeWnd.width.Text),
                Convert.ToInt32(resizeWnd.height.Text),
                resizeWnd.resizeCanvas.IsChecked ?? false,
                resizeWnd.resizeImage.IsChecked ?? false);
                cmd.Execute();
                undoBuffer.AddCommand(cmd, true);
            }
        }

        private void DuplicateImageExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            DuplicateWindow duplicateWnd = new DuplicateWindow();
            duplicateWnd.Left = Left + (this.Width / 2.0 - duplicateWnd.Width / 2.0);
            duplicateWnd.Top = Top + (this.Height / 2.0 - duplicateWnd.Height / 2.0);
            if (duplicateWnd.ShowDialog() == true)
            {
                // Flip and keep-size options from the dialog go to the command, with null read as
                // false.
                DuplicateCommand cmd = new DuplicateCommand(this, duplicateWnd.CbxFlip.IsChecked ?? false, duplicateWnd.CbxKeepSize.IsChecked ?? false);
                cmd.Execute();
                undoBuffer.AddCommand(cmd, true);
            }
        }

        private void ClearCanvasExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Clearing is the only command that asks for confirmation before it runs and is
            // recorded.
            MessageBoxResult result = MessageBox.Show("Are you sure?", "Clear Image", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
            {
                ClearCommand cmd = new ClearCommand(this);
                cmd.Execute();
                undoBuffer.AddCommand(cmd, true);
            }
        }

        private void radio_Click(object sender, RoutedEventArgs e)
        {
            SelectState();
        }

        private void rotation_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // An emptied box does nothing, which also makes the `(double)` cast below safe.
            if(rotation.Value == null)
                return;
            States.RotateState state = currentState as States.RotateState;
            // The first non-zero angle starts a rotation preview at point (0,0) when none is
            // running; a value of 0 alone does not start one.
            if (state != null && !state.Rotating && ((rotation.Value ?? 0) != 0 || rotation.Value == null))
                state.BeginRotationPreview(new Point(0, 0));
            if (state != null && state.Rotating)
            {
                // When the value changes while the pointer is off the canvas (typed or spun in the
                // box), the rotation is marked paused before the angle is applied.
                if (!canvas.IsMouseOver)
                    state.RotationPaused = true;

                state.Rotate((double)rotation.Value);
            }
        }

        private void rotation_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            States.RotateState state = currentState as States.RotateState;

            // Return commits the rotation and publishes it, and Escape aborts it; afterwards, any
            // key also publishes a snapshot while dynamic repaint is on.
            if (e.Key == Key.Return && state != null && state.Rotating)
            {
                state.EndRotation();
                this.InvokeMemoryImageChanged();
            }
            else if(e.Key == Key.Escape && state != null && state.Rotating)
                state.AbortRotation();

            if (dynamicRepaint.IsChecked)
            {
                InvokeMemoryImageChanged();
            }
        }

        private void LoadImage_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "Image Files (*.bmp, *.jpg, *png)|*.bmp;*.jpg;*.png";
            if (dlg.ShowDialog() == false)
                return;
            // The file is loaded, which resets the environment, and then published to subscribers.
            LoadImage(new Uri(dlg.FileName));
            InvokeMemoryImageChanged();
        }

        private void Canvas_DragEnter(object sender, DragEventArgs e)
        {
            // Only the first dropped file is checked, by lowercased suffix, so "Photo.PNG" is
            // accepted while "scan.tif" is not; data without the "FileName" format leaves the drag
            // effect untouched.
            if (e.Data.GetFormats().Contains("FileName"))
            {
                string[] fileNames = (string[])e.Data.GetData("FileName");

                if (fileNames[0].ToLower().EndsWith("jpg") ||
                    fileNames[0].ToLower().EndsWith("png") ||
                    fileNames[0].ToLower().EndsWith("jpeg") ||
                    fileNames[0].ToLower().EndsWith("tiff") ||
                    fileNames[0].ToLower().EndsWith("bmp") ||
                    fileNames[0].ToLower().EndsWith("gif"))
                {
                    e.Effects = DragDropEffects.Move;
                    return;
                }
                e.Effects = DragDropEffects.None;
            }
        }

        private void Canvas_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetFormats().Contains("FileName"))
            {
                string[] fileNames = (string[])e.Data.GetData("FileName");

                // The extension list repeats the one in `Canvas_DragEnter`, so both must be kept
                // in step; a snapshot is published even when the dropped file is not loaded.
                if (fileNames[0].ToLower().EndsWith("jpg") ||
                    fileNames[0].ToLower().EndsWith("png") ||
                    fileNames[0].ToLower().EndsWith("jpeg") ||
                    fileNames[0].ToLower().EndsWith("tiff") ||
                    fileNames[0].ToLower().EndsWith("bmp") ||
                    fileNames[0].ToLower().EndsWith("gif"))
                    LoadImage(new Uri(fileNames[0]));

                InvokeMemoryImageChanged();
            }
        }
        #endregion
    }
}
