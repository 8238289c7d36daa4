/*
 * Builds a window of label and control pairs whose starting values come from DefaultParm, and
 * passes what the user picks to the static AppManager. Set packs the fields into one
 * AppManager.Set call, with the error display options folded into one byte. Read calls
 * AppManager.Read and copies AppManager's fields back into the controls only when recState is 49.
 * After either call, ShowState turns the recState left by that call into the status line. For most
 * combo boxes the selected index, not the text, is the value sent.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;

namespace LedTest
{
    /// <summary>
    /// 主窗口: 选择通讯方式, 向控制卡设置或读取参数; 控件在代码中排布, 初值取自 DefaultParm。
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// Each Add fills a label cell and a control cell, so four columns hold two label and
        /// control pairs per row; lblState later spans a whole row.
        /// </summary>
        private TableLayoutPanel table = new TableLayoutPanel { ColumnCount = 4, AutoSize = true, Dock = DockStyle.Fill };
        internal ComboBox cbType, cbCom, cbBaud, cbShow, cbVoice, cbDevice, cbRs485, cbUnit, cbColor, cbErrAction;
        internal TextBox tbIp, tbVoiceContent, tbNtpTime, tbTimeZone, tbDisplayIndex, tbErrorTime;
        internal CheckBox chkErrorEnable;
        internal Button btnSet, btnRead;
        internal Label lblState = new Label { AutoSize = true };

        public MainForm()
        {
            Text = "LED控制卡参数";
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            cbType = Combo("通讯方式", ComboBoxStyle.DropDownList, 0, "UDP", "RS232 串口");
            tbIp = Add("IP地址", new TextBox { Text = DefaultParm.IP });
            // DropDown lets the user type a port that GetPortNames did not list. The default index
            // is applied only when that many ports exist; otherwise nothing is selected and
            // cbCom.Text starts empty.
            cbCom = Combo("串口", ComboBoxStyle.DropDown, DefaultParm.COM, SerialPort.GetPortNames());
            // The default is an index into this list, while Set and Read parse the selected text;
            // for example, index 1 sends 19200.
            cbBaud = Combo("波特率", ComboBoxStyle.DropDownList, DefaultParm.BAUDRATE232, "9600", "19200", "38400", "57600", "115200");
            cbShow = Combo("开机显示", DefaultParm.SHOW, "正常显示");
            cbVoice = Combo("语音模块", DefaultParm.VOICE_MODE, "定时播放");
            cbDevice = Combo("接口设备", DefaultParm.DRIVER, "GB2312");
            tbVoiceContent = Add("语音内容", new TextBox { Text = DefaultParm.VOICE_CONTENT });
            cbRs485 = Combo("RS485波特率", DefaultParm.RS485, "9600bps");
            cbUnit = Combo("单元板高度", DefaultParm.UNIT, "1.5M标准高度");
            cbColor = Combo("颜色设置", DefaultParm.COLOR, "BGR顺序");
            // The NTP server box is not kept in a field, and Set does not send it.
            Add("NTP服务器", new TextBox { Text = DefaultParm.NTP_SERVER, ReadOnly = true });
            tbNtpTime = Add("NTP对时时间", new TextBox { Text = DefaultParm.NTP_TIME });
            tbTimeZone = Add("时区偏移", new TextBox { Text = DefaultParm.NTP_TIMEZONE });
            // Checked means the error display is on; Set turns an unchecked box into the 0x40 bit.
            chkErrorEnable = Add("异常显示开关", new CheckBox { Checked = true });
            tbDisplayIndex = Add("异常显示预案", new TextBox { Text = DefaultParm.DISPLAY_INDEX });
            tbErrorTime = Add("异常显示时间", new TextBox { Text = DefaultParm.ERROR_TIME });
            cbErrAction = Combo("异常处理方式", DefaultParm.NORMAL_ACTION, "异常后自动退出异常显示");
            // Buttons get an empty label so each still takes two cells and the grid stays aligned.
            btnSet = Add("", new Button { Text = "设置" });
            btnRead = Add("", new Button { Text = "读取" });
            table.Controls.Add(lblState);
            table.SetColumnSpan(lblState, 4);
            btnSet.Click += btnSet_Click;
            btnRead.Click += btnRead_Click;
            Controls.Add(table);
        }

        private T Add<T>(string label, T control) where T : Control
        {
            table.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left });
            control.Width = 200;
            table.Controls.Add(control);
            return control;
        }

        private ComboBox Combo(string label, ComboBoxStyle style, int index, params object[] items)
        {
            ComboBox cb = Add(label, new ComboBox { DropDownStyle = style });
            cb.Items.AddRange(items);
            // The guard keeps an out-of-range default from throwing; the box is then left with
            // SelectedIndex -1.
            if (index < items.Length)
                cb.SelectedIndex = index;
            return cb;
        }

        /// <summary>
        /// 选项的下标即发送的值; 默认项写出 DefaultParm 注释中的含义。
        /// </summary>
        private ComboBox Combo(string label, int index, string meaning)
        {
            // For example, index 2 with meaning 正常显示 gives the items 0, 1, 2 正常显示, 3. A default of
            // 4 or more marks no item and selects nothing.
            return Combo(label, ComboBoxStyle.DropDownList, index, Enumerable.Range(0, 4).Select(i => (object)(i == index ? i + " " + meaning : i.ToString())).ToArray());
        }

        private void btnSet_Click(object sender, EventArgs e)
        {
            // In the error byte below, shift binds tighter than & and & tighter than |. The byte
            // is therefore the off bit 0x40, the action index in bits 4-5 and the plan number
            // masked to four bits. Unchecked, action 2 and plan 3 give 0x40|0x20|0x03 = 0x63, and
            // a plan of 18 is sent as 2.
            try
            {
                // 异常显示字节: 高两位 01 为关闭, 第4-5位为异常处理方式, 低四位为异常显示预案
                byte errDisplay = (byte)((chkErrorEnable.Checked ? 0 : 0x40) | cbErrAction.SelectedIndex << 4 | int.Parse(tbDisplayIndex.Text) & 0x0f);
                // Any int.Parse failure throws before anything is sent and lands in the catch.
                // cbType's index picks UDP (0) or RS232 (1).
                AppManager.Set(cbType.SelectedIndex, tbIp.Text, cbCom.Text, int.Parse(cbBaud.Text), cbShow.SelectedIndex, cbVoice.SelectedIndex, cbDevice.SelectedIndex, tbVoiceContent.Text, cbRs485.SelectedIndex, cbUnit.SelectedIndex, int.Parse(tbNtpTime.Text), int.Parse(tbTimeZone.Text), cbColor.SelectedIndex, errDisplay, int.Parse(tbErrorTime.Text));
                ShowState("设置");
            }
            catch (Exception ex)
            {
                // On an exception the status label keeps its previous text.
                MessageBox.Show(ex.Message);
            }
        }

        private void btnRead_Click(object sender, EventArgs e)
        {
            try
            {
                AppManager.Read(cbType.SelectedIndex, tbIp.Text, cbCom.Text, int.Parse(cbBaud.Text));
                // Only a 49 reply overwrites the controls; on any other state they keep what the
                // user entered. A read value beyond 0-3 makes SelectedIndex throw, which skips the
                // remaining fields and ShowState.
                if (AppManager.recState == 49)
                {
                    cbShow.SelectedIndex = AppManager.show;
                    cbVoice.SelectedIndex = AppManager.voice;
                    cbDevice.SelectedIndex = AppManager.device;
                    tbVoiceContent.Text = AppManager.voiceContent;
                    cbRs485.SelectedIndex = AppManager.rs485BaudRate;
                    cbUnit.SelectedIndex = AppManager.unitHeight;
                    cbColor.SelectedIndex = AppManager.colorOrder;
                    tbNtpTime.Text = AppManager.ntpTime;
                    tbTimeZone.Text = AppManager.timeZone;
                    chkErrorEnable.Checked = AppManager.errorEnable;
                    tbDisplayIndex.Text = AppManager.displayIndex;
                    tbErrorTime.Text = AppManager.errorTime;
                    cbErrAction.SelectedIndex = AppManager.errAction;
                }
                ShowState("读取");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 49 and 50 are success and failure, and 11 to 13 are the listed data errors. 0 means
        /// nothing came back, and any other code is shown as a number.
        /// </summary>
        private void ShowState(string action)
        {
            switch (AppManager.recState)
            {
                case 49: lblState.Text = action + "成功"; break;
                case 50: lblState.Text = action + "失败"; break;
                case 11: lblState.Text = "数据信息类型错误"; break;
                case 12: lblState.Text = "数据有效内容无效"; break;
                case 13: lblState.Text = "编码格式错误"; break;
                case 0: lblState.Text = action + "无应答"; break;
                default: lblState.Text = action + "返回 " + AppManager.recState; break;
            }
        }
    }
}
