using System.Linq;
using System.Threading;
using System.Windows.Forms;
using LedManager;
using Xunit;

namespace LedTest.Tests
{
    /// <summary>
    /// AppManager 是静态的: 用它的测试都在这一组里, 不同时运行; 控制卡替身在本进程的后台线程中应答 127.0.0.1:8800。
    /// </summary>
    [CollectionDefinition("AppManager")]
    public class CardCollection : ICollectionFixture<CardCollection.Card>
    {
        public class Card
        {
            public Card()
            {
                // The thread is a background thread, so the endless receive loop does not keep the
                // test process alive.
                new Thread(LedCard.Program.Main) { IsBackground = true }.Start();
                // Gives the card thread time to bind port 8800 before the first request is sent.
                Thread.Sleep(500);
            }
        }
    }

    [Collection("AppManager")]
    public class AppManagerTests
    {
        private static string ReadValues()
        {
            AppManager.Read(0, "127.0.0.1", "", 9600);
            Assert.Equal(49, AppManager.recState);
            // The fields are joined in the same order as MainFormTests.Values, so expected strings
            // read alike in both classes.
            return string.Join("|", AppManager.show, AppManager.voice, AppManager.device, AppManager.voiceContent, AppManager.rs485BaudRate, AppManager.unitHeight, AppManager.colorOrder, AppManager.ntpTime, AppManager.timeZone, AppManager.errorEnable, AppManager.displayIndex, AppManager.errorTime, AppManager.errAction);
        }

        [Fact]
        public void SetThenReadOverUdpGivesEachValueBack()
        {
            // 0x63: 异常显示关闭(01), 处理方式 2, 预案 3
            AppManager.Set(0, "127.0.0.1", "", 9600, 1, 0, 1, "欢迎光临", 3, 1, 300, 9, 2, 0x63, 10);
            Assert.Equal(49, AppManager.recState);
            // 0x63 decodes to errorEnable False, displayIndex 3 and errAction 2; these are the
            // error fields near the end of the string.
            Assert.Equal("1|0|1|欢迎光临|3|1|2|300|9|False|3|10|2", ReadValues());
        }

        [Fact]
        public void UnsetFieldsReadAsDefaults()
        {
            // 255 is erased memory; with the time bytes unset, voice 0 is forced back to 1.
            AppManager.Set(0, "127.0.0.1", "", 9600, 255, 0, 255, "", 255, 255, 0xffff, 255, 255, 0xff, 255);
            Assert.Equal("2|1|0||1|0|0|60|8|True|1|6|1", ReadValues());
        }

        [Fact]
        public void NoCardLeavesRecStateZero()
        {
            AppManager.Read(0, "127.0.0.2", "", 9600);
            Assert.Equal(0, AppManager.recState);
        }

        [Fact]
        public void ReadBeforeSocketInitStillReachesTheCard()
        {
            AppManager.led = new LedClass { LedIp = "127.0.0.1" };
            AppManager.Read(0, "127.0.0.1", "", 9600);
            Assert.Equal(49, AppManager.recState);
        }

        [Fact]
        public void SerialPortThatWillNotOpenIsNoReply()
        {
            // 打不开的串口只在消息框中报告; 计时器替用户关掉消息框
            var timer = new System.Windows.Forms.Timer { Interval = 300 };
            // ToArray copies OpenForms first, because closing a form removes it from that
            // collection during enumeration.
            timer.Tick += (sender, e) => { foreach (Form form in Application.OpenForms.Cast<Form>().ToArray()) form.Close(); };
            timer.Start();
            // Type 1 takes the serial path; COM99 is expected not to open.
            AppManager.Read(1, "", "COM99", 9600);
            timer.Stop();
            // A port that fails to open leaves the same state as no reply.
            Assert.Equal(0, AppManager.recState);
        }
    }
}
