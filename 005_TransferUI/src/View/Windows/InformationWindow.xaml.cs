/*
 * Shows a four-image banner carousel that slides the current image out and the next one in on a
 * canvas, with radio buttons marking which image is shown. The constructor builds four slide
 * animations and a circular doubly linked list of image nodes, puts the first image on the canvas,
 * and starts a 2.5-second timer that advances to the next node. Timer ticks, arrow buttons and
 * radio buttons all go through MoveToLeftAnimate or MoveToRightAnimate. These add the incoming
 * image as the second canvas child and animate both children, and the Completed handlers then
 * remove the outgoing child and update the current node. The shared _isAnimationCompleted flag
 * blocks a new slide until the running one finishes, and hovering over the banner pauses the
 * timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.Timers;
using System.Windows.Threading;
using TransferUI.Utilities;
using ToolsHelper.RegisterInfo;

namespace TransferUI.View.Windows
{
    /// <summary>
    /// InformationWindow.xaml 的交互逻辑
    /// </summary>
    public partial class InformationWindow : Window
    {
        #region Fields and Properties
        /// <summary>
        /// Filled with four fixed resource paths by CreateImageList, which also loops over this
        /// same list because the constructor passes the field in as its argument.
        /// </summary>
        private List<string> imagePathes = new List<string>();
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so its handler marshals the
        /// slide onto the UI dispatcher.
        /// </summary>
        private Timer _autoPlayTimer = new Timer();
        /// <summary>
        /// The four slides move Canvas.Left between -592, 0 and 592; each slide pairs an outgoing
        /// animation that starts at 0 with an incoming one that ends at 0.
        /// </summary>
        private DoubleAnimation _middleToLeftAnimation = new DoubleAnimation();
        private DoubleAnimation _rightToMiddleAnimation = new DoubleAnimation();
        private DoubleAnimation _middleToRightAnimation = new DoubleAnimation();
        private DoubleAnimation _leftToMiddleAnimation = new DoubleAnimation();
        private List<System.Windows.Controls.Image> _animateImageList = new List<System.Windows.Controls.Image>();
        /// <summary>
        /// Closed into a ring by CreateImageList, so Next from the last image returns to the first
        /// and Privious from the first reaches the last.
        /// </summary>
        private CircleLinkList<ImageItem> _imagesLinkList = new CircleLinkList<ImageItem>();

        /// <summary>
        /// Node whose image rests at Canvas.Left 0; the empty node created here is replaced in the
        /// constructor by the first list node.
        /// </summary>
        private TwoWayLinkNode<ImageItem> _currentImageNode = new TwoWayLinkNode<ImageItem>();
        /// <summary>
        /// Incoming node of a leftward slide; read by the right-to-middle and middle-to-left
        /// Completed handlers when they update the current node.
        /// </summary>
        private TwoWayLinkNode<ImageItem> _rightImageNode = new TwoWayLinkNode<ImageItem>();
        /// <summary>
        /// Incoming node of a rightward slide; read by the left-to-middle and middle-to-right
        /// Completed handlers.
        /// </summary>
        private TwoWayLinkNode<ImageItem> _leftImageNode = new TwoWayLinkNode<ImageItem>();
        /// <summary>
        /// Gate for every slide trigger: set false when a slide starts, set back to true by the
        /// right-to-middle or left-to-middle Completed handler, or by mouse entry while at most one
        /// image is on the canvas.
        /// </summary>
        private bool _isAnimationCompleted = true;
        #endregion

        public InformationWindow()
        {
            InitializeComponent();

            CommonTool.SetWindowTitle();

            SoftwareInfo info = SoftwareInfo.getInstence();
            // For the ADB flash tool program type the tips text gets size 13, a 15-unit left
            // margin, wrapping with line height 22, and the close button is hidden; every other
            // type gets size 16, a 20-unit margin and a visible close button.
            if(info.ProgramBaseInfo.AppType == ProgramType.ADBFlashTool)
            {
                txtTitleTips.FontSize = 13;
                txtTitleTips.Margin = new Thickness(15, 21, 0, 0);
                txtTitleTips.LineHeight = 22;
                txtTitleTips.TextWrapping = System.Windows.TextWrapping.Wrap;
                BtnClose.Visibility = Visibility.Collapsed;
            }
            else
            {
                txtTitleTips.FontSize = 16;
                txtTitleTips.Margin = new Thickness(20, 21, 0, 0);
                BtnClose.Visibility = Visibility.Visible;
            }

            //图片动画
            CreateAnimation();
            // The same animation objects are reused for every slide, so these handlers, attached
            // once, run again at the end of each slide.
            _middleToLeftAnimation.Completed += new EventHandler(_middleToLeftAnimation_Completed);
            _rightToMiddleAnimation.Completed += new EventHandler(_rightToMiddleAnimation_Completed);
            _middleToRightAnimation.Completed += new EventHandler(_middleToRightAnimation_Completed);
            _leftToMiddleAnimation.Completed += new EventHandler(_leftToMiddleAnimation_Completed);
            // Because the field itself is the argument, the loop inside walks the four paths that
            // method adds, producing four nodes with keys 0 to 3.
            CreateImageList(imagePathes);

            // Index 0 holds key 0, so the carousel starts on the first banner.
            _currentImageNode = _imagesLinkList.LinkNodeList[0];

            // This lone child is index 0 when the first slide begins, which the Move methods rely
            // on.
            AnimateCanvas.Children.Add(_currentImageNode.Value.ImageValue);
            SetCheckedRadioBtn(_currentImageNode.Value.ImageKey);

            // Interval is in milliseconds: a slide is attempted every 2.5 seconds while the
            // pointer is outside the banner.
            _autoPlayTimer.Interval = 2500;
            _autoPlayTimer.Start();
            _autoPlayTimer.Elapsed += new ElapsedEventHandler(_autoPlayTimer_Elapsed);
            // Stops and disposes the timer when the window closes, so it no longer schedules
            // slides for it.
            this.Closed += (s, args) =>
            {
                _autoPlayTimer.Stop();
                _autoPlayTimer.Dispose();
            };
        }

        #region Window Event
        /// <summary>
        /// 窗口失去焦点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            // The inactive window gets a tighter shadow (blur 5) than the active one (blur 8);
            // both are black at 0.4 opacity with no offset.
            DropShadowEffect dropShadow = new DropShadowEffect();
            dropShadow.Color = Colors.Black;
            dropShadow.BlurRadius = 5;
            dropShadow.ShadowDepth = 0;
            dropShadow.Opacity = 0.4;
            MainPanel.Effect = dropShadow;
        }

        /// <summary>
        /// 窗口获取焦点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Activated(object sender, EventArgs e)
        {
            DropShadowEffect dropShadow = new DropShadowEffect();
            dropShadow.Color = Colors.Black;
            dropShadow.BlurRadius = 8;
            dropShadow.ShadowDepth = 0;
            dropShadow.Opacity = 0.4;
            MainPanel.Effect = dropShadow;
        }

        /// <summary>
        /// 关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 最小化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MinBtn_Click(object sender, RoutedEventArgs e)
        {
            // Minimizes the owner window, not this one, so Owner must be set; with no owner this
            // throws a NullReferenceException.
            Owner.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// 窗体拖拽
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HeadPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button held, which this left-button-down event guarantees.
            DragMove();
        }

        /// <summary>
        /// 窗口加载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }
        #endregion

        /// <summary>
        /// 创建动画
        /// </summary>
        private void CreateAnimation()
        {
            //中间-左边
            _middleToLeftAnimation.From = 0;
            // Each animation lasts 0.3 seconds and spends its first 15% accelerating; 592 is the
            // slide distance on the canvas in either direction.
            _middleToLeftAnimation.To = -592;
            _middleToLeftAnimation.Duration = TimeSpan.FromSeconds(0.3);
            _middleToLeftAnimation.AccelerationRatio = 0.15;
            //右边-中间
            _rightToMiddleAnimation.From = 592;
            _rightToMiddleAnimation.To = 0;
            _rightToMiddleAnimation.Duration = TimeSpan.FromSeconds(0.3);
            _rightToMiddleAnimation.AccelerationRatio = 0.15;
            //中间-右边
            _middleToRightAnimation.From = 0;
            _middleToRightAnimation.To = 592;
            _middleToRightAnimation.Duration = TimeSpan.FromSeconds(0.3);
            _middleToRightAnimation.AccelerationRatio = 0.15;
            //左边-中间
            _leftToMiddleAnimation.From = -592;
            _leftToMiddleAnimation.To = 0;
            _leftToMiddleAnimation.Duration = TimeSpan.FromSeconds(0.3);
            _leftToMiddleAnimation.AccelerationRatio = 0.15;
        }

        /// <summary>
        /// 创建图片集合
        /// </summary>
        /// <param name="ImageList"></param>
        private void CreateImageList(List<string> ImageList)
        {
            // Counts images as they are built and becomes each ImageKey, so keys follow path order
            // 0 to 3.
            int imageTagValue = 0;

            imagePathes.Add("/Resources/Image/HarassImage/banner1.png");

            imagePathes.Add("/Resources/Image/HarassImage/banner2.png");

            imagePathes.Add("/Resources/Image/HarassImage/banner3.png");

            imagePathes.Add("/Resources/Image/HarassImage/banner4.png");

            foreach (string path in ImageList)
            {
                BitmapImage testImage = new BitmapImage(new Uri(path, UriKind.Relative));

                //处理显示模糊问题
                Image image = new System.Windows.Controls.Image();

                // A fixed size, layout rounding and nearest-neighbour scaling make WPF place and
                // sample the bitmap's pixels without smoothing.
                image.Width = 596;
                image.Height = 240;

                image.UseLayoutRounding = true;
                image.Source = testImage;

                RenderOptions.SetBitmapScalingMode(image, BitmapScalingMode.NearestNeighbor);
                //创建链表格式图片集合
                ImageItem item = new ImageItem() { ImageValue = image, ImageKey = imageTagValue };
                // AddLast links each node to the one before it; the ring closes only after the
                // loop.
                TwoWayLinkNode<ImageItem> node = new TwoWayLinkNode<ImageItem>();
                node.Value = item;
                _imagesLinkList.AddLast(node);
                _animateImageList.Add(image);

                //创建切换按钮
                RadioButton rBtn = new RadioButton();
                // Sharing one group name means checking one button unchecks the others.
                rBtn.GroupName = "switchbtn";
                // Button Tags are 0, 3, 2, 1 in creation order. So SetCheckedRadioBtn for image
                // key 1 checks the fourth button, and clicking the second button (Tag 3) asks for
                // image key 3.
                if (imageTagValue == 0)
                {
                    rBtn.Tag = 0;
                }
                else if (imageTagValue == 1)
                {
                    rBtn.Tag = 3;
                }
                else if (imageTagValue == 2)
                {
                    rBtn.Tag = 2;
                }
                else if (imageTagValue == 3)
                {
                    rBtn.Tag = 1;
                }
                rBtn.FocusVisualStyle = null;
                // All buttons share radioBtn_Click, which reads the clicked button's Tag to pick
                // the target image.
                rBtn.Click += new RoutedEventHandler(radioBtn_Click);
                rBtn.Margin = new Thickness(10, 0, 0, 0);
                SwicthButton.Children.Add(rBtn);


                imageTagValue++;
            }
            // Links the last node to the first; CloseLink indexes the list, so it needs at least
            // one image.
            _imagesLinkList.CloseLink();
        }

        /// <summary>
        /// 自动播放
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void _autoPlayTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Invoke holds the timer thread until the UI thread has run the body, since canvas
            // children and node fields are used on the UI thread.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // A tick that arrives during a running slide is dropped, not queued; the next
                // attempt comes 2.5 seconds later.
                if (_isAnimationCompleted)
                {
                    // Thanks to the ring, key 3's Next is the key 0 node, so autoplay wraps
                    // around.
                    _rightImageNode = _currentImageNode.Next;
                    MoveToLeftAnimate();
                }
            }));
        }

        /// <summary>
        /// 切换按钮对应
        /// </summary>
        /// <param name="index"></param>
        private void SetCheckedRadioBtn(int index)
        {
            // Called from the constructor and from UI handlers; Invoke runs the body on the UI
            // thread in both cases.
            Application.Current.Dispatcher.Invoke(new Action(delegate
            {
                for (int i = 0; i < SwicthButton.Children.Count; i++)
                {
                    RadioButton rbtn = SwicthButton.Children[i] as RadioButton;
                    // The unboxing cast requires every child of the panel to be a RadioButton
                    // holding an int Tag.
                    if ((int)rbtn.Tag == index)
                    {
                        rbtn.IsChecked = true;

                        // Each Tag occurs on exactly one button, so the loop stops at the first
                        // match.
                        return;
                    }
                }
            }));
        }

        /// <summary>
        /// 切换按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void radioBtn_Click(object sender, RoutedEventArgs e)
        {
            //动画播放中按钮不起作用
            if (_isAnimationCompleted)
            {
                RadioButton radioBtn = sender as RadioButton;
                int radioTag = (int)radioBtn.Tag;

                // Clicking the button of the image already shown does nothing.
                if (radioTag == _currentImageNode.Value.ImageKey)
                {
                    return;
                }

                // The slide direction depends on the current key: from key 0 every target enters
                // from the left, and from key 1 every target enters from the right.
                if (_currentImageNode.Value.ImageKey == 0)
                {
                    _leftImageNode = _imagesLinkList.LinkNodeList.Where(i => i.Value.ImageKey == radioTag).ToList().First();
                    MoveToRightAnimate();
                }

                if (_currentImageNode.Value.ImageKey == 1)
                {
                    _rightImageNode = _imagesLinkList.LinkNodeList.Where(i => i.Value.ImageKey == radioTag).ToList().First();
                    MoveToLeftAnimate();
                }

                // From key 2, target 1 enters from the left and 0 or 3 from the right; this branch
                // sets the current node at once instead of waiting for a Completed handler.
                if (_currentImageNode.Value.ImageKey == 2)
                {
                    if (radioTag == 1)
                    {
                        _leftImageNode = _imagesLinkList.LinkNodeList.Where(i => i.Value.ImageKey == radioTag).ToList().First();
                        MoveToRightAnimate();
                        _currentImageNode = _leftImageNode;
                    }
                    else
                    {
                        _rightImageNode = _imagesLinkList.LinkNodeList.Where(i => i.Value.ImageKey == radioTag).ToList().First();
                        MoveToLeftAnimate();
                        _currentImageNode = _rightImageNode;
                    }
                }

                // This check reads the current node after any change made above; a Move call
                // reached while a slide already runs returns at its gate without effect.
                if (_currentImageNode.Value.ImageKey == 3)
                {

                    // From key 3, target 0 enters from the right and 1 or 2 from the left.
                    // Example: current key 3, click Tag 2 → node with key 2 slides in from the
                    // left.
                    if (radioTag == 0)
                    {
                        _rightImageNode = _imagesLinkList.LinkNodeList.Where(i => i.Value.ImageKey == radioTag).ToList().First();
                        MoveToLeftAnimate();
                        _currentImageNode = _rightImageNode;
                    }
                    else
                    {
                        _leftImageNode = _imagesLinkList.LinkNodeList.Where(i => i.Value.ImageKey == radioTag).ToList().First();
                        MoveToRightAnimate();
                        _currentImageNode = _leftImageNode;
                    }
                }
            }
        }

        /// <summary>
        /// 往左边点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MoveLeftBtn_Click(object sender, RoutedEventArgs e)
        {
            if (_isAnimationCompleted)
            {
                // The next node slides in from the right while the current image leaves to the
                // left.
                _rightImageNode = _currentImageNode.Next;
                MoveToLeftAnimate();
            }
        }

        /// <summary>
        /// 往右边点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MoveRightBtn_Click(object sender, RoutedEventArgs e)
        {
            if (_isAnimationCompleted)
            {
                // The previous node slides in from the left; from key 0 the ring yields key 3.
                _leftImageNode = _currentImageNode.Privious;
                MoveToRightAnimate();
            }
        }

        #region MoveToLeftAnimate && MoveToRightAnimate
        /// <summary>
        /// 左边到中间滑动动画
        /// </summary>
        private void MoveToRightAnimate()
        {
            // Child 0 is the current image at Left 0; the incoming image becomes child 1 starting
            // at -592, so both move 592 to the right.
            if (_isAnimationCompleted)
            {

                // Clearing the flag before the child is added makes every other trigger ignore
                // input until a Completed handler sets it again.
                _isAnimationCompleted = false;

                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    AnimateCanvas.Children.Add(_leftImageNode.Value.ImageValue);
                }));

                _isAnimationCompleted = false;

                ((Image)AnimateCanvas.Children[0]).BeginAnimation(Canvas.LeftProperty, _middleToRightAnimation);
                ((Image)AnimateCanvas.Children[1]).BeginAnimation(Canvas.LeftProperty, _leftToMiddleAnimation);


            }
        }
        /// <summary>
        /// 右边到中间滑动动画
        /// </summary>
        private void MoveToLeftAnimate()
        {
            // Mirrors MoveToRightAnimate: child 0 goes from 0 to -592 while the new child 1 goes
            // from 592 to 0.
            if (_isAnimationCompleted)
            {
                _isAnimationCompleted = false;

                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // Both animations start in the same dispatcher call with equal 0.3-second
                    // durations, so they run side by side.
                    AnimateCanvas.Children.Add(_rightImageNode.Value.ImageValue);
                    ((Image)AnimateCanvas.Children[0]).BeginAnimation(Canvas.LeftProperty, _middleToLeftAnimation);
                    ((Image)AnimateCanvas.Children[1]).BeginAnimation(Canvas.LeftProperty, _rightToMiddleAnimation);
                }));
            }
        }
        #endregion

        #region 动画回调函数
        /// <summary>
        /// 动画画完毕
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _rightToMiddleAnimation_Completed(object sender, EventArgs e)
        {
            // Both Completed handlers of a slide run; whichever still sees two children removes
            // the outgoing image at index 0, and the other finds a single child and skips this
            // block.
            if (AnimateCanvas.Children != null && AnimateCanvas.Children.Count > 1)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    AnimateCanvas.Children.RemoveAt(0);
                }));
                // The incoming node becomes current, and its radio button is checked through the
                // Tag mapping.
                _currentImageNode = _rightImageNode;
                SetCheckedRadioBtn(_currentImageNode.Value.ImageKey);
            }

            // Only the incoming-animation handlers reopen the gate, so the flag returns to true
            // once the entering image's animation has completed.
            _isAnimationCompleted = true;
        }

        /// <summary>
        /// 动画播放完毕
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _middleToLeftAnimation_Completed(object sender, EventArgs e)
        {
            // Leaves the flag alone; its partner _rightToMiddleAnimation_Completed resets it.
            if (AnimateCanvas.Children != null && AnimateCanvas.Children.Count > 1)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    AnimateCanvas.Children.RemoveAt(0);
                }));

                _currentImageNode = _rightImageNode;
                SetCheckedRadioBtn(_currentImageNode.Value.ImageKey);
            }
        }

        /// <summary>
        /// 动画播放完毕
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _leftToMiddleAnimation_Completed(object sender, EventArgs e)
        {
            // Counterpart of the right-to-middle handler for rightward slides; the outgoing image
            // is still child 0 here.
            if (AnimateCanvas.Children != null && AnimateCanvas.Children.Count > 1)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    AnimateCanvas.Children.RemoveAt(0);
                }));
                _currentImageNode = _leftImageNode;
                SetCheckedRadioBtn(_currentImageNode.Value.ImageKey);
            }
            // Reopens the gate for the next rightward or leftward slide.
            _isAnimationCompleted = true;

        }

        /// <summary>
        /// 动画播放完毕
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _middleToRightAnimation_Completed(object sender, EventArgs e)
        {
            // Like _middleToLeftAnimation_Completed, this leaves the flag to its partner handler.
            if (AnimateCanvas.Children != null && AnimateCanvas.Children.Count > 1)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    AnimateCanvas.Children.RemoveAt(0);
                }));

                _currentImageNode = _leftImageNode;
                SetCheckedRadioBtn(_currentImageNode.Value.ImageKey);

            }
        }
        #endregion


        private void AnimatePanel_MouseEnter(object sender, MouseEventArgs e)
        {
            //当前动画中断触发
            if (AnimateCanvas.Children.Count <= 1)
            {
                // With at most one child on the canvas no slide is in progress, so reopening the
                // gate cannot cut one short.
                _isAnimationCompleted = true;
            }
            // Autoplay pauses while the pointer is over the banner; MouseLeave starts the timer
            // again.
            _autoPlayTimer.Stop();
        }

        private void AnimatePanel_MouseLeave(object sender, MouseEventArgs e)
        {
            //启动动画计时器
            _autoPlayTimer.Start();
        }

        private void AnimateCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //打开购买网页
            string url = LanguageResManager.GetResourceValue("Buy_Url");
            // A click anywhere on the banner opens the page whose address is stored under the
            // Buy_Url language resource.
            CommonTool.OpenWebPage(url);
        }
    }

    /// <summary>
    /// 自定义类：广告栏图片列表
    /// </summary>
    public class ImageItem
    {
        /// <summary>
        /// The same Image instance is added to and removed from the canvas each time its node
        /// enters or leaves.
        /// </summary>
        public System.Windows.Controls.Image ImageValue { get; set; }

        /// <summary>
        /// Insertion index 0 to 3, compared against radio button Tags and used to pick the slide
        /// direction.
        /// </summary>
        public int ImageKey { get; set; }

    }

    /// <summary>
    /// 自定义类：圆形链表
    /// </summary>
    public class CircleLinkList<T>
    {
        public CircleLinkList()
        {
            this.LinkNodeList = new List<TwoWayLinkNode<T>>();
        }
        /// <summary>
        /// Nodes in insertion order; radioBtn_Click searches it by key, and the constructor takes
        /// index 0 as the starting image.
        /// </summary>
        public List<TwoWayLinkNode<T>> LinkNodeList { get; set; }

        /// <summary>
        /// 默认添加在链表最后
        /// </summary>
        /// <param name="node"></param>
        public void AddLast(TwoWayLinkNode<T> node)
        {
            // A first node gets no links, and each later one is linked to the node before it.
            // Example: adding a third node sets index 1's Next to it and its Privious to index 1.
            if (this.LinkNodeList.Count > 0)
            {
                this.LinkNodeList.Add(node);
                BuildLink(this.LinkNodeList[this.LinkNodeList.Count - 2], this.LinkNodeList[this.LinkNodeList.Count - 1]);
            }
            else
            {
                this.LinkNodeList.Add(node);
            }
        }

        /// <summary>
        /// 构建连接
        /// </summary>
        /// <param name="priviousNode"></param>
        /// <param name="nextNode"></param>
        public void BuildLink(TwoWayLinkNode<T> priviousNode, TwoWayLinkNode<T> nextNode)
        {
            priviousNode.Next = nextNode;
            nextNode.Privious = priviousNode;
        }

        /// <summary>
        /// 关闭链表
        /// </summary>
        public void CloseLink()
        {
            // Closes the ring; with a single node, that node points to itself in both directions.
            this.LinkNodeList[this.LinkNodeList.Count - 1].Next = this.LinkNodeList[0];
            this.LinkNodeList[0].Privious = this.LinkNodeList[this.LinkNodeList.Count - 1];
        }
    }

    /// <summary>
    /// 自定义类：双向链表节点
    /// </summary>
    public class TwoWayLinkNode<T>
    {
        /// <summary>
        /// Set only through BuildLink and CloseLink, so a node's links are complete once CloseLink
        /// has run.
        /// </summary>
        public TwoWayLinkNode<T> Privious { get; set; }

        public TwoWayLinkNode<T> Next { get; set; }

        public T Value { get; set; }

        public CircleLinkList<T> Belongs { get; set; }

    }
}
