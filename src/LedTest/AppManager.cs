/*
 * Runs a configuration exchange with one LED display over UDP or a serial port. Set and Read build
 * an 83-byte frame with SetBuffer or ReadBuffer, reset recState, send the frame and wait for a
 * reply. UDP replies are polled through the shared LedClass by RecUdp, and serial replies arrive
 * through SerialPort_DataReceived. Both paths end in RecData, which stores the status in recState
 * and, for a read reply, copies the display's parameters into the static fields. All state is
 * static, so one exchange should finish before the next starts.
 */
using LedManager;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text;
using System.Windows.Forms;

namespace LedTest
{
    public static class AppManager
    {
        /// <summary>
        /// Set and Read reset it to 0 before sending; it stays 0 when no reply arrives in time, and
        /// a set reply may store other device codes here.
        /// </summary>
        public static byte recState = 0;//设置状态 0 未设置 49成功 50失败
        /// <summary>
        /// These fields are filled only by RecData from a read reply; inside Set and SetBuffer,
        /// parameters with the same names hide them, so a set leaves them untouched.
        /// </summary>
        public static int show;                 //开机显示
        public static int voice;                //语音模块(2.2.4)
        public static int device;               //接口设备
        public static string voiceContent;      //语音内容(2.2.4)
        public static int rs485BaudRate;          //RS485波特率(2.2.4)
        public static int unitHeight;           //单元板高度
        public static int colorOrder;           //颜色设置(2.2.4)
        /// <summary>
        /// ntpTime and timeZone are kept as decimal strings, unlike the int parameters Set takes
        /// for them.
        /// </summary>
        public static string ntpTime;           //NTP对时时间
        public static string timeZone;          //时区偏移
        public static bool errorEnable;            //异常显示开关
        public static string displayIndex;        //异常显示预案
        public static string errorTime;           //异常显示时间
        public static int errAction;              //异常处理方式
        public static void Set(int type, string ip, string port, int baudRate, int show, int voice, int device, string voiceContent, int rs485BaudRate, int unitHeight, int ntpTime, int timeZone, int colorOrder, byte errDisplay, int errorTime)
        {
            byte[] sendBuff = SetBuffer(show, voice, device, voiceContent, rs485BaudRate, unitHeight, ntpTime, timeZone, colorOrder, errDisplay, errorTime);
            recState = 0;
            switch (type)
            {
                case 0: //UDP
                    // The socket is recreated only when the target address changes, since
                    // MyUdpSocket sends to the address it was initialised with.
                    if (led.LedIp != ip)
                    {
                        led.LedIp = ip;
                        led.SocketInit();
                    }
                    led.SendData(sendBuff);
                    // RecUdp blocks the caller for up to about three seconds while it waits for
                    // the reply.
                    RecUdp();
                    break;
                case 1: //232串口
                    openCom(port, baudRate);
                    // openCom has already shown why the port did not open; nothing is sent.
                    if (!serialPort.IsOpen)
                        break;
                    // The handler is attached once, before writing, and removed in the handler, so
                    // one handler serves one reply.
                    serialPort.DataReceived -= new SerialDataReceivedEventHandler(SerialPort_DataReceived);
                    serialPort.DataReceived += new SerialDataReceivedEventHandler(SerialPort_DataReceived);
                    serialPort.Write(sendBuff, 0, sendBuff.Length);
                    // The reply is handled on the SerialPort event thread; this pause gives it
                    // time to arrive and be parsed, and recState can still change after Set
                    // returns if the reply is slower.
                    System.Threading.Thread.Sleep(3000);
                    break;
                default:
                    break;
            }
        }
        public static void Read(int type, string ip, string port, int baudRate)
        {
            // ReadBuffer is called with all its defaults, so every read sends the same frame.
            byte[] sendBuff = ReadBuffer();
            recState = 0;
            switch (type)
            {
                case 0: //UDP
                    if (led.LedIp != ip)
                    {
                        led.LedIp = ip;
                        led.SocketInit();
                    }
                    led.SendData(sendBuff);
                    RecUdp();
                    break;
                case 1: //232串口
                    openCom(port, baudRate);
                    if (!serialPort.IsOpen)
                        break;
                    serialPort.DataReceived -= new SerialDataReceivedEventHandler(SerialPort_DataReceived);
                    serialPort.DataReceived += new SerialDataReceivedEventHandler(SerialPort_DataReceived);
                    serialPort.Write(sendBuff, 0, sendBuff.Length);
                    System.Threading.Thread.Sleep(3000);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Every call shares this one LedClass and this one SerialPort; the port is closed after
        /// each serial reply and reopened by openCom.
        /// </summary>
        public static LedClass led = new LedClass();
        public static SerialPort serialPort = new SerialPort();
        /// <summary>
        /// Both branches apply the same 8N1 settings; an open port is closed first because
        /// SerialPort does not allow PortName to change while it is open. Any error is shown in a
        /// message box, and the caller's IsOpen check then skips the send.
        /// </summary>
        private static void openCom(string portName, int baudRate)
        {
            try
            {
                if (serialPort.IsOpen)
                {
                    serialPort.Close();
                    serialPort.PortName = portName;
                    serialPort.BaudRate = baudRate;
                    serialPort.StopBits = StopBits.One;
                    //数据位
                    serialPort.DataBits = 8;
                    //校验方式
                    serialPort.Parity = Parity.None;
                    serialPort.Open();
                }
                else
                {
                    serialPort.PortName = portName;
                    serialPort.BaudRate = baudRate;
                    serialPort.StopBits = StopBits.One;
                    //数据位
                    serialPort.DataBits = 8;
                    //校验方式
                    serialPort.Parity = Parity.None;
                    serialPort.Open();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private static void RecUdp()
        {
            // 300 polls 10 ms apart give roughly a three-second wait; only the first datagram of a
            // non-empty batch is parsed, and the rest are dropped.
            int times = 300;
            while (times > 0)
            {
                times--;
                List<byte[]> list = led.GetData();
                if (list.Count != 0)
                {
                    RecData(list[0]);
                    break;
                }
                System.Threading.Thread.Sleep(10);
            }
        }
        private static void SerialPort_DataReceived(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
        {
            //延时
            try
            {
                // If bytes are already waiting, the handler sleeps 1 s so the rest of the reply
                // can arrive, then reads whatever is buffered as one reply.
                int n = serialPort.BytesToRead;
                if (n > 0)
                {
                    System.Threading.Thread.Sleep(1000);
                }
                n = serialPort.BytesToRead;

                //定义一个和缓冲区大小相同的数组
                byte[] buff = new byte[n];
                //读取数据
                serialPort.Read(buff, 0, n);
                RecData(buff);
                // Because the handler detaches and closes the port after one reply, each Set or
                // Read has to go through openCom again.
                serialPort.DataReceived -= new SerialDataReceivedEventHandler(SerialPort_DataReceived);
                serialPort.Close();
            }
            catch
            {
                MessageBox.Show("串口打开失败");
                serialPort.DataReceived -= new SerialDataReceivedEventHandler(SerialPort_DataReceived);
                serialPort.Close();
            }

        }
        /// <summary>
        /// Frame layout, shared with ReadBuffer: bytes 0-3 header, 4-7 length 83 little-endian (53
        /// 00 00 00), 8 function code, 9-12 version, 13-16 start address 64 (40 00 00 00), 17-26
        /// unit type, encoding, valid position and reserved, 27-34 the eight parameter bytes, 35-66
        /// voice text, 67-68 NTP time, 69 time zone, 70-80 the fixed bytes 0x16-0x20, 81-82 FF FF.
        /// </summary>
        private static byte[] SetBuffer(int show, int voice, int device, string voiceContent, int rs485BaudRate, int unitHeight, int ntpTime, int timeZone, int colorOrder, byte errDisplay, int errorTime)
        {
            byte[] sendBuff = new byte[1024];
            byte[] gb2312VoiceContent = System.Text.Encoding.GetEncoding("gb2312").GetBytes(voiceContent);

            int dataLen = 83;
            int dataAddr = 64;
            int nIndex = 0;//数组下标
            sendBuff[nIndex++] = 0xfe;
            sendBuff[nIndex++] = 0x5c;
            sendBuff[nIndex++] = 0x4b;
            sendBuff[nIndex++] = 0x89;
            sendBuff[nIndex++] = (byte)dataLen;//数据长度
            sendBuff[nIndex++] = (byte)(dataLen >> 8);//数据长度
            sendBuff[nIndex++] = (byte)(dataLen >> 16);//数据长度
            sendBuff[nIndex++] = (byte)(dataLen >> 24);//数据长度
            sendBuff[nIndex++] = 0xf5;//功能码设置
            sendBuff[nIndex++] = 0x01;//版本
            sendBuff[nIndex++] = 0x02;//版本
            sendBuff[nIndex++] = 0x03;//版本
            sendBuff[nIndex++] = 0x04;//版本
            sendBuff[nIndex++] = (byte)dataAddr;//数据起始地址
            sendBuff[nIndex++] = (byte)(dataAddr >> 8);//数据起始地址
            sendBuff[nIndex++] = (byte)(dataAddr >> 16);//数据起始地址
            sendBuff[nIndex++] = (byte)(dataAddr >> 24);//数据起始地址
            sendBuff[nIndex++] = 0x02; //数据单元类型
            sendBuff[nIndex++] = 0x02;//数据单元编码方式
            sendBuff[nIndex++] = 0x00; //数据有效位置
            sendBuff[nIndex++] = 0x00;
            sendBuff[nIndex++] = 0x00;
            sendBuff[nIndex++] = 0x00;
            sendBuff[nIndex++] = 0x00; //保留
            sendBuff[nIndex++] = 0x00; //保留
            sendBuff[nIndex++] = 0x00; //保留
            sendBuff[nIndex++] = 0x00;//保留
            // Each (byte) cast keeps only the low 8 bits, so a value above 255 wraps; for example,
            // 300 becomes 44.
            sendBuff[nIndex++] = (byte)show;
            sendBuff[nIndex++] = (byte)voice;
            sendBuff[nIndex++] = (byte)device;
            sendBuff[nIndex++] = (byte)rs485BaudRate;
            sendBuff[nIndex++] = (byte)unitHeight;
            sendBuff[nIndex++] = (byte)colorOrder;
            sendBuff[nIndex++] = (byte)errDisplay;
            sendBuff[nIndex++] = (byte)errorTime;
            // The GB2312 text always fills exactly 32 bytes: longer text is cut at 32 bytes and
            // shorter text is zero-padded, so three Chinese characters take 6 bytes followed by 26
            // zeros.
            for (int k = 0; k < 32; k++)
            {
                if (k < gb2312VoiceContent.Length)
                {
                    sendBuff[nIndex++] = gb2312VoiceContent[k];
                }
                else
                {
                    sendBuff[nIndex++] = 0;
                }
            }
            // ntpTime goes out as two little-endian bytes, e.g. 300 gives 2C 01; only the low byte
            // of timeZone is kept.
            sendBuff[nIndex++] = (byte)ntpTime;
            sendBuff[nIndex++] = (byte)(ntpTime >> 8);
            sendBuff[nIndex++] = (byte)timeZone;
            sendBuff[nIndex++] = 0x16;
            sendBuff[nIndex++] = 0x17;
            sendBuff[nIndex++] = 0x18;
            sendBuff[nIndex++] = 0x19;
            sendBuff[nIndex++] = 0x1a;
            sendBuff[nIndex++] = 0x1b;
            sendBuff[nIndex++] = 0x1c;
            sendBuff[nIndex++] = 0x1d;
            sendBuff[nIndex++] = 0x1e;
            sendBuff[nIndex++] = 0x1f;
            sendBuff[nIndex++] = 0x20;
            sendBuff[nIndex++] = 0xff;
            sendBuff[nIndex++] = 0xff;
            // nIndex ends at 27 + 8 + 32 + 3 + 11 + 2 = 83, matching dataLen, and only those bytes
            // of the 1024-byte scratch array are returned.
            byte[] buff = new byte[nIndex];
            Array.Copy(sendBuff, 0, buff, 0, nIndex);
            return buff;
        }
        /// <summary>
        /// Builds the read request with the same layout and length as SetBuffer, but with function
        /// code 0xf6 and the fixed bytes 0x11 0x12 where SetBuffer puts errDisplay and errorTime.
        /// </summary>
        private static byte[] ReadBuffer(int show = 1, int voice = 1, int device = 0, string voiceContent = "", int rs485BaudRate = 1, int unitHeight = 0, int colorOrder = 0, int ntpTime = 60, int timeZone = 8)
        {
            byte[] sendBuff = new byte[1024];
            byte[] gb2312VoiceContent = System.Text.Encoding.GetEncoding("gb2312").GetBytes(voiceContent);

            int dataLen = 83;

            int dataAddr = 64;
            int nIndex = 0;//数组下标
            sendBuff[nIndex++] = 0xfe;
            sendBuff[nIndex++] = 0x5c;
            sendBuff[nIndex++] = 0x4b;
            sendBuff[nIndex++] = 0x89;
            sendBuff[nIndex++] = (byte)dataLen;//数据长度
            sendBuff[nIndex++] = (byte)(dataLen >> 8);//数据长度
            sendBuff[nIndex++] = (byte)(dataLen >> 16);//数据长度
            sendBuff[nIndex++] = (byte)(dataLen >> 24);//数据长度
            sendBuff[nIndex++] = 0xf6;//功能码读取
            sendBuff[nIndex++] = 0x01;//版本
            sendBuff[nIndex++] = 0x02;//版本
            sendBuff[nIndex++] = 0x03;//版本
            sendBuff[nIndex++] = 0x04;//版本
            sendBuff[nIndex++] = (byte)dataAddr;//数据起始地址
            sendBuff[nIndex++] = (byte)(dataAddr >> 8);//数据起始地址
            sendBuff[nIndex++] = (byte)(dataAddr >> 16);//数据起始地址
            sendBuff[nIndex++] = (byte)(dataAddr >> 24);//数据起始地址
            sendBuff[nIndex++] = 0x02; //数据单元类型
            sendBuff[nIndex++] = 0x02;//数据单元编码方式
            sendBuff[nIndex++] = 0x00; //数据有效位置
            sendBuff[nIndex++] = 0x00;
            sendBuff[nIndex++] = 0x00;
            sendBuff[nIndex++] = 0x00;
            sendBuff[nIndex++] = 0x00; //保留
            sendBuff[nIndex++] = 0x00; //保留
            sendBuff[nIndex++] = 0x00; //保留
            sendBuff[nIndex++] = 0x00;//保留
            sendBuff[nIndex++] = (byte)show;
            sendBuff[nIndex++] = (byte)voice;
            sendBuff[nIndex++] = (byte)device;
            sendBuff[nIndex++] = (byte)rs485BaudRate;
            sendBuff[nIndex++] = (byte)unitHeight;
            sendBuff[nIndex++] = (byte)colorOrder;
            sendBuff[nIndex++] = 0x11;
            sendBuff[nIndex++] = 0x12;
            for (int k = 0; k < 32; k++)
            {
                if (k < gb2312VoiceContent.Length)
                {
                    sendBuff[nIndex++] = gb2312VoiceContent[k];
                }
                else
                {
                    sendBuff[nIndex++] = 0;
                }
            }
            sendBuff[nIndex++] = (byte)ntpTime;
            sendBuff[nIndex++] = (byte)(ntpTime >> 8);
            sendBuff[nIndex++] = (byte)timeZone;
            sendBuff[nIndex++] = 0x16;
            sendBuff[nIndex++] = 0x17;
            sendBuff[nIndex++] = 0x18;
            sendBuff[nIndex++] = 0x19;
            sendBuff[nIndex++] = 0x1a;
            sendBuff[nIndex++] = 0x1b;
            sendBuff[nIndex++] = 0x1c;
            sendBuff[nIndex++] = 0x1d;
            sendBuff[nIndex++] = 0x1e;
            sendBuff[nIndex++] = 0x1f;
            sendBuff[nIndex++] = 0x20;
            sendBuff[nIndex++] = 0xff;
            sendBuff[nIndex++] = 0xff;
            byte[] buff = new byte[nIndex];
            Array.Copy(sendBuff, 0, buff, 0, nIndex);
            return buff;
        }
        /// <summary>
        /// Parses a reply by the same offsets as the request frame: byte 8 is the function code,
        /// byte 17 the set status, bytes 27-34 the parameters, 35-66 the voice text and 67-69 the
        /// NTP time and zone. A byte of 255 means unset and selects the DefaultParm value.
        /// </summary>
        private static void RecData(byte[] recBuff)
        {
            // At least 18 bytes are needed so that byte 17 exists; anything shorter counts as
            // failure 50.
            if (recBuff.Length < 18)
            {
                recState = 50; //失败
                return; //接收值不完整
            }
            if (recBuff[8] == 0xf5) //设置状态
            {
                //error 返回值 （11：设置 数据信息类型错误 12：设置数据有效内容无效 13：编码格式错误 49:设置成功 50：设置失败
                recState = recBuff[17];
            }
            else if (recBuff[8] == 0xf6) //读取状态
            {
                // A read reply must be a full 83-byte frame before any offset is read.
                if (recBuff.Length < 83)
                {
                    recState = 50;
                    return; //接收的数据长度小于设置的长度
                }
                recState = 49;//读取参数成功
                show = recBuff[27] == 255 ? DefaultParm.SHOW : recBuff[27];
                voice = recBuff[28] == 255 ? DefaultParm.VOICE_MODE : recBuff[28];
                device = recBuff[29] == 255 ? DefaultParm.DRIVER : recBuff[29];
                rs485BaudRate = recBuff[30] == 255 ? DefaultParm.RS485 : recBuff[30];
                unitHeight = recBuff[31] == 255 ? DefaultParm.UNIT : recBuff[31];
                colorOrder = recBuff[32] == 255 ? DefaultParm.COLOR : recBuff[32];
                // Byte 33 packs the error settings: bits 6-7 equal to 01 disable them, bits 4-5
                // give errAction and bits 0-3 give displayIndex, so 0x52 means disabled, action 1,
                // index 2; byte 34 is the time.
                if (recBuff[33] != 255 && recBuff[34] != 255)
                {
                    if (recBuff[33] >> 6==1)
                    {
                        errorEnable = false;
                    }
                    else
                    {
                        errorEnable = true;
                    }                 
                    displayIndex = Convert.ToString(recBuff[33] & 0x0f);
                    errorTime = Convert.ToString(recBuff[34]);
                    errAction = (recBuff[33] & 0x30)>>4;
                }
                else
                {
                    errorEnable = true;
                    displayIndex = DefaultParm.DISPLAY_INDEX;
                    errorTime = DefaultParm.ERROR_TIME;
                    errAction = DefaultParm.NORMAL_ACTION;
                }
                if (recBuff[28] == 255)
                {
                    ntpTime = DefaultParm.NTP_TIME;
                    timeZone = DefaultParm.NTP_TIMEZONE;
                }
                // The NTP time is little-endian across bytes 67-68, so 2C 01 gives "300"; if any
                // of the three bytes is 255, voice, ntpTime and timeZone all fall back to their
                // defaults.
                if (recBuff[67] != 255 && recBuff[68] != 255 && recBuff[69] != 255)
                {
                    ntpTime = Convert.ToString(recBuff[68] << 8 | recBuff[67]);
                    timeZone = Convert.ToString(recBuff[69]);
                }
                else
                {
                    voice = DefaultParm.VOICE_MODE;
                    ntpTime = DefaultParm.NTP_TIME;
                    timeZone = DefaultParm.NTP_TIMEZONE;
                }
                byte[] gb2312Buff = new byte[32];
                // Bytes 35-66 are the 32-byte GB2312 voice field that SetBuffer writes.
                Array.Copy(recBuff, 35, gb2312Buff, 0, 32);
                // Unused bytes after the text are zero and are trimmed from the string.
                voiceContent = System.Text.Encoding.GetEncoding("gb2312").GetString(gb2312Buff).TrimEnd('\0');
            }
        }

    }
}
