namespace IRWPFUserInterface
{
    using GraphicsUtilities.SlimDXUtils;
    using GraphicsUtilities.UI;
    using InductiveRotation.Bookmarks;
    using InductiveRotation.Cameras;
    using InductiveRotation.PatternRenderers;
    using InductiveRotation.PatternRenderers.AbstractRenderers;
    using InductiveRotation.PatternRenderers.CShader;
    using InductiveRotation.PatternRenderers.Iterative;
    using InductiveRotation.PatternRenderers.Substitution;
    using InductiveRotation.RenderingHelpers;
    using InductiveRotation.TextureHandlers;
    using IRWPFUserInterface.Containers;
    using IRWPFUserInterface.Helpers;
    using IRWPFUserInterface.Windows;
    using Microsoft.Win32;
    using SlimDX;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Printing;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Windows.Media;
    using WpfPaintUtils.Windows;
    using Vector2 = SlimDX.Vector2;
    using RenderContext = InductiveRotation.RenderingHelpers.RenderContext;

    /// <summary>
    /// The inductive rotation window.
    /// </summary>
    public partial class InductiveRotationWindow : Window
    {
        #region Fields

        /// <summary>
        /// The d 3 d image container.
        /// </summary>
        private D3DImageSlimDX d3dImageContainer;

        /// <summary>
        /// The texture file watcher.
        /// </summary>
        private FileSystemWatcher fileWatcher;

        /// <summary>
        /// The bookmarkmanager.
        /// </summary>
        private BookmarkManager bookmarkManager;

        /// <summary>
        /// The render context.
        /// </summary>
        private RenderContext renderContext = new RenderContext();

        /// <summary>
        /// StringBuilder for formatting the camera position.
        /// </summary>
        private StringBuilder camPosBuilder = new StringBuilder();

        /// <summary>
        /// Dictionary for mapping renderer types to rendermodes.
        /// </summary>
        private Dictionary<Type, RenderModes> rendererTypeModeDictionary = new Dictionary<Type, RenderModes>() { { typeof(CSPatternRenderer), RenderModes.Compute }, { typeof(IterativePatternRenderer), RenderModes.Memory }, { typeof(SPatternRenderer), RenderModes.Substitute } };

        #endregion Fields

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="InductiveRotationWindow"/> class.
        /// </summary>
        public InductiveRotationWindow()
        {
            // Must come first, because everything below uses named controls.
            this.InitializeComponent();

            // The device and renderer are built in Loaded, where viewportGrid's actual size is
            // available.
            this.Loaded += this.Window_Loaded;
            this.Closing += this.WindowClosing;

            // Setup the ComboBox for switching IR Modes
            this.CmbIRMode.ItemsSource = Enum.GetValues(typeof(IrModes));

            // Create the bookmarkmanager
            this.bookmarkManager = new BookmarkManager(this.renderContext);

            // Load bookmarks from file
            this.bookmarkManager.LoadBookmarksFromFile("bookmarks.xml");

            this.BookmarkMenu.ItemsSource = this.bookmarkManager.BookmarkList;

            // Subscribe to RenderStatusChange events
            this.renderContext.RenderStatusChanged += this.RenderStatusChanged;

            // Add MenuItems for RenderModes
            RenderModeMenu.Items.Add(new MenuItem() { Header = RenderModes.Compute });
            // Headers must stay RenderModes values, because RenderModeMenuClick and
            // UpdateRendermodeMenu cast them back.
            RenderModeMenu.Items.Add(new MenuItem() { Header = RenderModes.Memory });
            RenderModeMenu.Items.Add(new MenuItem() { Header = RenderModes.Substitute });

            // Standard: check first entry
            (RenderModeMenu.Items[0] as MenuItem).IsChecked = true;
        }

        #endregion Constructors and Destructors

        #region Methods

        /// <summary>
        /// Called when [rendering].
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The <see cref="EventArgs"/> instance containing the event data.
        /// </param>
        private void OnRendering(object sender, EventArgs e)
        {
            // Do nothing if there is no renderer
            if (this.renderContext.Renderer == null)
            {
                // Runs every WPF frame while subscribed.
                return;
            }

            this.renderContext.Renderer.Render();
            // Drawn first, then marked dirty, so WPF composes the new frame.
            this.d3dImageContainer.InvalidateD3DImage();
        }

