/*
 * Receives image data over a serial port and shows it in an Image control as 1-bit, 4-bit or 8-bit
 * gray or as RGB565. The constructor fills the port-setting combo boxes, restores the saved
 * choices and hooks com_DataReceived, and the open/close button applies those settings to the one
 * SerialPort and opens it. Each receive event gathers the waiting bytes, then on the UI thread
 * appends them to receiveBufferList and parses one frame whose pixel bytes are copied at a line
 * offset into the current format's buffer, after which the whole buffer is redrawn. Those buffers
 * are allocated only by GenerateBufferImages_Click, so it must run at the right size and format
 * before frames can be drawn. The flags serialHandling and serialStop are shared between the
 * receive handler and the close paths, which pump the dispatcher until the handler has finished.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace SerialImage
{
    public partial class MainWindow
    {
        /// <summary>
        /// Item type bound to every combo box here: DisplayMember is the shown text and
        /// SelectedValue is what the box returns as its SelectedValue. Lists that set only
        /// SelectedValue use it for both.
        /// </summary>
        public class customer
        {
            public string DisplayMember { get; set; }
            public string SelectedValue { get; set; }
        }

        /// <summary>
        /// DoEvents runs the dispatcher's queued work until it reaches an item at Background
        /// priority. It pushes a nested frame that a Background-priority callback ends, so every
        /// pending Invoke at a higher priority runs first.
        /// </summary>
        public static class DispatcherHelper
        {
            [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
            public static void DoEvents()
            {
                // The frame keeps Dispatcher.PushFrame looping until its Continue is set to false
                // by ExitFrames.
                var frame = new DispatcherFrame();
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(ExitFrames), frame);
                // An InvalidOperationException from PushFrame is ignored, so the callers' polling
                // loops just try again.
                try { Dispatcher.PushFrame(frame); } catch (InvalidOperationException) { }
            }
            private static object ExitFrames(object f) { ((DispatcherFrame)f).Continue = false; return null; }
        }

        /// <summary>
        /// Format code chosen by getImageFormat: 0 for GRAY1, 4 for GRAY4, 8 for GRAY8 and 565 for
        /// RGB565. It starts at 8 until a radio button says otherwise.
        /// </summary>
        private int imageFormat = 8;
        /// <summary>
        /// Packed pixel buffers, one per format: Gray1 holds eight pixels per byte with the highest
        /// bit first, Gray4 holds two per byte, Gray8 one per byte and RGB565 one ushort per pixel.
        /// </summary>
        private byte[] imageData_Gray1;
        private byte[] imageData_Gray4;
        private byte[] imageData_Gray8;
        private ushort[] imageData_RGB565;

        /// <summary>
        /// One port object serves every open and close; its name and line settings are set again
        /// before each Open.
        /// </summary>
        SerialPort SerialPort = new SerialPort();

        private string[] pcPort;
        IList<customer> pcCustomers = new List<customer>();
        /// <summary>
        /// True while com_DataReceived is running; the close paths wait for it to drop.
        /// </summary>
        private bool serialHandling = false;
        /// <summary>
        /// Set by the close paths so a receive event that has not yet started reading returns
        /// early.
        /// </summary>
        private bool serialStop = false;

        /// <summary>
        /// The draw methods size their bitmap from these two fields, not from the buffer, so a
        /// buffer shorter than width × height needs makes WritePixels throw, which the draw methods
        /// catch, and the old image stays shown.
        /// </summary>
        private int width;
        private int height;

        /// <summary>
        /// Bytes waiting to be parsed as a frame, kept across receive events. It is read and
        /// changed only on the UI thread, inside the dispatcher calls and the Clear button.
        /// </summary>
        private List<byte> receiveBufferList = new List<byte>();
        public MainWindow()
        {
            InitializeComponent();

            // Appends the file version of the running executable to the window title.
            Title += "--version:" + System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Windows.Forms.Application.ExecutablePath).FileVersion.ToString();

            // Nearest-neighbour scaling keeps each source pixel a sharp block when the image is
            // stretched, instead of blurring it.
            RenderOptions.SetBitmapScalingMode(myImage, BitmapScalingMode.NearestNeighbor);
            RenderOptions.SetClearTypeHint(myImage, ClearTypeHint.Enabled);

            //获取串口
            handlePortSource();

            // Baud rates are stored as text and turned into numbers by Convert.ToInt32 when the
            // port opens or the rate changes.
            IList<customer> BaudRateList = new List<customer>() 
            { 
                new customer() { SelectedValue = "110" },
                new customer() { SelectedValue = "300" },
                new customer() { SelectedValue = "600" },
                new customer() { SelectedValue = "1200" },
                new customer() { SelectedValue = "2400" },
                new customer() { SelectedValue = "4800" },
                new customer() { SelectedValue = "9600" },
                new customer() { SelectedValue = "14400" },
                new customer() { SelectedValue = "19200" },
                new customer() { SelectedValue = "38400" },
                new customer() { SelectedValue = "56000" },
                new customer() { SelectedValue = "57600" },
                new customer() { SelectedValue = "115200" },
                new customer() { SelectedValue = "128000" },
                new customer() { SelectedValue = "230400" },
                new customer() { SelectedValue = "256000" }
            };

            BaudRate_ComboBox.ItemsSource = BaudRateList;
            BaudRate_ComboBox.DisplayMemberPath = "SelectedValue";
            BaudRate_ComboBox.SelectedValuePath = "SelectedValue";

            // Each parity item stores the enum's integer value as text, which the open code casts
            // back to Parity.
            IList<customer> ParityList = new List<customer>() 
            { 
                new customer() { DisplayMember = "None", SelectedValue = ((int)Parity.None).ToString() },
                new customer() { DisplayMember = "Odd", SelectedValue = ((int)Parity.Odd).ToString() },
                new customer() { DisplayMember = "Even", SelectedValue = ((int)Parity.Even).ToString() },
                new customer() { DisplayMember = "Mark", SelectedValue = ((int)Parity.Mark).ToString() },
                new customer() { DisplayMember = "Space", SelectedValue = ((int)Parity.Space).ToString() }
            };
            Parity_ComboBox.ItemsSource = ParityList;
            Parity_ComboBox.DisplayMemberPath = "DisplayMember";
            Parity_ComboBox.SelectedValuePath = "SelectedValue";

            // Data bits as text; the open code converts the selected value straight to
            // SerialPort.DataBits.
            IList<customer> DataBitList = new List<customer>() 
            { 
                new customer() { SelectedValue = "5" },
                new customer() { SelectedValue = "6" },
                new customer() { SelectedValue = "7" },
                new customer() { SelectedValue = "8" }
            };
            DataBits_ComboBox.ItemsSource = DataBitList;
            DataBits_ComboBox.DisplayMemberPath = "SelectedValue";
            DataBits_ComboBox.SelectedValuePath = "SelectedValue";

            IList<customer> StopBitsList = new List<customer>() 
            { 
                new customer() { DisplayMember = "1", SelectedValue = ((int)StopBits.One).ToString() },
                new customer() { DisplayMember = "1.5", SelectedValue = ((int)StopBits.OnePointFive).ToString() },
                new customer() { DisplayMember = "2", SelectedValue = ((int)StopBits.Two).ToString() }
            };
            StopBits_ComboBox.ItemsSource = StopBitsList;
            StopBits_ComboBox.DisplayMemberPath = "DisplayMember";
            // Like the Parity list, each item stores its enum's integer value as text, which the open
            // code converts straight back to StopBits.
            StopBits_ComboBox.SelectedValuePath = "SelectedValue";
            //初始化先前保存串口设置
            BaudRate_ComboBox.SelectedIndex = Properties.Settings.Default.RateList;
            // The settings hold list indices rather than values, so reordering any of these lists
            // changes what a saved setting selects.
            Parity_ComboBox.SelectedIndex = Properties.Settings.Default.ParityCom;
            DataBits_ComboBox.SelectedIndex = Properties.Settings.Default.DataBits;
            StopBits_ComboBox.SelectedIndex = Properties.Settings.Default.StopBits;

            // The saved radio states below override this. If all four were saved unchecked, none
            // is checked and getImageFormat leaves imageFormat at its initial 8.
            GRAY1_radioButton.IsChecked = true;

            List<customer> FillStyles = new List<customer>() 
            { 
                new customer() { DisplayMember = "None", SelectedValue = "None" },
                new customer() { DisplayMember = "Fill", SelectedValue = "Fill" },
                new customer() { DisplayMember = "Uniform", SelectedValue = "Uniform" },
                new customer() { DisplayMember = "UniformToFill", SelectedValue = "UniformToFill" }
            };
            FillStyle_comboBox.ItemsSource = FillStyles;
            FillStyle_comboBox.DisplayMemberPath = "DisplayMember";
            FillStyle_comboBox.SelectedValuePath = "SelectedValue";
            // Index 2 selects Uniform as the starting stretch mode.
            FillStyle_comboBox.SelectedIndex = 2;

            GRAY1_radioButton.IsChecked = Properties.Settings.Default.GRAY1;
            GRAY4_radioButton.IsChecked = Properties.Settings.Default.GRAY4;
            GRAY8_radioButton.IsChecked = Properties.Settings.Default.GRAY8;
            RGB565_radioButton.IsChecked = Properties.Settings.Default.RGB565;
            getImageFormat();

            ImageWidth_TextBox.Text = Properties.Settings.Default.ImageWidth.ToString();
            ImageHeight_TextBox.Text = Properties.Settings.Default.ImageHeight.ToString();
            // Reads and writes give up after 1000 ms. A threshold of 1 raises DataReceived as soon
            // as a single byte is waiting.
            SerialPort.ReadTimeout = 1000;
            SerialPort.WriteTimeout = 1000;
            SerialPort.ReadBufferSize = 1024;
            SerialPort.WriteBufferSize = 1024;
            SerialPort.ReceivedBytesThreshold = 1;
            // From here on com_DataReceived runs on a SerialPort thread whenever data arrives,
            // whether or not the UI thread is busy.
            SerialPort.DataReceived += new SerialDataReceivedEventHandler(com_DataReceived);
        }

        /// <summary>
        /// Returns a new array holding the list's bytes in order, with the same result as
        /// l.ToArray().
        /// </summary>
        private byte[] Listb2Byte(List<byte> l)
        {
            List<byte> b = new List<byte>();
            foreach (var bufb in l)
                b.Add(bufb);
            return b.ToArray();
        }

        /// <summary>
        /// Rebuilds the port list and tries to keep the earlier selection. It runs through
        /// Dispatcher.Invoke so it can be called from any thread.
        /// </summary>
        private void handlePortSource()
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // Taken before the list is rebuilt, so the chosen port can be selected again
                // afterwards.
                object PortName_defaultValue = PortName_ComboBox.SelectedValue;
                pcCustomers.Clear();
                PortName_ComboBox.DisplayMemberPath = null;//暂时清空否则combox.selectvalue会出现问题
                PortName_ComboBox.SelectedValuePath = null;//暂时清空否则combox.selectvalue会出现问题
                pcPort = new string[SerialPort.GetPortNames().Length];
                pcPort = SerialPort.GetPortNames();
                // Sorts the names as text, so for example COM10 comes before COM2.
                pcPort = pcPort.OrderBy(s => s).ToArray();//升序排序
                if (pcPort.Length > 0)
                {
                    for (int i = 0; i < pcPort.Length; i++)
                        pcCustomers.Add(new customer() { SelectedValue = pcPort[i] });
                    PortName_ComboBox.ItemsSource = pcCustomers;
                    PortName_ComboBox.DisplayMemberPath = "SelectedValue";
                    PortName_ComboBox.SelectedValuePath = "SelectedValue";
                }
                // With one port, or nothing chosen before, the first entry is picked. Otherwise
                // the earlier port is selected again by value; if that port has gone, the box may
                // end with no selection, and the open button then reports that no port is
                // available.
                if (pcPort.Length == 1 || PortName_defaultValue == null)//未检测到串口时必须给初始值
                    PortName_ComboBox.SelectedIndex = 0;
                else
                    PortName_ComboBox.SelectedValue = PortName_defaultValue;
            }));
        }

        /// <summary>
        /// Used when closing fails: it stops and waits for the receive handler, tells the user,
        /// refreshes the ports and puts every setting control back into its closed-port state.
        /// </summary>
        private void serialLost()
        {
            serialStop = true;//通知线程串口关闭
            // DoEvents lets the UI thread run the handler's pending Dispatcher.Invoke calls.
            // Without it, the UI thread would block here while the handler blocks waiting for the
            // UI thread, and neither would finish.
            while (serialHandling) { DispatcherHelper.DoEvents(); }//等待线程退出
            MessageBox.Show("串口连接丢失！", "提示", MessageBoxButton.OK, MessageBoxImage.Error);
            serialStop = false;
            handlePortSource();
            //连接丢失
            SwitchSerial_Button.Content = "打开";
            SerialState_SliderCheckBox.IsChecked = false;
            PortName_ComboBox.IsEnabled = true;
            BaudRate_ComboBox.IsEnabled = true;
            Parity_ComboBox.IsEnabled = true;
            DataBits_ComboBox.IsEnabled = true;
            StopBits_ComboBox.IsEnabled = true;
        }

        /// <summary>
        /// Opens the port with the chosen settings when it is closed and closes it when it is open,
        /// switching the button text, the state switch and the enabled controls to match.
        /// </summary>
        private void SwitchSerial_Button_Click(object sender, RoutedEventArgs e)
        {
            // SelectedValue is null when no port is selected, and the port cannot be named without
            // one.
            if (PortName_ComboBox.SelectedValue == null)
            {
                MessageBox.Show("无串口可用！", "提示", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            if (!SerialPort.IsOpen)
            {
                try
                {
                    // All four settings must be set before Open. A bad value or a busy port throws
                    // here or in Open and goes to the catch.
                    SerialPort.PortName = PortName_ComboBox.SelectedValue.ToString();
                    SerialPort.BaudRate = Convert.ToInt32(BaudRate_ComboBox.SelectedValue);
                    SerialPort.DataBits = Convert.ToInt32(DataBits_ComboBox.SelectedValue);
                    SerialPort.Parity = (Parity)Convert.ToInt32(Parity_ComboBox.SelectedValue);
                    SerialPort.StopBits = (StopBits)Convert.ToInt32(StopBits_ComboBox.SelectedValue);
                    SerialPort.Open();
                }
                catch (Exception ex)
                {
                    // After a failed open the controls go back to their closed state and the port
                    // list is refreshed, since the chosen port may have gone.
                    MessageBox.Show(ex.Message, "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                    SwitchSerial_Button.Content = "打开";
                    SerialState_SliderCheckBox.IsChecked = false;
                    //连接失败。
                    PortName_ComboBox.IsEnabled = true;
                    BaudRate_ComboBox.IsEnabled = true;
                    Parity_ComboBox.IsEnabled = true;
                    DataBits_ComboBox.IsEnabled = true;
                    StopBits_ComboBox.IsEnabled = true;
                    handlePortSource();
                    return;
                }

                // The baud-rate box is left enabled while open because
                // BaudRate_ComboBox_SelectionChanged applies a new rate to the open port.
                SwitchSerial_Button.Content = "关闭";
                SerialState_SliderCheckBox.IsChecked = true;
                // Clears any stop request left over, so the first receive event after opening is
                // handled.
                serialStop = false;
                PortName_ComboBox.IsEnabled = false;
                Parity_ComboBox.IsEnabled = false;
                DataBits_ComboBox.IsEnabled = false;
                StopBits_ComboBox.IsEnabled = false;
            }
            else
            {
                try
                {
                    // Buffered bytes are dropped first, so a receive event that is still draining
                    // the port finds nothing more to read.
                    SerialPort.DiscardOutBuffer();
                    SerialPort.DiscardInBuffer();
                    serialStop = true;//通知线程串口关闭
                    while (serialHandling) { DispatcherHelper.DoEvents(); }//等待线程退出
                    // The port closes only after the handler has finished, so a Read in progress
                    // does not hit a closed port.
                    SerialPort.Close();
                    serialStop = false;
                    SwitchSerial_Button.Content = "打开";
                    SerialState_SliderCheckBox.IsChecked = false;
                    //连接断开。
                    PortName_ComboBox.IsEnabled = true;
                    BaudRate_ComboBox.IsEnabled = true;
                    Parity_ComboBox.IsEnabled = true;
                    DataBits_ComboBox.IsEnabled = true;
                    StopBits_ComboBox.IsEnabled = true;
                }
                catch (Exception ex)
                {
                    // Any failure while closing is handled as a lost connection.
                    MessageBox.Show(ex.Message, "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                    serialLost();
                }
            }
        }
        //串口接收数据后，产生的事件；
        private void com_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // This handler runs on a SerialPort worker thread. Every control and the image buffers
            // are touched only through the dispatcher. Width, height and format are read again on
            // each event, so edits take effect on the next frame.
            // The close paths spin on this flag, so it is set before this event first waits on the
            // UI thread; a close that comes meanwhile then waits for the event to end.
            serialHandling = true;
            try
            {
                // Text boxes and radio buttons belong to the UI thread, so they are read through
                // Invoke. A width or height that does not parse becomes 0.
                Application.Current.Dispatcher.Invoke(new Action(delegate
                {
                    int.TryParse(ImageWidth_TextBox.Text, out width);
                    int.TryParse(ImageHeight_TextBox.Text, out height);
                    getImageFormat();
                }));
                if (serialStop) return;
                // The finally below resets the flag on this return too, and even when a read or
                // an Invoke throws, so the close paths never wait forever.
                List<byte> serialBufferList = new List<byte>();
                // Drains the port until nothing is waiting. The 3 ms sleep runs on the UI thread
                // between passes, giving the next bytes of a burst time to arrive so they are
                // collected into the same event.
                while (SerialPort.BytesToRead > 0)
                {
                    Byte[] receivedData = new Byte[SerialPort.BytesToRead];
                    // Read may return fewer bytes than asked for, so only the first receivedNum
                    // bytes are kept.
                    int receivedNum = SerialPort.Read(receivedData, 0, receivedData.Length);
                    serialBufferList.AddRange(receivedData.Take(receivedNum));
                    Application.Current.Dispatcher.Invoke(new Action(delegate
                    {
                        System.Threading.Thread.Sleep(3);
                    }));
                }
                byte[] serialRevData = Listb2Byte(serialBufferList);
                {
                    // The count update, buffering, frame parsing and drawing all run on the UI
                    // thread, which owns receiveBufferList and the image controls.
                    Application.Current.Dispatcher.Invoke(new Action(delegate
                    {
                        // The byte counter grows by the raw byte count of this event, whether or
                        // not the bytes form a valid frame.
                        this.ReceiveCount_TextBlock.Text = (Convert.ToInt32(this.ReceiveCount_TextBlock.Text) + serialRevData.Length).ToString();
                        try
                        {
                            foreach (var bufb in serialRevData)
                            {
                                receiveBufferList.Add(bufb);
                            }
                            // Parsing always starts at index 0, so a frame is recognised only when
                            // it begins at the start of the buffer.
                            var frameIndex = 0;
                            // A frame is A5 5A, a 16-bit little-endian total length at offsets
                            // 2-3, a command byte at 4, and a closing AA as the last byte at
                            // offset length - 1. So the length counts the whole frame, header and
                            // trailer included. A frame whose bytes have not all arrived stays
                            // buffered until a later event brings the rest.
                            if (receiveBufferList.Count < frameIndex + 4 || (receiveBufferList[frameIndex] == 0xA5 && receiveBufferList[frameIndex + 1] == 0x5A && receiveBufferList.Count < BitConverter.ToUInt16(receiveBufferList.ToArray(), frameIndex + 2) + frameIndex))
                                return;
                            // For example, length bytes 10 00 give 16, so the frame fills indices
                            // 0 to 15 and the AA must be at index 15. When the header or the AA
                            // does not match, the else branch below drops the whole buffer,
                            // including any bytes that came after it.
                            if (
                                receiveBufferList[frameIndex] == 0xA5 &&
                                receiveBufferList[frameIndex + 1] == 0x5A &&
                                receiveBufferList[BitConverter.ToUInt16(receiveBufferList.ToArray(), frameIndex + 2) + frameIndex - 1] == 0xAA
                                )
                            {
                                // Only command 0x01 is acted on; any other code matches the frame
                                // checks but does nothing.
                                var commandCode = receiveBufferList[frameIndex + 4];
                                switch (commandCode)
                                {
                                    case 0x01:
                                        {
                                            // The line number is a 16-bit little-endian value at
                                            // offsets 5 and 6, and the pixel bytes start at offset
                                            // 7. So the payload is the frame length less 8: seven
                                            // header bytes and the trailer. A 128-pixel Gray8 line
                                            // arrives in a 136-byte frame.
                                            var lineIndex = BitConverter.ToUInt16(receiveBufferList.ToArray(), frameIndex + 5);

                                            int len = 0;
                                            int num = 0;
                                            switch (imageFormat)
                                            {
                                                case 0:
                                                    len = lineIndex * width / 8;
                                                    // The buffer must already exist with room for len +
                                                    // num bytes, which GenerateBufferImages_Click sets
                                                    // up; otherwise the write throws and the catch below
                                                    // drops the buffered bytes.
                                                    num = BitConverter.ToUInt16(receiveBufferList.ToArray(), frameIndex + 2) - 8;
                                                    for (Int32 i = 0; i < num; i++)
                                                        imageData_Gray1[len + i] = receiveBufferList[frameIndex + i + 7];
                                                    // The whole image is redrawn after every line, so a
                                                    // picture builds up line by line.
                                                    drawingGray1OnWriteableBitmap(imageData_Gray1);
                                                    break;
                                                case 4:
                                                    len = lineIndex * width / 2;
                                                    num = BitConverter.ToUInt16(receiveBufferList.ToArray(), frameIndex + 2) - 8;
                                                    for (Int32 i = 0; i < num; i++)
                                                        imageData_Gray4[len + i] = receiveBufferList[frameIndex + i + 7];
                                                    drawingGray4OnWriteableBitmap(imageData_Gray4);
                                                    break;
                                                case 8:
                                                    // One byte per pixel, so a line starts at lineIndex
                                                    // × width.
                                                    len = lineIndex * width / 1;
                                                    num = BitConverter.ToUInt16(receiveBufferList.ToArray(), frameIndex + 2) - 8;
                                                    for (Int32 i = 0; i < num; i++)
                                                        imageData_Gray8[len + i] = receiveBufferList[frameIndex + i + 7];
                                                    drawingOnWriteableBitmap(imageData_Gray8);
                                                    break;
                                                case 565:
                                                    // Here the offset counts ushorts, one per pixel, and
                                                    // each pixel takes two payload bytes.
                                                    len = lineIndex * width;
                                                    num = BitConverter.ToUInt16(receiveBufferList.ToArray(), frameIndex + 2) - 8;
                                                    for (Int32 i = 0; i < num / 2; i++)
                                                    {
                                                        // Pixels arrive high byte first, unlike the length
                                                        // and line fields. Bytes F8 00 give 0xF800, full red
                                                        // with no green or blue.
                                                        imageData_RGB565[len + i] = (ushort)(receiveBufferList[frameIndex + 7 + i * 2] << 8);
                                                        imageData_RGB565[len + i] |= (receiveBufferList[frameIndex + 7 + i * 2 + 1]);
                                                    }
                                                    drawingOnWriteableBitmap(imageData_RGB565);
                                                    break;
                                            }
                                            // Counts frames of command 0x01, which each carry one
                                            // line, not whole images.
                                            ReceiveFramesCount_TextBlock.Text = (Convert.ToInt32(ReceiveFramesCount_TextBlock.Text) + 1).ToString();//接收帧数
                                            // Clearing after a frame also drops any bytes that
                                            // arrived behind it in the same buffer.
                                            receiveBufferList.Clear();
                                            break;
                                        }
                                    default:
                                        break;
                                }
                            }
                            else
                            {
                                receiveBufferList.Clear();
                            }
                        }
                        catch
                        {
                            // Any failure while copying or drawing, such as a missing buffer or an
                            // index past its end, drops everything buffered so parsing starts over
                            // on fresh data.
                            receiveBufferList.Clear();
                        }
                    }));
                }
            }
            finally { serialHandling = false; }
        }
        #region 各种UI操作
        /// <summary>
        /// Changing the rate while the port is open applies it at once; a closed port picks it up
        /// when it opens.
        /// </summary>
        private void BaudRate_ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SerialPort.IsOpen)
                SerialPort.BaudRate = Convert.ToInt32(BaudRate_ComboBox.SelectedValue);
        }

        private void Topmost_CheckBox_Click(object sender, RoutedEventArgs e)
        {
            this.Topmost = Topmost_CheckBox.IsChecked.Value;
        }

        /// <summary>
        /// The checks run in a fixed order and the last checked button wins, so GRAY1 takes
        /// priority over the others. With none checked, imageFormat keeps its previous value.
        /// </summary>
        private void getImageFormat()
        {
            if (RGB565_radioButton.IsChecked == true)
                imageFormat = 565;
            if (GRAY8_radioButton.IsChecked == true)
                imageFormat = 8;
            if (GRAY4_radioButton.IsChecked == true)
                imageFormat = 4;
            if (GRAY1_radioButton.IsChecked == true)
                imageFormat = 0;
        }

        /// <summary>
        /// Switching format does not reallocate any buffer, so frames for the new format need that
        /// format's buffer from GenerateBufferImages_Click.
        /// </summary>
        private void GRAY1_radioButton_Click(object sender, RoutedEventArgs e)
        {
            getImageFormat();
        }

        private void GRAY4_radioButton_Click(object sender, RoutedEventArgs e)
        {
            getImageFormat();
        }

        private void GRAY8_radioButton_Click(object sender, RoutedEventArgs e)
        {
            getImageFormat();
        }

        private void RGB565_radioButton_Click(object sender, RoutedEventArgs e)
        {
            getImageFormat();
        }

        /// <summary>
        /// Maps the selected text to the matching Stretch mode of the image; an unknown text leaves
        /// the mode unchanged.
        /// </summary>
        private void FillStyle_comboBox_1_Changed(object sender, SelectionChangedEventArgs e)
        {
            var temp = FillStyle_comboBox.SelectedValue.ToString();
            switch (temp)
            {
                case "None":
                    myImage.Stretch = Stretch.None;
                    break;
                case "Fill":
                    myImage.Stretch = Stretch.Fill;
                    break;
                case "Uniform":
                    myImage.Stretch = Stretch.Uniform;
                    break;
                case "UniformToFill":
                    myImage.Stretch = Stretch.UniformToFill;
                    break;
            }
        }

        /// <summary>
        /// Rewrites the box as an unsigned whole number: "012" becomes "12", and "abc", "-5" or an
        /// empty box become "0", so the size boxes always hold digits.
        /// </summary>
        private void ImageWidth_ComboBox_Changed(object sender, TextChangedEventArgs e)
        {
            TextBox myTextBox = (TextBox)sender;
            if (myTextBox.Text != string.Empty)
            {
                uint a = 0;
                uint.TryParse(myTextBox.Text, out a);
                myTextBox.Text = a.ToString();
            }
            else
                myTextBox.Text = "0";
        }

        /// <summary>
        /// Allocates the current format's buffer at the size in the text boxes, fills it with a
        /// test pattern and draws it. Incoming frames then write into this buffer.
        /// </summary>
        private void GenerateBufferImages_Click(object sender, RoutedEventArgs e)
        {
            width = Convert.ToInt32(ImageWidth_TextBox.Text);
            height = Convert.ToInt32(ImageHeight_TextBox.Text);
            switch (imageFormat)
            {
                case 0:
                    // Eight pixels per byte, so the width should be a multiple of 8 for each row
                    // to fill whole bytes.
                    imageData_Gray1 = new byte[width * height / 8];
                    for (int y = 0; y < height; y++)
                    {
                        for (int x = 0; x < width / 8; x++)
                        {
                            // Even rows hold 0xAA and odd rows 0x55, so neighbouring pixels
                            // alternate in both directions like a checkerboard.
                            if (y % 2 == 0) imageData_Gray1[(y * width / 8 + x)] = 0xAA; //10101010
                            else imageData_Gray1[(y * width / 8 + x)] = 0x55; //01010101
                        }
                    }
                    drawingGray1OnWriteableBitmap(imageData_Gray1);
                    break;
                case 4:
                    imageData_Gray4 = new byte[width * height / 2];
                    for (int y = 0; y < height; y++)
                    {
                        for (int x = 0; x < width / 2; x++)
                        {
                            // Both nibbles get the same level, a ramp from 0 to 15 across the row.
                            // With width 64 and byte x = 16, the level is 32 / 64 × 16 = 8, so the
                            // byte is 0x88.
                            imageData_Gray4[(y * width / 2 + x)] = (byte)(((byte)((float)(x * 2) / width * 16)) | ((byte)((float)(x * 2) / width * 16) << 4));
                        }
                    }
                    drawingGray4OnWriteableBitmap(imageData_Gray4);
                    break;
                case 8:
                    imageData_Gray8 = new byte[width * height];
                    for (int y = 0; y < height; y++)
                    {
                        for (int x = 0; x < width; x++)
                        {
                            // Horizontal ramp from 0 to 255; with width 256, pixel x gets the
                            // value x.
                            imageData_Gray8[(y * width + x)] = (byte)((float)(x) / width * 256);
                        }
                    }
                    drawingOnWriteableBitmap(imageData_Gray8);
                    break;
                case 565:
                    imageData_RGB565 = new ushort[width * height];
                    for (int y = 0; y < height; y++)
                    {
                        for (int x = 0; x < width; x++)
                        {
                            // Splits the row into three bands. With width 300, x = 150 lies in
                            // band 1, x % 100 = 50, and 50 / 100 × 63 = 31.5 truncates to 31, so
                            // the pixel is 31 << 5 = 0x03E0, green at half strength.
                            switch (x * 3 / width)
                            {
                                case 0:
                                    // Red band: a 0 to 31 ramp in bits 11 to 15. The green band
                                    // below uses bits 5 to 10 and the blue band bits 0 to 4.
                                    imageData_RGB565[(y * width + x)] = (ushort)((ushort)((float)(x % (width / 3.0f)) / (width / 3.0f) * 0x1F) << 11);
                                    break;
                                case 1:
                                    imageData_RGB565[(y * width + x)] = (ushort)((ushort)((float)(x % (width / 3.0f)) / (width / 3.0f) * 0x3F) << 5);
                                    break;
                                case 2:
                                    imageData_RGB565[(y * width + x)] = (ushort)((float)(x % (width / 3.0f)) / (width / 3.0f) * 0x1F);
                                    break;
                            }
                        }
                    }
                    drawingOnWriteableBitmap(imageData_RGB565);
                    break;
            }
        }

        /// <summary>
        /// Draws a 16-bit 5-6-5 buffer into a new bitmap at the current width and height; each row
        /// is width × 2 bytes long.
        /// </summary>
        private void drawingOnWriteableBitmap(ushort[] imageData)
        {
            try
            {
                WriteableBitmap writeableBitmap = new WriteableBitmap(width, height, 0, 0, PixelFormats.Bgr565, null);
                writeableBitmap.WritePixels(new Int32Rect(0, 0, width, height), imageData, width * 2, 0);//修改backbuffer位图
                myImage.Source = writeableBitmap;
                // Parameters:
                //   rect:
                //     发生改变的源位图部分的 Int32Rect 值。
                //
                //   pixels:
                //     应用到新像素值的像素颜色缓冲区数组。
                //
                //   stride:
                //     长度是传递数组中每一行字节数。
                //
                //   offset:
                //     像素数组中像素起始处的偏移量。
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Draws one byte per pixel as 8-bit gray; it also serves the unpacked 1-bit image.
        /// </summary>
        private void drawingOnWriteableBitmap(byte[] imageData)
        {
            try
            {
                WriteableBitmap writeableBitmap = new WriteableBitmap(width, height, 0, 0, PixelFormats.Gray8, null);
                writeableBitmap.WritePixels(new Int32Rect(0, 0, width, height), imageData, width, 0);//修改backbuffer位图
                myImage.Source = writeableBitmap;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Gray4 packs two pixels per byte, so each row is width / 2 bytes long.
        /// </summary>
        private void drawingGray4OnWriteableBitmap(byte[] imageData)
        {
            try
            {
                WriteableBitmap writeableBitmap = new WriteableBitmap(width, height, 0, 0, PixelFormats.Gray4, null);
                writeableBitmap.WritePixels(new Int32Rect(0, 0, width, height), imageData, width / 2, 0);//修改backbuffer位图
                myImage.Source = writeableBitmap;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Expands each bit into a whole gray byte, then draws that as 8-bit gray.
        /// </summary>
        private void drawingGray1OnWriteableBitmap(byte[] imageData)
        {
            try
            {
                byte[] tempDataPointer = new byte[width * height];
                for (int i = 0; i < width * height; i++)
                {
                    // Bit i sits in byte i / 8, highest bit first, so byte 0xAA gives pixels 255,
                    // 0, 255, 0 and so on. A set bit becomes white and a clear bit black.
                    if ((imageData[i / 8] & (0x80 >> (i % 8))) > 0) tempDataPointer[i] = 0xFF;
                    else tempDataPointer[i] = 0x00;
                }
                WriteableBitmap writeableBitmap = new WriteableBitmap(width, height, 0, 0, PixelFormats.Gray8, null);
                writeableBitmap.WritePixels(new Int32Rect(0, 0, width, height), tempDataPointer, width, 0);//修改backbuffer位图
                myImage.Source = writeableBitmap;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Shows the about window as a modal dialog owned by this window.
        /// </summary>
        private void About_Button_Click(object sender, RoutedEventArgs e)
        {
            AboutWindow aboutwindow = new AboutWindow();
            aboutwindow.Owner = this;
            aboutwindow.ShowDialog();
        }

        /// <summary>
        /// Ends the whole application once the main window has closed.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Resets both counters and drops any partly received frame.
        /// </summary>
        private void Clear_Button_Click(object sender, RoutedEventArgs e)
        {
            this.ReceiveCount_TextBlock.Text = "0";
            this.ReceiveFramesCount_TextBlock.Text = "0";
            receiveBufferList.Clear();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Saves the format choice so the constructor can restore it at the next start.
            Properties.Settings.Default.GRAY1 = GRAY1_radioButton.IsChecked.Value;
            Properties.Settings.Default.GRAY4 = GRAY4_radioButton.IsChecked.Value;
            Properties.Settings.Default.GRAY8 = GRAY8_radioButton.IsChecked.Value;
            Properties.Settings.Default.RGB565 = RGB565_radioButton.IsChecked.Value;

            // The sizes are saved as Int16; a size too large for that keeps the one saved before.
            if (short.TryParse(ImageWidth_TextBox.Text, out short imageWidth)) Properties.Settings.Default.ImageWidth = imageWidth;
            if (short.TryParse(ImageHeight_TextBox.Text, out short imageHeight)) Properties.Settings.Default.ImageHeight = imageHeight;

            // Indices are saved to match how the constructor restores them.
            Properties.Settings.Default.RateList = BaudRate_ComboBox.SelectedIndex;
            Properties.Settings.Default.ParityCom = Parity_ComboBox.SelectedIndex;
            Properties.Settings.Default.DataBits = DataBits_ComboBox.SelectedIndex;
            Properties.Settings.Default.StopBits = StopBits_ComboBox.SelectedIndex;
            Properties.Settings.Default.Save();//调用此方法才写入更改
        }
        #endregion
    }
}
