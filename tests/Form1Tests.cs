using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using NUnit.Framework;

namespace Pcomm.Tests
{
    // Drives Form1 as Program creates it, against the board stand-in (stubs/board.py) on
    // /dev/ttyS21, which the Makefile starts with its received images in bin/received.
    [TestFixture]
    public class Form1Tests
    {
        const string Board = "/dev/ttyS21";
        static readonly string Received = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "received");
        Form1 form;

        [SetUp]
        public void Start()
        {
            // Showing the form creates its window handle, which the callbacks' Invoke onto the
            // form's thread needs.
            form = new Form1();
            form.Show();
        }

        [TearDown]
        public void Stop()
        {
            // The button text is the only sign of an open port here, and clicking the button again
            // closes the port before the form is disposed.
            if (Find<Button>("btnOpenPort").Text == "Close Port")
                Click("btnOpenPort");
            WaitFor(() => false, 0.2);  // lets a receive callback under way finish
            form.Dispose();
        }

        T Find<T>(string name) where T : Control
        {
            // Looks only at the form's direct children: a missing name gives null, and a control
            // of another type throws InvalidCastException.
            return (T)form.Controls[name];
        }

        string Msg
        {
            get { return Find<RichTextBox>("rtxbMsg").Text; }
        }

        void Click(string name)
        {
            Find<Button>(name).PerformClick();
        }