        /// <summary>
        /// Called when [is front buffer available changed].
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.
        /// </param>
        private void OnIsFrontBufferAvailableChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Frames stop while WPF has no front buffer. When it returns, BeginRenderingScene
            // attaches the back buffer again.
            if (this.d3dImageContainer.IsFrontBufferAvailable)
            {
                this.BeginRenderingScene();
            }
            else
            {
                this.StopRenderingScene();
            }
        }

        /// <summary>
        /// Viewport mouse wheel.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The <see cref="MouseWheelEventArgs"/> instance containing the event data.
        /// </param>
        private void ViewportMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // The position is relative to the image, which is where the pattern is drawn.
            Point position = e.GetPosition(this.SlimDXImage);
            if (e.Delta > 0)
            {
                // ZoomFactor is read on every step, so edits in the settings window take effect at
                // once. Wheel up multiplies by the factor and wheel down by its reciprocal.
                this.renderContext.Renderer.Camera.ZoomToPosition(new Vector2((float)position.X, (float)position.Y), (float)(((CameraSettings)this.FindResource("CameraSettings")).ZoomFactor));
            }
            else
            {
                this.renderContext.Renderer.Camera.ZoomToPosition(new Vector2((float)position.X, (float)position.Y), 1f / (float)((CameraSettings)this.FindResource("CameraSettings")).ZoomFactor);
            }

