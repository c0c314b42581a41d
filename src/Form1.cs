/*
 * A serial terminal built on the scomm_func calls: it lists the system's ports, opens one at a
 * chosen baud rate, shows received bytes in the text box, sends typed characters one byte at a
 * time, writes a fixed command string, and sends a file through sio_FtYmodemTx on a worker thread.
 * The port must be opened through btnOpenPort_Click first; until then the send, command and typing
 * paths only log a message or do nothing. Shared flags coordinate the threads: g_bFileSending
 * keeps the receive callback and the keyboard off the port during a transfer, and FileTx polls
 * g_bFileTxCanceld and g_bIsFormClosed to abort one. Work on the callback and worker threads
 * reaches the controls only through Invoke.
 */
using System;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Resources;
using System.Threading;
using System.IO.Ports;

namespace Pcomm
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Set by the Cancel button and cleared before each send; while it is true, FileTx returns
        /// -1 on its next call.
        /// </summary>
        bool g_bFileTxCanceld = false;
        /// <summary>
        /// Set once when the form starts closing and never cleared, so a running transfer stops at
        /// its next FileTx call.
        /// </summary>
        bool g_bIsFormClosed = false;

        /// <summary>
        /// Port number passed to every scomm_func call; replaced by the digits parsed from the
        /// selected port name when the port opens.
        /// </summary>
        int g_Port = 21;

        bool g_bIsPortOpen = false;

        /// <summary>
        /// True for the whole run of SendFile and set on the worker thread; the receive callback
        /// and the key handler check it.
        /// </summary>
        bool g_bFileSending = false;

        /// <summary>
        /// One delegate instance, created in the constructor and registered with sio_cnt_irq on
        /// each open; the field keeps it reachable while it is registered.
        /// </summary>
        scomm_func.pEvent pPortRecv;


        public Form1()
        {
            InitializeComponent();
            FormClosing += Form1_FormClosing;
            // The port list is filled before the form is shown; an empty list only logs a message
            // and leaves no selection.
            if (!ComGetPorts())
            {
                rtxbMsgAppend("未发现有效端口!\r\n", Color.Red);
            }
            pPortRecv = new scomm_func.pEvent(PortRecvEvent);
            // Matches an item by its string, so 115200 is preselected in the list.
            cbxBaudrate.SelectedItem = "115200";
        }

        // 串口回调函数
        private void PortRecvEvent(Int32 port)
        {
            // Nothing is read while a file is sent, so the YMODEM replies stay for sio_FtYmodemTx.
            if (g_bIsPortOpen && !g_bFileSending)
            {
                Int32 rxCnt = 0;
                Byte[] buffer;

                string str = null;

                // Reads only as many bytes as the input queue reports, so sio_read gets a buffer
                // of exactly that size.
                rxCnt = scomm_func.sio_iqueue(g_Port);

                if (rxCnt > 0)
                {
                    buffer = new Byte[rxCnt];
                    scomm_func.sio_read(g_Port, buffer, rxCnt);
                    str = Encoding.Default.GetString(buffer);

                    // Invoke blocks this callback until the UI thread has appended the text.
                    this.Invoke(new Action(() =>
                    {
                        rtxbMsgAppend(str, Color.Black);
                    }));
                }
            }
        }

        private bool ComGetPorts()
        {
            string[] ports = SerialPort.GetPortNames();
            cbxPort.Items.Clear();

            if (ports.Length > 0)
            {
                for (int i = 0; i < ports.Length; i++)
                {
                    cbxPort.Items.Add(ports[i]);
                }
                cbxPort.SelectedIndex = 0;

                return true;
            }
            else
            {
                // With no selection, btnOpenPort_Click reports an invalid port instead of opening
                // one.
                cbxPort.SelectedIndex = -1;
                return false;
            }
        }


        private void btnSendFile_Click(object sender, EventArgs e)
        {
            if (g_bIsPortOpen)
            {
                OpenFileDialog ofd = new OpenFileDialog();
                ofd.Filter = "镜像文件|*.bin|所有文件|*.*";
                ofd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                ofd.RestoreDirectory = true;
                ofd.FilterIndex = 1;
                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    rtxbMsgAppend("打开文件 \"" + ofd.FileName + "\"  [" + ofd.SafeFileName + "]\r\n", Color.Black);
                    // Open/close, IAP and Send stay disabled until SendFile re-enables them;
                    // Cancel stays usable.
                    btnOpenPort.Enabled = false;
                    btnStartIap.Enabled = false;
                    btnSendFile.Enabled = false;
                    g_bFileTxCanceld = false;
                    SetProcessValue(0);

                    // The transfer runs off the UI thread so that thread is free for the Invoke
                    // calls from FileTx; a background thread does not keep the process alive.
                    new Thread(new ParameterizedThreadStart(SendFile)) { Name = "SendFile", IsBackground = true }.Start(ofd.FileName);
                }
            }
            else
            {
                rtxbMsgAppend("串口未打开, 请打开串口!\r\n", Color.Red);
            }
        }


        private void SendFile(object fn)
        {
            Int32 retCode = 0;
            string strMsg = null;
            Color txtColor;

            g_bFileSending = true;

            // A failed flush skips the transfer and goes straight to the failure message.
            retCode = scomm_func.sio_flush(g_Port, 1);
            if (retCode == scomm_func.SIO_OK)
            {
                // FileTx is called back during the transfer for progress and cancelling; the
                // return code selects the message below.
                retCode = scomm_func.sio_FtYmodemTx(g_Port, fn.ToString(), new scomm_func.pFileTx(FileTx), 27);

                switch (retCode)
                {
                    case scomm_func.SIO_OK:
                        this.Invoke(new Action(() =>
                        {
                            // The bar is set to full on success, since the last progress call may
                            // have left it short.
                            SetProcessValue(pbarSend.Maximum);                          
                        }));
                        txtColor = Color.Green;
                        strMsg = "发送完成!\r\n";
                        break;
                    case -1:
                        txtColor = Color.Red;
                        strMsg = "发送失败: 非法端口!\r\n";
                        break;
                    case -2:
                        txtColor = Color.Red;
                        strMsg = "发送失败: 超时!\r\n";
                        break;
                    case -4:
                        txtColor = Color.Blue;
                        strMsg = "已经取消发送!\r\n";
                        break;
                    case -5:
                        txtColor = Color.Red;
                        strMsg = "发送失败: 无法打开文件!\r\n";
                        break;
                    case -6:
                        txtColor = Color.Blue;
                        strMsg = "已经被按键取消发送!\r\n";
                        break;
                    case -10:
                        txtColor = Color.Red;
                        strMsg = "发送失败: Win32失败!\r\n";
                        break;
                    default:
                        txtColor = Color.Red;
                        strMsg = "发送失败: 未知故障!\r\n";
                        break;
                }
            }
            else
            {
                txtColor = Color.Red;
                strMsg = "发送失败: 收发缓存清空失败!";
            }

            this.Invoke(new Action(() =>
            {
                rtxbMsgAppend(strMsg, txtColor);
            }));

            // Buttons come back only after the result message, both on the UI thread in this
            // order.
            this.Invoke(new Action(() =>
            {
                btnSendFile.Enabled = true;
                btnOpenPort.Enabled = true;
                btnStartIap.Enabled = true;
            }));

            // Cleared last, so the receive callback starts reading the port again only after the
            // transfer has ended.
            g_bFileSending = false;
        }


        private void rtxbMsgAppend(string str, Color cl)
        {
            // The colour is set before the append so the new text takes it.
            rtxbMsg.SelectionColor = cl;
            rtxbMsg.AppendText(str);
            rtxbMsg.ScrollToCaret();
        }


        private void SetProcessValue(int value)
        {
            string text = value.ToString() + "%";
            // The percentage is drawn straight onto the bar's surface, about ten pixels up and
            // left of its centre; a repaint of the bar can remove it.
            PointF point = new PointF(pbarSend.Width / 2 - 10, pbarSend.Height / 2 - 10);
            using (Font font = new Font("Times New Roman", 8, FontStyle.Regular))
            using (Graphics g = pbarSend.CreateGraphics())
            {
                g.DrawString(text, font, Brushes.Black, point);
            }
            // Value must lie within Minimum to Maximum or the setter throws.
            pbarSend.Value = value;
        }


        private int FileTx(int xmitlen,int buflen,Byte[] buf, int flen)
        {
            int maxTxLen;

            if (flen > 0)
            {
                //另开线程访问UI控件, 否则几率性跨线程访问报错。
                maxTxLen = (xmitlen < buflen) ? xmitlen : buflen;
                if (maxTxLen <= flen)
                {
                    // Example: flen 10000, xmitlen 2500, buflen 1024, Maximum 100 gives maxTxLen
                    // 1024 and per 1024 * 100 / 10000 = 10. The check above keeps per at or below
                    // Maximum.
                    int per = maxTxLen * pbarSend.Maximum / flen;
                    // Checked before Invoke so a closing window ends the transfer; an Invoke that
                    // throws is also turned into -1.
                    if (g_bIsFormClosed)
                    {
                        return -1; //关闭窗口时和强制关闭应用程序时,取消发送
                    }
                    try
                    {
                        this.Invoke(new Action(() =>
                        {
                            SetProcessValue(per);
                        }));
                    }
                    catch
                    {
                        return -1;
                    }
                }
            }
            // Checked on every call, also when flen is zero or less.
            if (g_bFileTxCanceld)
            {
                return -1; //点击取消按键时,取消发送
            }
            // Zero lets sio_FtYmodemTx continue.
            return 0;
        }


        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            g_bIsFormClosed = true;
            // The receive callback stops with the window. The port is closed too, unless a send
            // under way keeps it to cancel itself first (see FileTx).
            if (g_bIsPortOpen)
            {
                // Passing null unregisters the receive callback.
                scomm_func.sio_cnt_irq(g_Port, null, 0);
                if (!g_bFileSending)
                {
                    g_bIsPortOpen = false;
                    scomm_func.sio_close(g_Port);
                }
            }
        }


        private void btnCancle_Click(object sender, EventArgs e)
        {
            g_bFileTxCanceld = true;
        }


        private void rtxbMsg_KeyPress(object sender, KeyPressEventArgs e)
        {
            // The box never inserts typed characters itself; text reaches it only through
            // rtxbMsgAppend.
            e.Handled = true;

            if (g_bIsPortOpen && !g_bFileSending && e.KeyChar <= Byte.MaxValue)
            {
                // Convert.ToByte throws for characters above 255, so only single-byte key
                // characters are sent.
                scomm_func.sio_putch(g_Port, Convert.ToByte(e.KeyChar));
            }
        }

        private void rtxbMsg_KeyDown(object sender, KeyEventArgs e)
        {
            // Every key is marked handled for the box; KeyPress still fires, so characters are
            // still sent.
            e.Handled = true;
        }

        private void btnOpenPort_Click(object sender, EventArgs e)
        {
            Int32 retCode = 0;

            if (!g_bIsPortOpen)
            {
                if (cbxPort.SelectedItem != null)
                {
                    string strPort = cbxPort.SelectedItem.ToString();
                    // The port number is the digits at the end of the name, as in "COM3" or
                    // "/dev/ttyS21".
                    strPort = strPort.Substring(strPort.TrimEnd("0123456789".ToCharArray()).Length);
                    // A name without trailing digits leaves an empty string here, and
                    // Convert.ToInt32 throws on it.
                    g_Port = Convert.ToInt32(strPort);

                    retCode = scomm_func.sio_open(g_Port);
                    if (retCode == scomm_func.SIO_OK)
                    {
                        // DTR and RTS are driven low right after the open, before the baud rate is
                        // set and the queues are flushed. A line without DTR and RTS, such as a
                        // pseudo-terminal, fails both and still works; from the baud rate on, a
                        // failure closes the port again.
                        retCode = scomm_func.sio_DTR(g_Port, 0);
                        retCode = scomm_func.sio_RTS(g_Port, 0);
                        // The DTR and RTS results are overwritten here; the selected string, such
                        // as "115200", becomes the baud rate.
                        retCode = scomm_func.sio_baud(g_Port, Convert.ToInt32(cbxBaudrate.SelectedItem));
                        if (retCode == scomm_func.SIO_OK) retCode = scomm_func.sio_flush(g_Port, 2);
                        if (retCode == scomm_func.SIO_OK) retCode = scomm_func.sio_cnt_irq(g_Port, pPortRecv, 1);
                        if (retCode != scomm_func.SIO_OK) scomm_func.sio_close(g_Port);
                    }
                    // Here retCode is the sio_open failure or the first failing setup step, or
                    // SIO_OK when all succeeded.
                    if (retCode == scomm_func.SIO_OK)
                    {
                        g_bIsPortOpen = true;

                        btnOpenPort.Text = "Close Port";
                        btnScanPort.Enabled = false;
                        cbxPort.Enabled = false;
                        cbxBaudrate.Enabled = false;
                    }
                    else
                    {
                        rtxbMsgAppend("串口打开失败!\r\n", Color.Red);
                    }
                }
                else
                {
                    rtxbMsgAppend("无效端口!\r\n", Color.Red);
                }
            }
            else
            {
                // Closing is blocked during a send because this button is disabled then; if the
                // close fails, the port stays marked open.
                retCode = scomm_func.sio_close(g_Port);

                if (retCode == scomm_func.SIO_OK)
                {
                    g_bIsPortOpen = false;
                    btnOpenPort.Text = "Open Port";
                    btnScanPort.Enabled = true;
                    cbxPort.Enabled = true;
                    cbxBaudrate.Enabled = true;
                }
                else
                {
                    rtxbMsgAppend("串口关闭失败!\r\n", Color.Red);
                }
            }
        }

        private void btnMsgClear_Click(object sender, EventArgs e)
        {
            rtxbMsg.Text = null;
        }

        private void btnScanPort_Click(object sender, EventArgs e)
        {
            if (!ComGetPorts())
            {
                rtxbMsgAppend("未发现有效端口!\r\n", Color.Red);
            }
            else
            {
                rtxbMsgAppend("端口扫描完成!\r\n", Color.Brown);
            }
        }

        private void btnStartIap_Click(object sender, EventArgs e)
        {
            if (g_bIsPortOpen)
            {
                // The command is written as raw bytes with no line ending; any reply arrives
                // through PortRecvEvent.
                string strCmd = "update firmware!!!";
                byte[] bytesCmd = Encoding.Default.GetBytes(strCmd);

                scomm_func.sio_write(g_Port, bytesCmd, bytesCmd.Length);
            }
            else
            {
                rtxbMsgAppend("串口未打开, 请打开串口!\r\n", Color.Red);
            }
        }
    }
}