        void Call(string method, params object[] args)
        {
            // Invokes a private instance method by name, and any exception it throws arrives
            // wrapped in TargetInvocationException.
            typeof(Form1).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args);
        }

        void Type(char c)
        {
            // Feeds the key straight to the form's key-press handler, with the form as sender, as
            // if it had been typed into rtxbMsg.
            Call("rtxbMsg_KeyPress", form, new KeyPressEventArgs(c));
        }

        // Pumps the form's messages, since the callbacks Invoke onto its thread.
        bool WaitFor(Func<bool> done, double seconds)
        {
            Stopwatch sw = Stopwatch.StartNew();
            // Polls every 10 ms and pumps messages between polls. The final check after the loop
            // lets a condition met at the deadline still count, and with a condition that is never
            // true the method is just a pumped delay.
            while (!done() && sw.Elapsed.TotalSeconds < seconds)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return done();
        }

        void WaitForMsg(string text, double seconds = 5)
        {
            Assert.IsTrue(WaitFor(() => Msg.Contains(text), seconds), "no \"" + text + "\" in: " + Msg);
        }

        void OpenBoard()
        {
            Find<ComboBox>("cbxPort").SelectedItem = Board;
            Click("btnOpenPort");
            Assert.AreEqual("Close Port", Find<Button>("btnOpenPort").Text);
        }

        void StartIap()
        {
            Click("btnStartIap");
            WaitForMsg("board: waiting for the image");
        }

        string Image(string name, int size)
        {
            string fn = Path.Combine(Path.GetTempPath(), name);
            Byte[] data = new Byte[size];
            // Seeding with the size makes each size give the same bytes on every run, and the temp
            // file is overwritten each time.
            new Random(size).NextBytes(data);
            File.WriteAllBytes(fn, data);
            return fn;
        }

        // What btnSendFile_Click does once its file dialog has said OK.
        void SendFile(string fn)
        {
            Find<Button>("btnOpenPort").Enabled = Find<Button>("btnStartIap").Enabled = Find<Button>("btnSendFile").Enabled = false;
            // The background thread leaves the test thread free to pump the messages the transfer
            // posts, and a hung transfer cannot keep the process alive.
            new Thread(() => Call("SendFile", fn)) { IsBackground = true }.Start();
        }

        [Test]
        public void StartListsPortsAndBaudrate()
        {
            Assert.Contains(Board, Find<ComboBox>("cbxPort").Items);
            Assert.AreEqual("115200", Find<ComboBox>("cbxBaudrate").SelectedItem);
        }

        [Test]
        public void ScanPort()
        {
            Click("btnScanPort");
            StringAssert.Contains("端口扫描完成!", Msg);
        }

        [Test]
        public void OpenAndClosePort()
        {
            OpenBoard();
            Assert.IsFalse(Find<ComboBox>("cbxPort").Enabled || Find<ComboBox>("cbxBaudrate").Enabled || Find<Button>("btnScanPort").Enabled);
            Click("btnOpenPort");
            Assert.AreEqual("Open Port", Find<Button>("btnOpenPort").Text);
            Assert.IsTrue(Find<ComboBox>("cbxPort").Enabled && Find<ComboBox>("cbxBaudrate").Enabled && Find<Button>("btnScanPort").Enabled);
        }

        [Test]
        public void OpenPortFailures()
        {
            ComboBox cbxPort = Find<ComboBox>("cbxPort");
            // With no selection the form reports an invalid port; then a device that does not
            // exist is added and selected, so the open fails.
            cbxPort.SelectedIndex = -1;
            Click("btnOpenPort");
            StringAssert.Contains("无效端口!", Msg);
            cbxPort.SelectedIndex = cbxPort.Items.Add("/dev/ttyS99");
            Click("btnOpenPort");
            StringAssert.Contains("串口打开失败!", Msg);
            Assert.AreEqual("Open Port", Find<Button>("btnOpenPort").Text);
        }

        [Test]
        public void TerminalSendsKeysAndShowsWhatBoardSends()
        {
            // This key is typed while the port is closed, and the exact "hi" checked at the end
            // shows it was never sent and that h and i each appear only once.
            Type('x');
            OpenBoard();
            Type('h');
            Type('中');  // above 255: not sent, and no exception
            Type('i');
            WaitForMsg("hi");
            Assert.AreEqual("hi", Msg);
        }

        [Test]
        public void IapPutsBoardInUpdateMode()
        {
            Click("btnStartIap");
            StringAssert.Contains("串口未打开, 请打开串口!", Msg);
            OpenBoard();
            StartIap();
            // The trailing C is the YMODEM receiver asking the sender to start in CRC mode.
            Assert.IsTrue(WaitFor(() => Msg.EndsWith("C"), 5));  // rb runs: Ctrl-X twice cancels it
            Type('\x18');
            Type('\x18');
            WaitForMsg("board: update failed", 15);
        }

        [Test]
        public void SendFileDeliversImage()
        {
            string fn = Image("image.bin", 5000);
            OpenBoard();
            StartIap();
            SendFile(fn);
            WaitForMsg("发送完成!", 30);
            WaitForMsg("board: received image.bin (5000 bytes)");
            CollectionAssert.AreEqual(File.ReadAllBytes(fn), File.ReadAllBytes(Path.Combine(Received, "image.bin")));
            ProgressBar pbarSend = Find<ProgressBar>("pbarSend");
            Assert.AreEqual(pbarSend.Maximum, pbarSend.Value);
            // The form may re-enable the buttons after its final message, so the test waits for
            // them instead of checking once.
            Assert.IsTrue(WaitFor(() => Find<Button>("btnSendFile").Enabled && Find<Button>("btnOpenPort").Enabled && Find<Button>("btnStartIap").Enabled, 2));
        }

        [Test]
        public void SendFileFailures()
        {
            OpenBoard();
            SendFile("/nonexistent/image.bin");
            WaitForMsg("发送失败: 无法打开文件!");
            // There is no StartIap this time, so the board is not waiting for an image and the
            // send runs into its timeout.
            SendFile(Image("image.bin", 5000));
            WaitForMsg("发送失败: 超时!", 25);
        }

        // Starts a send of some hundred KB and waits until the bar moves.
        void StartLongSend()
        {
            OpenBoard();
            StartIap();
            // 300000 bytes take long enough that the cancel and close tests act while the transfer
            // is still under way.
            SendFile(Image("large.bin", 300000));
            Assert.IsTrue(WaitFor(() => Find<ProgressBar>("pbarSend").Value > 0, 15));
        }

        [Test]
        public void CancelStopsSend()
        {
            StartLongSend();
            Click("btnCancel");
            WaitForMsg("已经取消发送!", 15);
            WaitForMsg("board: update failed", 15);
        }

        [Test]
        public void ClearEmptiesMessages()
        {
            Click("btnScanPort");
            Click("btnMsgClear");
            Assert.AreEqual("", Msg);
        }

        [Test]
        public void ClosingWindowStopsSend()
        {
            StartLongSend();
            form.FormClosing += (s, e) => e.Cancel = true;  // keeps the form, to see the send end
            // Close raises FormClosing, so the form's own closing work runs while the handler
            // above keeps the window open.
            form.Close();
            WaitForMsg("已经取消发送!", 15);
            // The receive callback stopped with the window: once the board has read the CANs,
            // which the open's flush would drop, the port is opened again, where it echoes.
            WaitFor(() => false, 0.5);
            // Closing and reopening the port restores a working receive path before the echo is
            // checked.
            Click("btnOpenPort");
            Click("btnOpenPort");
            // Each outer try types z and gives its echo 0.5 s, retrying for up to 5 s while the
            // board may still be busy, and Msg is shown if the check fails.
            Assert.IsTrue(WaitFor(() => { Type('z'); return WaitFor(() => Msg.EndsWith("z"), 0.5); }, 5), Msg);
        }
    }
}
