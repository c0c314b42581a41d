using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Pcomm
{
    public partial class Form1
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button btnSendFile;
        private System.Windows.Forms.ProgressBar pbarSend;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.RichTextBox rtxbMsg;
        private System.Windows.Forms.ComboBox cbxPort;
        private System.Windows.Forms.ComboBox cbxBaudrate;
        private System.Windows.Forms.Label labPort;
        private System.Windows.Forms.Label labBaudrate;
        private System.Windows.Forms.Button btnOpenPort;
        private System.Windows.Forms.Button btnMsgClear;
        private System.Windows.Forms.Button btnScanPort;
        private System.Windows.Forms.Button btnStartIap;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.btnSendFile = new System.Windows.Forms.Button();
            this.pbarSend = new System.Windows.Forms.ProgressBar();
            this.btnCancel = new System.Windows.Forms.Button();
            this.rtxbMsg = new System.Windows.Forms.RichTextBox();
            this.cbxPort = new System.Windows.Forms.ComboBox();
            this.cbxBaudrate = new System.Windows.Forms.ComboBox();
            this.labPort = new System.Windows.Forms.Label();
            this.labBaudrate = new System.Windows.Forms.Label();
            this.btnOpenPort = new System.Windows.Forms.Button();
            this.btnMsgClear = new System.Windows.Forms.Button();
            this.btnScanPort = new System.Windows.Forms.Button();
            this.btnStartIap = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // btnSendFile
            // 
            this.btnSendFile.Location = new System.Drawing.Point(400, 32);
            this.btnSendFile.Name = "btnSendFile";
            this.btnSendFile.Size = new System.Drawing.Size(75, 23);
            this.btnSendFile.TabIndex = 2;
            this.btnSendFile.Text = "Send File";
            this.btnSendFile.UseVisualStyleBackColor = true;
            this.btnSendFile.Click += new System.EventHandler(this.btnSendFile_Click);
            // 
            // pbarSend
            // 
            this.pbarSend.Location = new System.Drawing.Point(400, 8);
            this.pbarSend.Name = "pbarSend";
            this.pbarSend.Size = new System.Drawing.Size(75, 16);
            this.pbarSend.TabIndex = 4;
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(308, 33);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 5;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancle_Click);
            // 
            // rtxbMsg
            // 
            this.rtxbMsg.Font = new System.Drawing.Font("宋体", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.rtxbMsg.Location = new System.Drawing.Point(12, 61);
            this.rtxbMsg.Name = "rtxbMsg";
            this.rtxbMsg.Size = new System.Drawing.Size(463, 277);
            this.rtxbMsg.TabIndex = 6;
            this.rtxbMsg.Text = "";
            this.rtxbMsg.KeyDown += new System.Windows.Forms.KeyEventHandler(this.rtxbMsg_KeyDown);
            this.rtxbMsg.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.rtxbMsg_KeyPress);
            // 
            // cbxPort
            // 
            this.cbxPort.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxPort.FormattingEnabled = true;
            this.cbxPort.Location = new System.Drawing.Point(41, 6);
            this.cbxPort.Name = "cbxPort";
            this.cbxPort.Size = new System.Drawing.Size(87, 20);
            this.cbxPort.TabIndex = 7;
            // 
            // cbxBaudrate
            // 
            this.cbxBaudrate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxBaudrate.FormattingEnabled = true;
            this.cbxBaudrate.Items.AddRange(new object[] {
            "110",
            "300",
            "600",
            "1200",
            "2400",
            "4800",
            "9600",
            "14400",
            "19200",
            "38400",
            "56000",
            "57600",
            "115200",
            "128000",
            "256000"});
            this.cbxBaudrate.Location = new System.Drawing.Point(193, 6);
            this.cbxBaudrate.Name = "cbxBaudrate";
            this.cbxBaudrate.Size = new System.Drawing.Size(91, 20);
            this.cbxBaudrate.TabIndex = 8;
            // 
            // labPort
            // 
            this.labPort.AutoSize = true;
            this.labPort.Location = new System.Drawing.Point(6, 9);
            this.labPort.Name = "labPort";
            this.labPort.Size = new System.Drawing.Size(29, 12);
            this.labPort.TabIndex = 9;
            this.labPort.Text = "Port";
            // 
            // labBaudrate
            // 
            this.labBaudrate.AutoSize = true;
            this.labBaudrate.Location = new System.Drawing.Point(134, 9);
            this.labBaudrate.Name = "labBaudrate";
            this.labBaudrate.Size = new System.Drawing.Size(53, 12);
            this.labBaudrate.TabIndex = 10;
            this.labBaudrate.Text = "Baudrate";
            // 
            // btnOpenPort
            // 
            this.btnOpenPort.Location = new System.Drawing.Point(308, 4);
            this.btnOpenPort.Name = "btnOpenPort";
            this.btnOpenPort.Size = new System.Drawing.Size(75, 23);
            this.btnOpenPort.TabIndex = 11;
            this.btnOpenPort.Text = "Open Port";
            this.btnOpenPort.UseVisualStyleBackColor = true;
            this.btnOpenPort.Click += new System.EventHandler(this.btnOpenPort_Click);
            // 
            // btnMsgClear
            // 
            this.btnMsgClear.Location = new System.Drawing.Point(400, 341);
            this.btnMsgClear.Name = "btnMsgClear";
            this.btnMsgClear.Size = new System.Drawing.Size(75, 19);
            this.btnMsgClear.TabIndex = 12;
            this.btnMsgClear.Text = "Clear";
            this.btnMsgClear.UseVisualStyleBackColor = true;
            this.btnMsgClear.Click += new System.EventHandler(this.btnMsgClear_Click);
            // 
            // btnScanPort
            // 
            this.btnScanPort.Location = new System.Drawing.Point(41, 33);
            this.btnScanPort.Name = "btnScanPort";
            this.btnScanPort.Size = new System.Drawing.Size(75, 23);
            this.btnScanPort.TabIndex = 13;
            this.btnScanPort.Text = "Scan Port";
            this.btnScanPort.UseVisualStyleBackColor = true;
            this.btnScanPort.Click += new System.EventHandler(this.btnScanPort_Click);
            // 
            // btnStartIap
            // 
            this.btnStartIap.Location = new System.Drawing.Point(209, 32);
            this.btnStartIap.Name = "btnStartIap";
            this.btnStartIap.Size = new System.Drawing.Size(75, 23);
            this.btnStartIap.TabIndex = 14;
            this.btnStartIap.Text = "IAP";
            this.btnStartIap.UseVisualStyleBackColor = true;
            this.btnStartIap.Click += new System.EventHandler(this.btnStartIap_Click);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(487, 365);
            this.Controls.Add(this.btnStartIap);
            this.Controls.Add(this.btnScanPort);
            this.Controls.Add(this.btnMsgClear);
            this.Controls.Add(this.btnOpenPort);
            this.Controls.Add(this.labBaudrate);
            this.Controls.Add(this.labPort);
            this.Controls.Add(this.cbxBaudrate);
            this.Controls.Add(this.cbxPort);
            this.Controls.Add(this.rtxbMsg);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.pbarSend);
            this.Controls.Add(this.btnSendFile);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Form1";
            this.Text = "IAP";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
