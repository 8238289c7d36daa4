/*
 * Runs MainForm as a user would against the card program in the AppManager collection. A first
 * window must open with the DefaultParm values; the test then changes every field and presses Set.
 * A second, fresh window presses Read and must show the changed values. Those values can only come
 * from the card's memory, since the second window's controls start at the defaults.
 */
using Xunit;

namespace LedTest.Tests
{
    [Collection("AppManager")]
    public class MainFormTests
    {
        /// <summary>
        /// The order matches ReadValues in AppManagerTests.
        /// </summary>
        private static string Values(MainForm f)
        {
            return string.Join("|", f.cbShow.SelectedIndex, f.cbVoice.SelectedIndex, f.cbDevice.SelectedIndex, f.tbVoiceContent.Text, f.cbRs485.SelectedIndex, f.cbUnit.SelectedIndex, f.cbColor.SelectedIndex, f.tbNtpTime.Text, f.tbTimeZone.Text, f.chkErrorEnable.Checked, f.tbDisplayIndex.Text, f.tbErrorTime.Text, f.cbErrAction.SelectedIndex);
        }

        [Fact]
        public void SetAndReadThroughTheWindow()
        {
            using (MainForm form = new MainForm())
            {
                // PerformClick raises Click only for a button that can be selected, which needs
                // the form shown.
                form.Show();
                Assert.Equal(string.Join("|", DefaultParm.SHOW, DefaultParm.VOICE_MODE, DefaultParm.DRIVER, DefaultParm.VOICE_CONTENT, DefaultParm.RS485, DefaultParm.UNIT, DefaultParm.COLOR, DefaultParm.NTP_TIME, DefaultParm.NTP_TIMEZONE, true, DefaultParm.DISPLAY_INDEX, DefaultParm.ERROR_TIME, DefaultParm.NORMAL_ACTION), Values(form));
                // cbBaud is compared by index, since DefaultParm.BAUDRATE232 is an index into the
                // baud list.
                Assert.Equal(new object[] { 0, DefaultParm.IP, DefaultParm.BAUDRATE232 }, new object[] { form.cbType.SelectedIndex, form.tbIp.Text, form.cbBaud.SelectedIndex });
                form.tbIp.Text = "127.0.0.1";
                form.cbShow.SelectedIndex = 0;
                form.cbVoice.SelectedIndex = 0;
                form.cbDevice.SelectedIndex = 1;
                form.tbVoiceContent.Text = "欢迎";
                form.cbRs485.SelectedIndex = 2;
                form.cbUnit.SelectedIndex = 1;
                form.cbColor.SelectedIndex = 3;
                form.tbNtpTime.Text = "600";
                form.tbTimeZone.Text = "7";
                form.chkErrorEnable.Checked = false;
                form.tbDisplayIndex.Text = "2";
                form.tbErrorTime.Text = "9";
                form.cbErrAction.SelectedIndex = 3;
                // An unchecked box, action 3 and plan 2 pack into the error byte 0x40|0x30|0x02 =
                // 0x72.
                form.btnSet.PerformClick();
                Assert.Equal("设置成功", form.lblState.Text);
            }
            using (MainForm form = new MainForm())
            {
                form.Show();
                form.tbIp.Text = "127.0.0.1";
                form.btnRead.PerformClick();
                Assert.Equal("读取成功", form.lblState.Text);
                // The error byte read back splits into False, 2 and 3 again.
                Assert.Equal("0|0|1|欢迎|2|1|3|600|7|False|2|9|3", Values(form));
            }
        }
    }
}
