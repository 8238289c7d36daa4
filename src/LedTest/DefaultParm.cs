/*
 * Holds constant defaults; RecData assigns the parameter ones whenever a read reply carries 255
 * for a setting.
 */
namespace LedTest
{
    public class DefaultParm
    {
        public const string IP = "192.168.0.80";
        public const int COM = 0;//选中COM1
        public const int BAUDRATE232 = 0;
        public const int DRIVER = 0; //GB2312
        public const int SHOW = 2; //正常显示
        public const int RS485 = 1; //速率9600bps
        public const int UNIT = 0; //1.5M标准高度
        public const int COLOR = 0; //BGR顺序
        /// <summary>
        /// The display-index, error-time and NTP values are strings because the AppManager fields
        /// they replace are strings.
        /// </summary>
        public const string DISPLAY_INDEX = "1"; //异常显示预案
        public const string ERROR_TIME = "6"; //异常显示时间
        public const int NORMAL_ACTION = 1;//异常后自动退出异常显示
        public const int VOICE_MODE = 1; //定时播放
        public const string VOICE_CONTENT = "";
        public const string NTP_SERVER = "ntp.aliyun.com";
        public const string NTP_TIME = "60";
        public const string NTP_TIMEZONE = "8";
    }
}
