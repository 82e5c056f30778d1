/*
 * Lets the user position and size a circular crop region over a loaded picture and copy that
 * region's pixels out. The picture is loaded once into _originalBitmap, and its pixel size bounds
 * every move. The circle lives in the CropEllipse geometry, and the four corner handles are
 * re-placed around it after every change. A press on the mask starts a drag and a press on a
 * handle starts a resize; both capture the mouse on CropMask, so CropMask_MouseMove drives the
 * update until mouse-up or leave. Cancel closes with DialogResult false, and the crop button
 * closes with true after the copy succeeds, leaving the copied pixels in CroppedBitmap.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.Windows.Controls;

namespace VoiceChanger.Shell.Views
{
    public partial class ImageCropWindow : Window
    {
        /// <summary>
        /// Source image. It stays null if loading fails; then bounds clamping is skipped and the
        /// crop button only shows a prompt.
        /// </summary>
        private WriteableBitmap _originalBitmap;
        /// <summary>
        /// At most one of _isDragging and _isResizing is set at a time, and both are cleared on
        /// mouse up or leave.
        /// </summary>
        private bool _isDragging = false;
        private bool _isResizing = false;
        /// <summary>
        /// Pointer position relative to ImageGrid at the press. Moves are measured from it rather
        /// than from the previous move, so each update rebuilds the circle from the saved
        /// _originalCenter and _originalRadius.
        /// </summary>
        private Point _lastMousePos;
        private Point _originalCenter;
        private double _originalRadius;
        /// <summary>
        /// While resizing this holds "TL", "TR", "BL" or "BR", set from the pressed handle;
        /// otherwise it is empty.
        /// </summary>
        private string _resizeDirection;

        /// <summary>
        /// The cropped pixels, set when the crop button closes the window with DialogResult true.
        /// </summary>
        public WriteableBitmap CroppedBitmap { get; private set; }

        public ImageCropWindow(string imagePath)
        {
            InitializeComponent();
            LoadImage(imagePath);
            // Places the handles around the circle's starting geometry before any mouse input
            // arrives.
            UpdateResizeIndicatorsPosition(); // 初始化调整指示器位置
        }

        // 加载图片
        private void LoadImage(string imagePath)
        {
            try
            {
                // new Uri needs an absolute path or URI, so a bad path or an unreadable file
                // throws here and lands in the catch.
                var bitmapImage = new BitmapImage(new Uri(imagePath));
                _originalBitmap = new WriteableBitmap(bitmapImage);
                OriginalImage.Source = _originalBitmap;
            }
            catch (Exception ex)
            {
                MessageBox.Show($"图片加载失败：{ex.Message}", "错误");
            }
        }

        // 更新四个角落调整指示器的位置
        private void UpdateResizeIndicatorsPosition()
        {
            // Each handle's Margin puts its top-left 5 units up and left of a corner of the
            // circle's bounding square. For example, center (100,100) and radius 50 give TopLeft
            // (45,45) and BottomRight (145,145). Only RadiusX is read because the code keeps
            // RadiusX and RadiusY equal.
            EllipseGeometry cropEllipse = CropEllipse;
            double radius = cropEllipse.RadiusX;
            Point center = cropEllipse.Center;

            // 左上角
            ResizeTopLeft.Margin = new Thickness(
                center.X - radius - 5,
                center.Y - radius - 5,
                0, 0);

            // 右上角
            ResizeTopRight.Margin = new Thickness(
                center.X + radius - 5,
                center.Y - radius - 5,
                0, 0);

            // 左下角
            ResizeBottomLeft.Margin = new Thickness(
                center.X - radius - 5,
                center.Y + radius - 5,
                0, 0);

            // 右下角
            ResizeBottomRight.Margin = new Thickness(
                center.X + radius - 5,
                center.Y + radius - 5,
                0, 0);
        }

        #region 交互事件
        // 裁剪区域拖动开始
        private void CropMask_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
                return;

            _isDragging = true;
            _lastMousePos = e.GetPosition(ImageGrid);
            _originalCenter = CropEllipse.Center;
            CropMask.CaptureMouse();
            this.Cursor = Cursors.Hand;
        }

        // 四个角落调整手柄鼠标按下
        private void ResizeIndicator_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
                return;

            _isResizing = true;
            _lastMousePos = e.GetPosition(ImageGrid);
            _originalRadius = CropEllipse.RadiusX;
            _originalCenter = CropEllipse.Center;

            // 确定调整方向
            if (sender == ResizeTopLeft) _resizeDirection = "TL";
            else if (sender == ResizeTopRight) _resizeDirection = "TR";
            else if (sender == ResizeBottomLeft) _resizeDirection = "BL";
            else if (sender == ResizeBottomRight) _resizeDirection = "BR";

            // Capture goes to CropMask rather than the handle, so the following moves and the
            // release reach the CropMask handlers.
            CropMask.CaptureMouse();
            this.Cursor = Cursors.SizeNWSE;
        }

        // 鼠标移动（拖动/调整裁剪区域）
        private void CropMask_MouseMove(object sender, MouseEventArgs e)
        {
            if (!_isDragging && !_isResizing)
            {
                // With no gesture active, moves only resync the handles to the circle.
                UpdateResizeIndicatorsPosition();
                return;
            }

            Point currentMousePos = e.GetPosition(ImageGrid);
            EllipseGeometry cropEllipse = CropEllipse;

            if (_isDragging)
            {
                // 拖动裁剪区域
                double deltaX = currentMousePos.X - _lastMousePos.X;
                double deltaY = currentMousePos.Y - _lastMousePos.Y;

                // Example: a press at (10,10), the pointer now at (40,25) and a start center of
                // (100,100) give a new center of (130,115) before clamping.
                Point newCenter = new Point(
                    _originalCenter.X + deltaX,
                    _originalCenter.Y + deltaY
                );

                // 限制中心点在图片范围内
                newCenter = ClampCenterToImageBounds(newCenter);

                // 更新圆心
                cropEllipse.Center = newCenter;

            }
            else if (_isResizing)
            {
                // 调整裁剪区域大小
                double deltaX = currentMousePos.X - _lastMousePos.X;
                double deltaY = currentMousePos.Y - _lastMousePos.Y;
                // The resize uses the straight-line distance travelled, positive when the move
                // leads away from the circle past the dragged corner and negative when it leads
                // inward. A move of (30,40) on BR gives delta 50, so a start radius of 60 becomes
                // 85, then clamped between 20 and half the image's smaller side; the halving is
                // integer, so 301×400 gives 150. Without an image only the minimum applies.
                double delta = Math.Sqrt(deltaX * deltaX + deltaY * deltaY)
                    * Math.Sign((_resizeDirection[1] == 'R' ? deltaX : -deltaX) + (_resizeDirection[0] == 'B' ? deltaY : -deltaY));

                // 根据拖动方向调整半径和圆心
                double newRadius = Clamp(
                    _originalRadius + delta * 0.5,
                    20, // 最小半径
                    _originalBitmap == null ? double.MaxValue : Math.Min(_originalBitmap.PixelWidth, _originalBitmap.PixelHeight) / 2 // 最大半径
                );

                Point newCenter = _originalCenter;

                // 根据不同角落调整中心点，保持对角固定
                switch (_resizeDirection)
                {
                    // The center shifts by the radius change toward the dragged corner so the
                    // opposite corner of the bounding square stays put. With TL and radius 60→85,
                    // center (100,100) moves to (75,75), and the bottom-right stays at (160,160).
                    case "TL": // 左上角调整，固定右下角
                        newCenter.X -= (newRadius - _originalRadius);
                        newCenter.Y -= (newRadius - _originalRadius);
                        break;
                    case "TR": // 右上角调整，固定左下角
                        newCenter.X += (newRadius - _originalRadius);
                        newCenter.Y -= (newRadius - _originalRadius);
                        break;
                    case "BL": // 左下角调整，固定右上角
                        newCenter.X -= (newRadius - _originalRadius);
                        newCenter.Y += (newRadius - _originalRadius);
                        break;
                    case "BR": // 右下角调整，固定左上角
                        newCenter.X += (newRadius - _originalRadius);
                        newCenter.Y += (newRadius - _originalRadius);
                        break;
                }

                // 更新圆形的半径和圆心
                cropEllipse.RadiusX = newRadius;
                cropEllipse.RadiusY = newRadius;
                cropEllipse.Center = ClampCenterToImageBounds(newCenter);
            }

            // 同步更新调整指示器位置
            UpdateResizeIndicatorsPosition();
        }

        // 鼠标释放
        private void CropMask_MouseUp(object sender, MouseButtonEventArgs e)
        {
            _isDragging = false;
            _isResizing = false;
            _resizeDirection = "";
            CropMask.ReleaseMouseCapture();
            this.Cursor = Cursors.Arrow;
        }

        private void CropMask_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the mask mid-gesture ends it the same way a release does; with no gesture
            // active nothing changes.
            if (_isDragging || _isResizing)
            {
                _isDragging = false;
                _isResizing = false;
                _resizeDirection = "";
                CropMask.ReleaseMouseCapture();
                this.Cursor = Cursors.Arrow;
            }
        }

        // 限制圆心在图片范围内
        private Point ClampCenterToImageBounds(Point center)
        {
            // Without a loaded image there are no bounds, so the center passes through unchanged.
            if (_originalBitmap == null) return center;

            double imageWidth = _originalBitmap.PixelWidth;
            double imageHeight = _originalBitmap.PixelHeight;
            // Keeps the whole circle inside the pixel area. On a 300×200 image with radius 50, the
            // center X is held to [50,250] and Y to [50,150].
            double radius = CropEllipse.RadiusX;

            // 确保圆形完全在图片内
            double minX = radius;
            double maxX = imageWidth - radius;
            double minY = radius;
            double maxY = imageHeight - radius;

            return new Point(
                Clamp(center.X, minX, maxX),
                Clamp(center.Y, minY, maxY)
            );
        }

        // 数值约束
        private double Clamp(double value, double min, double max)
        {
            // If min exceeds max the result is min, because Math.Max is applied last; Clamp(10,
            // 50, 40) returns 50.
            return Math.Max(min, Math.Min(max, value));
        }

        #endregion

        #region 窗口操作
        // 取消
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        // 确认裁剪
        private void CropButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_originalBitmap == null)
                {
                    MessageBox.Show("请先加载图片", "提示");
                    return;
                }

                // 获取裁剪区域
                EllipseGeometry cropEllipse = CropEllipse;
                // The crop rectangle is the circle's bounding square. Center (120,80) with radius
                // 50 gives (70,30,100,100), and intersecting with a 150×100 image trims it to
                // (70,30,80,70).
                Rect cropRect = new Rect(
                    cropEllipse.Center.X - cropEllipse.RadiusX,
                    cropEllipse.Center.Y - cropEllipse.RadiusY,
                    cropEllipse.RadiusX * 2,
                    cropEllipse.RadiusY * 2
                );

                // 确保裁剪区域在图片范围内
                cropRect.Intersect(new Rect(0, 0, _originalBitmap.PixelWidth, _originalBitmap.PixelHeight));

                // 创建裁剪后的位图
                int width = (int)cropRect.Width;
                int height = (int)cropRect.Height;
                // The target holds the whole rectangular region at the source DPI in Bgra32, four
                // bytes per pixel; width and height were truncated to whole pixels by the int
                // casts.
                var croppedBitmap = new WriteableBitmap(
                    width,
                    height,
                    _originalBitmap.DpiX,
                    _originalBitmap.DpiY,
                    PixelFormats.Bgra32,
                    null
                );

                // 复制裁剪区域的像素
                int stride = width * 4;
                // stride is bytes per row, so an 80-pixel-wide crop gives 320 bytes per row and a
                // buffer of 320 × 70 bytes.
                var pixels = new byte[stride * height];
                // Converting the source to Bgra32 first makes the copied bytes match the target's
                // layout whatever format the image was loaded in.
                new FormatConvertedBitmap(_originalBitmap, PixelFormats.Bgra32, null, 0).CopyPixels(
                    new Int32Rect((int)cropRect.X, (int)cropRect.Y, width, height),
                    pixels,
                    stride,
                    0
                );
                croppedBitmap.WritePixels(new Int32Rect(0, 0, width, height), pixels, stride, 0);
                CroppedBitmap = croppedBitmap;
                MessageBox.Show($"裁剪成功！", "提示");
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                // Any failure leaves the dialog open with DialogResult unset.
                MessageBox.Show($"裁剪失败：{ex.Message}", "错误");
            }
        }
        #endregion
    }
}