            this.CreateCamPosString();
        }

        /// <summary>
        /// Viewport mouse down.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.
        /// </param>
        private void ViewportMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                // A double-click moves the camera back to the origin. A single press starts
                // panning from the cursor.
                if (e.ClickCount == 2)
                {
                    this.renderContext.Renderer.Camera.Translation = new Vector2(0, 0);
                }
                else
                {
                    Point position = e.GetPosition(this.SlimDXImage);
                    float xPos = (float)position.X;
                    float yPos = (float)position.Y;
                    this.renderContext.Renderer.Camera.BeginCameraPanning(new Vector2((float)this.SlimDXImage.Width, (float)this.SlimDXImage.Height), new Vector2(xPos, yPos));
                }

                this.CreateCamPosString();
            }
        }

        /// <summary>
        /// Viewport mouse up.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The <see cref="MouseButtonEventArgs"/> instance containing the event data.
        /// </param>
        private void ViewportMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                // Panning ends only when the left button is released.
                this.renderContext.Renderer.Camera.StopCameraPanning();
                this.CreateCamPosString();
            }
        }

        /// <summary>
        /// MouseMove.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The <see cref="MouseEventArgs"/> instance containing the event data.
        /// </param>
        private void ViewportMouseMove(object sender, MouseEventArgs e)
        {
            // Pans only while the left button is held, with the same size and position values as
            // BeginCameraPanning.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Point position = e.GetPosition(this.SlimDXImage);
                float xPos = (float)position.X;
                float yPos = (float)position.Y;
                this.renderContext.Renderer.Camera.PanCamera(new Vector2((float)this.SlimDXImage.Width, (float)this.SlimDXImage.Height), new Vector2(xPos, yPos));
                this.CreateCamPosString();
            }
        }

        /// <summary>
        /// Begins the rendering scene.
        /// </summary>
        private void BeginRenderingScene()
        {
            // Returns without subscribing. OnIsFrontBufferAvailableChanged calls this again once
            // the buffer is available.
            if (!this.d3dImageContainer.IsFrontBufferAvailable)
            {
                return;
            }

            // Attached on every start, so the image always shows the renderer's current texture.
            this.d3dImageContainer.SetBackBufferSlimDX(this.renderContext.Renderer.BackBufferTexture);

            CompositionTarget.Rendering += this.OnRendering;
            this.CreateCamPosString();
        }

        /// <summary>
        /// Stops the rendering scene.
        /// </summary>
        private void StopRenderingScene()
        {
            // Removing a handler that is not attached does nothing, so this may be called at any
            // time.
            CompositionTarget.Rendering -= this.OnRendering;
        }

        /// <summary>
        /// Handles the Loaded event of the Window control.
        /// </summary>
        /// <param name="sender">
        /// The source of the event.
        /// </param>
        /// <param name="e">
        /// The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.
        /// </param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Order: create the image, size it to the grid, size the device from the image, then
            // build the renderer and attach its texture.
            this.d3dImageContainer = new D3DImageSlimDX();
            this.d3dImageContainer.IsFrontBufferAvailableChanged += this.OnIsFrontBufferAvailableChanged;
            this.SlimDXImage.Source = this.d3dImageContainer;
            this.SlimDXImage.Width = this.viewportGrid.ActualWidth;
            this.SlimDXImage.Height = this.viewportGrid.ActualHeight;

            // The size is truncated to whole pixels.
            this.renderContext.DeviceContext = new DeviceContext((int)this.SlimDXImage.Width, (int)this.SlimDXImage.Height);
            this.renderContext.Renderer = new CSPatternRenderer(this.renderContext.DeviceContext);
            (this.renderContext.Renderer.Camera as LODCamera2D).LodMaxLevels = ((CameraSettings)this.FindResource("CameraSettings")).LodMaxLevels;
            this.d3dImageContainer.SetBackBufferSlimDX(this.renderContext.Renderer.BackBufferTexture);

            // Subscribe to event of PaintWindow
            (Application.Current as App).PaintWindow.OnMemoryImageChanged += s => { this.renderContext.Renderer.TextureHandler.SetTexture(s); };
            (Application.Current as App).PaintWindow.LoadImage(this.renderContext.Renderer.TextureHandler.TextureStream);

            this.CbxTextureMask.Click += (o, ea) => this.SelectMaskType();
            // PreviewMouseUp sets the iterations only when the slider is released, not at every
            // drag step.
            this.SldIterations.PreviewMouseUp += (o, ea) => this.renderContext.Renderer.Iterations = (int)this.SldIterations.Value;
            // The button is shown only for the compute renderer, whose camera is an LODCamera2D.
            this.maximizeLOD.Click += (o, ea) => ((LODCamera2D)this.renderContext.Renderer.Camera).SetToMaxLevel();
            this.CbxAspect.Click += (o, ea) => { this.renderContext.Renderer.TextureHandler.UseTextureAspectRatio = this.CbxAspect.IsChecked == true; };

            this.BeginRenderingScene();
        }

        /// <summary>
        /// Window closing event.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The <see cref="CancelEventArgs"/> instance containing the event data.
        /// </param>
        private void WindowClosing(object sender, CancelEventArgs e)
        {
            // Stopped before the image is disposed, so OnRendering never uses a released image.
            // Disposing the last image releases the shared Direct3D 9 device.
            this.StopRenderingScene();
            if (this.d3dImageContainer != null)
            {
                this.d3dImageContainer.Dispose();
                this.d3dImageContainer = null;
            }
            // Ends the program even though the hidden paint window still exists.
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Viewport grid size changed.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The <see cref="System.Windows.SizeChangedEventArgs"/> instance containing the event data.
        /// </param>
        private void ViewportGridSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Size changes before Loaded has created the renderer are ignored.
            if (this.renderContext.Renderer == null)
            {
                return;
            }

            this.StopRenderingScene();

            this.SlimDXImage.Width = this.viewportGrid.ActualWidth;
            this.SlimDXImage.Height = this.viewportGrid.ActualHeight;

            // A zero size, such as a collapsed grid, keeps the old device size. Rendering restarts
            // either way.
            if (this.SlimDXImage.Width > 0 && this.SlimDXImage.Height > 0)
            {
                // Raises ViewportDimensionsChanged with the new size.
                this.renderContext.DeviceContext.ResizeDeviceViewport((int)this.SlimDXImage.Width, (int)this.SlimDXImage.Height);
            }

            this.BeginRenderingScene();
        }

        /// <summary>
        /// Inductive rotation mode changed.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The <see cref="System.Windows.Controls.SelectionChangedEventArgs"/> instance containing the event data.
        /// </param>
        private void InductiveRotationModeChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only multi-mode renderers react to the selection.
            var selectedItem = (IrModes)this.CmbIRMode.SelectedItem;
            var multiModeRenderer = this.renderContext.Renderer as IMultiModeRenderer;
            if (multiModeRenderer == null)
            {
                return;
            }

            multiModeRenderer.Mode = IRModeMapper.GetModeFromIrMode(selectedItem);
            GC.Collect();

            multiModeRenderer.PivotStrategy = IRModeMapper.GetStrategyFromIrMode(selectedItem);
            this.renderContext.Renderer.TextureHandler.ShapeType = IRModeMapper.GetShapeTypeFromIrMode(selectedItem);

            // Reapplied after the shape type changes.
            this.SelectMaskType();
        }

        /// <summary>
        /// Load image click.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.
        /// </param>
        private void LoadImageClick(object sender, RoutedEventArgs e)
        {
            var dlg = new OpenFileDialog { Filter = "Image Files (*.bmp, *.jpg, *png)|*.bmp;*.jpg;*.png" };
            if (dlg.ShowDialog() == false)
            {
                return;
            }

            this.LoadTexture(dlg.FileName);
        }

        /// <summary>
        /// The open paint window.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.
        /// </param>
        private void OpenPaintWindow(object sender, RoutedEventArgs e)
        {
            // Load the paintwindow
            (Application.Current as App).PaintWindow.Show();

            // And bring it to focus
            (Application.Current as App).PaintWindow.Activate();
            (Application.Current as App).PaintWindow.WindowState = WindowState.Normal;
        }

        /// <summary>
        /// CbxPartial clicked.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.
        /// </param>
        private void CbxPartialClicked(object sender, RoutedEventArgs e)
        {
            // The checkbox is shown only for the compute renderer, so the cast holds when it is
            // checked.
            if (this.CbxPartial.IsChecked == true)
            {
                this.iterationsPanel.Visibility = Visibility.Collapsed;

                this.partialPanel.Visibility = Visibility.Visible;

                // Set rendering limits of renderer
                ((CSPatternRenderer)this.renderContext.Renderer).UseRenderLimits = true;
            }
            else
            {
                this.iterationsPanel.Visibility = Visibility.Visible;

                this.partialPanel.Visibility = Visibility.Collapsed;

                // Disable the use of rendering limits
                if (this.renderContext.Renderer is CSPatternRenderer)
                {
                    ((CSPatternRenderer)this.renderContext.Renderer).UseRenderLimits = false;
                }
            }
        }

        /// <summary>
        /// The update limits click.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.
        /// </param>
        private void UpdateLimitsClick(object sender, RoutedEventArgs e)
        {
            // Update the limits of the CSPatternRenderer
            ((CSPatternRenderer)this.renderContext.Renderer).HLimit = this.TbxPartialEnd.Value ?? 0;
            ((CSPatternRenderer)this.renderContext.Renderer).LLimit = this.TbxPartialStart.Value ?? 0;
        }

        /// <summary>
        /// CreateBookmarkMenuItem clicked.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.
        /// </param>
        private void CreateBookmarkMenuItemClicked(object sender, RoutedEventArgs e)
        {
            var nameBookmarkWindow = new NameBookmarkWindow();
            var dialogResult = nameBookmarkWindow.ShowDialog();
            if (dialogResult == true)
            {
                // A bookmark is created only if the naming dialog was confirmed.
                this.bookmarkManager.CreateBookmark(nameBookmarkWindow.BookmarkTextbox.Text, nameBookmarkWindow.ChkSavePrototileImage.IsChecked == true);
            }
        }

        /// <summary>
        /// Menu item for selecting a bookmark.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.
        /// </param>
        private void BookmarkMenu_Click(object sender, RoutedEventArgs e)
        {
            // Get the bookmark that is bound to the MenuItem
            var bm = (e.OriginalSource as MenuItem).DataContext as Bookmark;

            // Rendering pauses while the bookmark is applied, and the renderer's texture is
            // attached afresh afterwards.
            this.StopRenderingScene();

            this.bookmarkManager.RestoreBookmark(bm);
            this.d3dImageContainer.SetBackBufferSlimDX(this.renderContext.Renderer.BackBufferTexture);

            this.BeginRenderingScene();
            this.CreateCamPosString();
        }

        /// <summary>
        /// Deletes bookmark menu item.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.
        /// </param>
        private void DeleteMenuItem(object sender, RoutedEventArgs e)
        {
            var menu = sender as MenuItem;
            if (menu == null)
            {
                return;
            }

            // The delete item carries its ContextMenu as CommandParameter, and that menu's
            // DataContext is the bookmark.
            var contextMenu = menu.CommandParameter as ContextMenu;
            if (contextMenu == null)
            {
                return;
            }

            this.bookmarkManager.DeleteBookmark(contextMenu.DataContext as Bookmark);
        }

        /// <summary>
        /// RenderMode menu clicked.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.
        /// </param>
        private void RenderModeMenuClick(object sender, RoutedEventArgs e)
        {
            var source = e.OriginalSource as MenuItem;
            // The header holds the RenderModes value added in the constructor.
            var renderMode = (RenderModes)source.Header;

            this.UpdateRendermodeMenu(renderMode);

            this.ChangeRendermode(renderMode);
        }

        /// <summary>
        /// Print execution context.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The <see cref="System.Windows.Input.ExecutedRoutedEventArgs"/> instance containing the event data.
        /// </param>
        private void PrintCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var printDialog = new PrintDialog();
            if (printDialog.ShowDialog() == false)
            {
                return;
            }

            try
            {
                // The smaller ratio fits the image into the printable area and keeps its shape.
                // For an 800×600 area and a 400×400 image, the scale is min(2, 1.5) = 1.5.
                PrintCapabilities printCap = printDialog.PrintQueue.GetPrintCapabilities(printDialog.PrintTicket);

                // Fit the print area for imageViewer to the printable area
                double scale = Math.Min(printCap.PageImageableArea.ExtentWidth / this.SlimDXImage.ActualWidth, printCap.PageImageableArea.ExtentHeight / this.SlimDXImage.ActualHeight);

                this.SlimDXImage.LayoutTransform = new ScaleTransform(scale, scale);

                var sz = new Size(printCap.PageImageableArea.ExtentWidth, printCap.PageImageableArea.ExtentHeight);
                this.SlimDXImage.Measure(sz);

                this.SlimDXImage.Arrange(new Rect(new Point(printCap.PageImageableArea.OriginWidth, printCap.PageImageableArea.OriginHeight), sz));

                printDialog.PrintVisual(this.SlimDXImage, "Print Image");
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message, "Print Image", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Reset even if printing failed.
                this.SlimDXImage.LayoutTransform = new ScaleTransform(1.0, 1.0);
            }
        }

        /// <summary>
        /// Save image execution context.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The <see cref="System.Windows.Input.ExecutedRoutedEventArgs"/> instance containing the event data.
        /// </param>
        private void SaveImageCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var saveDlg = new SaveFileDialog { Filter = "Png File (*png)|*.png" };
            if (saveDlg.ShowDialog() != true)
            {
                return;
            }

            // File.Create overwrites an existing file.
            using (var fileStream = File.Create(saveDlg.FileName))
            {
                // Write visual to the stream
                UIUtils.CreatePNGSnapShot(this.viewportGrid, fileStream, 1);
            }
        }

        /// <summary>
        /// The save image command custom execution context.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The <see cref="System.Windows.Input.ExecutedRoutedEventArgs"/> instance containing the event data.
        /// </param>
        private void SaveImageCommandCustomExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The grid and image are set to the chosen pixel size, one frame is rendered and
            // captured, and then the grid returns to automatic size.
            var chooseResWindow = new ChooseResolutionWindow(this.viewportGrid.ActualWidth, this.viewportGrid.ActualHeight);

            if (chooseResWindow.ShowDialog() == true)
            {
                SaveFileDialog saveDlg = new SaveFileDialog { Filter = "Png File (*png)|*.png" };
                // The dialog result is kept, and the resize, render and reset happen whether or
                // not a file was chosen.
                var saveResult = saveDlg.ShowDialog();

                this.viewportGrid.Width = chooseResWindow.Dimensions[0];
                this.viewportGrid.Height = chooseResWindow.Dimensions[1];
                this.viewportGrid.UpdateLayout();

                // Update the image to the chosen resolution
                this.SlimDXImage.Width = chooseResWindow.Dimensions[0];
                this.SlimDXImage.Height = chooseResWindow.Dimensions[1];
                this.SlimDXImage.UpdateLayout();
                // Renders now, so the snapshot holds a frame at the new size instead of waiting
                // for the next frame.
                this.renderContext.Renderer.Render();
                this.d3dImageContainer.InvalidateD3DImage();

                if (saveResult == true)
                {
                    using (var fileStream = File.Create(saveDlg.FileName))
                    {
                        // Write visual to the stream
                        UIUtils.CreatePNGSnapShot(this.SlimDXImage, fileStream, 1);
                    }
                }
            }

            // NaN restores automatic sizing. This also runs when the resolution dialog is
            // cancelled.
            this.viewportGrid.Width = double.NaN;
            this.viewportGrid.Height = double.NaN;
            this.viewportGrid.UpdateLayout();
        }

        /// <summary>
        /// Checks whether settings command can be executed.
        /// </summary>
        /// <param name="parameter">
        /// The parameter.
        /// </param>
        /// <param name="e">
        /// The <see cref="System.Windows.Input.CanExecuteRoutedEventArgs"/> instance containing the event data.
        /// </param>
        public void CanExecuteSettingsCommand(object parameter, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Executes the settings command context.
        /// </summary>
        /// <param name="parameter">
        /// The parameter.
        /// </param>
        /// <param name="e">
        /// The <see cref="System.Windows.Input.ExecutedRoutedEventArgs"/> instance containing the event data.
        /// </param>
        public void ExecuteSettingsCommand(object parameter, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // Edits the CameraSettings passed as the command parameter. ZoomFactor applies on the
            // next wheel step, and LodMaxLevels applies when a compute renderer is next created.
            SettingsWindow settingsWindow = new SettingsWindow(e.Parameter as CameraSettings);
            settingsWindow.ShowDialog();
        }

        /// <summary>
        /// Execute the help command.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The <see cref="System.Windows.Input.ExecutedRoutedEventArgs"/> instance containing the event data.
        /// </param>
        private void ExecuteHelpCommand(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            About about = new About();
            about.ShowDialog();
        }

        /// <summary>
        /// Selects the type of the mask, based on checked setting.
        /// </summary>
        private void SelectMaskType()
        {
            var maskTextureHandler = this.renderContext.Renderer.TextureHandler as MaskableTextureHandler;
            if (maskTextureHandler != null)
            {
                maskTextureHandler.UseShapeMask = this.CbxTextureMask.IsChecked == true;
            }
        }

        /// <summary>
        /// Changes the renderer.
        /// </summary>
        /// <param name="renderMode">
        /// The renderer.
        /// </param>
        public void ChangeRendermode(RenderModes renderMode)
        {
            // Stop rendering to free resources
            this.StopRenderingScene();

            // Dispose the active renderer
            this.renderContext.Renderer.Dispose();

            // Load new renderer
            if (renderMode == RenderModes.Memory)
            {
                // Use IterativePatternRenderer
                this.renderContext.Renderer = new IterativePatternRenderer(this.renderContext.DeviceContext);
            }
            else if (renderMode == RenderModes.Compute)
            {
                // Use CSPatternRenderer
                this.renderContext.Renderer = new CSPatternRenderer(this.renderContext.DeviceContext);
            }
            else
            {
                // Use SPatternRenderer
                this.renderContext.Renderer = new SPatternRenderer(this.renderContext.DeviceContext);
            }

            // Update the image in the paintwindow to initial one in the renderer
            PaintWindow paintWindow = (Application.Current as App).PaintWindow;
            // The paint window may be absent.
            if (paintWindow != null)
            {
                paintWindow.LoadImage(this.renderContext.Renderer.TextureHandler.TextureStream);
            }

            // Resets the controls before the renderer-specific ones are shown.
            this.InitializeControls();

            // Begin rendering with the new renderer
            this.BeginRenderingScene();
            // BeginRenderingScene attaches the texture only when the front buffer is available.
            // This line attaches it in every case.
            this.d3dImageContainer.SetBackBufferSlimDX(this.renderContext.Renderer.BackBufferTexture);

            // Show / hide renderer-specific options
            this.EnableRendererSpecificOptions();
        }

        /// <summary>
        /// Initializes the controls.
        /// </summary>
        private void InitializeControls()
        {
            // Initialize controls
            var multiModeRenderer = this.renderContext.Renderer as IMultiModeRenderer;
            // Renderers without modes show Quad.
            this.CmbIRMode.SelectedItem = multiModeRenderer == null ? IrModes.Quad : IRModeMapper.GetIrModeFromModeAndStrategy(multiModeRenderer.Mode, multiModeRenderer.PivotStrategy);

            // Since every Ir must be clickable
            this.CmbIRMode.IsEnabled = true;
            // Only the slider is reset. The renderer's iterations change on the next slider
            // release.
            this.SldIterations.Value = 0;
            this.CbxAspect.IsChecked = false;

            // Hide renderer-specific controls
            this.maximizeLOD.Visibility = Visibility.Collapsed;
            this.iterationsPanel.Visibility = Visibility.Visible;
            this.CbxPartial.Visibility = Visibility.Collapsed;
            this.partialPanel.Visibility = Visibility.Collapsed;

            this.CbxTextureMask.IsChecked = false;
        }

        /// <summary>
        /// Enables renderer-specific options.
        /// </summary>
        private void EnableRendererSpecificOptions()
        {
            // Show / hide renderer specific controls
            if (this.rendererTypeModeDictionary[this.renderContext.Renderer.GetType()] == RenderModes.Compute)
            {
                // The LOD button and the partial checkbox are shown only for the compute renderer,
                // which the casts elsewhere rely on.
                this.maximizeLOD.Visibility = Visibility.Visible;

                // Show checkbox of rendering partial area, disable it
                this.CbxPartial.Visibility = Visibility.Visible;
                this.CbxPartial.IsChecked = false;

                (this.renderContext.Renderer.Camera as LODCamera2D).LodMaxLevels = ((CameraSettings)this.FindResource("CameraSettings")).LodMaxLevels;
            }
            else if (this.rendererTypeModeDictionary[this.renderContext.Renderer.GetType()] == RenderModes.Substitute)
            {
                // Disable the IRModeControl, since no rotation/ reflection is done
                this.CmbIRMode.IsEnabled = false;
            }
        }

        /// <summary>
        /// Custom event handler for RenderStatusChanged-Event of RenderContext
        /// </summary>
        public void RenderStatusChanged()
        {
            // Resets the controls, then fills them from the current renderer's state.
            this.InitializeControls();

            // Get correct renderer settings for UI controls
            this.EnableRendererSpecificOptions();

            // Update RenderMode menu
            RenderModes renderMode = this.rendererTypeModeDictionary[this.renderContext.Renderer.GetType()];
            // The renderer's type must be one of the three in rendererTypeModeDictionary, or the
            // lookup throws.
            this.UpdateRendermodeMenu(renderMode);

            this.CbxAspect.IsChecked = this.renderContext.Renderer.TextureHandler.UseTextureAspectRatio;

            var maskableTextureHandler = this.renderContext.Renderer.TextureHandler as MaskableTextureHandler;
            if (maskableTextureHandler != null)
            {
                this.CbxTextureMask.IsChecked = maskableTextureHandler.UseShapeMask;
            }

            this.SldIterations.Value = this.renderContext.Renderer.Iterations;

            if (this.renderContext.Renderer is CSPatternRenderer)
            {
                this.CbxPartial.IsChecked = ((CSPatternRenderer)this.renderContext.Renderer).UseRenderLimits;
                if (this.CbxPartial.IsChecked == true)
                {
                    this.partialPanel.Visibility = Visibility.Visible;
                    this.iterationsPanel.Visibility = Visibility.Collapsed;
                }

                this.TbxPartialStart.Value = ((CSPatternRenderer)this.renderContext.Renderer).LLimit;

                this.TbxPartialEnd.Value = ((CSPatternRenderer)this.renderContext.Renderer).HLimit;
            }

            // Also hides the panel for renderers other than the compute renderer.
            if (this.CbxPartial.IsChecked == false)
            {
                this.partialPanel.Visibility = Visibility.Collapsed;
            }

            if (this.renderContext.Renderer is IMultiModeRenderer)
            {
                // Update controls for IrMode
                var multirenderer = this.renderContext.Renderer as IMultiModeRenderer;
                var irMode = IRModeMapper.GetIrModeFromModeAndStrategy(multirenderer.Mode, multirenderer.PivotStrategy);
                // CmbIRMode lists every IrModes value, so First always finds a match.
                this.CmbIRMode.SelectedItem =
                    this.CmbIRMode.Items.OfType<IrModes>().Where(x => x == irMode).First();
            }

            // Display correct image in PaintWindow
            (Application.Current as App).PaintWindow.LoadImage(this.renderContext.Renderer.TextureHandler.TextureStream);

            // Update PaintWindow controls
            this.CbxAlpha.IsChecked = this.renderContext.Renderer.TextureHandler.UseAlphaChannel;
        }

        /// <summary>
        /// Updates the renderMode menu according to the current renderer.
        /// </summary>
        private void UpdateRendermodeMenu(RenderModes renderMode)
        {
            foreach (var item in this.RenderModeMenu.Items)
            {
                (item as MenuItem).IsChecked = false;
            }

            // The constructor adds an item for each of the three modes, so First always finds one.
            var menu = this.RenderModeMenu.Items.OfType<MenuItem>().Where(x => (RenderModes)x.Header == renderMode).First();
            menu.IsChecked = true;
        }

        /// <summary>
        /// Loads texture file and update texture resource in renderer.
        /// </summary>
        /// <param name="texturePath">
        /// The texture path.
        /// </param>
        public void LoadTexture(string texturePath)
        {
            // Check for null reference
            if (texturePath == null)
            {
                // A null path goes back to the default texture.
                this.renderContext.Renderer.TextureHandler.SetDefaultTexture();
                return;
            }

            this.UpdateImage(texturePath);

            // Create new file watcher
            FileInfo fi = new FileInfo(texturePath);
            // Only one file is watched at a time, so the previous watcher is released.
            if (fileWatcher != null)
            {
                this.fileWatcher.Dispose();
            }

            this.fileWatcher = new FileSystemWatcher(fi.DirectoryName, fi.Name);
            // Every change to the file reloads it, and a single save may raise several Changed
            // events.
            this.fileWatcher.Changed += (ex, ax) => this.UpdateImage(texturePath);
            this.fileWatcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Updates an image in the renderer.
        /// </summary>
        /// <param name="texturePath">
        /// The texture path.
        /// </param>
        private void UpdateImage(string texturePath)
        {
            try
            {
                // The file is copied into memory and closed at once, so other programs can save it
                // again.
                FileStream fileStream = new FileStream(texturePath, FileMode.Open, FileAccess.Read);

                // Create new memory stream since fileStream will get closed
                var memoryStream = new MemoryStream();
                using (fileStream)
                {
                    fileStream.CopyTo(memoryStream);
                }
                this.renderContext.Renderer.TextureHandler.SetTexture(memoryStream);
                Dispatcher.Invoke(
                    new Action<Stream>((Application.Current as App).PaintWindow.LoadImage), this.renderContext.Renderer.TextureHandler.TextureStream);
            }
            catch (Exception exception)
            {
                // Load errors are shown to the user instead of propagating.
                MessageBox.Show(exception.Message, "Load Image", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Create a camera position string.
        /// </summary>
        private void CreateCamPosString()
        {
            // One builder is reused for all three labels and cleared before each.
            this.camPosBuilder.Clear();
            this.camPosBuilder.Append("X: ");
            this.camPosBuilder.Append(Math.Round(this.renderContext.Renderer.Camera.Translation.X, 2));
            this.positionLabelX.Content = this.camPosBuilder.ToString();

            this.camPosBuilder.Clear();
            this.camPosBuilder.Append("Y: ");
            this.camPosBuilder.Append(Math.Round(this.renderContext.Renderer.Camera.Translation.Y, 2));
            this.positionLabelY.Content = this.camPosBuilder.ToString();

            this.camPosBuilder.Clear();
            // The zoom is rounded to 3 decimals, the position to 2.
            this.camPosBuilder.Append(Math.Round(this.renderContext.Renderer.Camera.Scale, 3));
            this.zoomLabel.Content = this.camPosBuilder.ToString();
        }

        /// <summary>
        /// Adjusts the renderer alpha channel usage.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The <see cref="RoutedEventArgs"/> instance containing the event data.
        /// </param>
        private void CbxAlpha_Checked(object sender, RoutedEventArgs e)
        {
            // The checkbox can change before Loaded has created the renderer.
            if (this.renderContext.Renderer != null)
            {
                this.renderContext.Renderer.TextureHandler.UseAlphaChannel = this.CbxAlpha.IsChecked == true;
            }
        }

        #endregion
    }
}
