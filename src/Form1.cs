/*
 * Lets a user drop files onto a list and upload them one by one to a XOOPS module over HTTP, after
 * logging in with the entered ID and password. A single CookieContainer carries the login session
 * through login, loginCheck, the uploads and logout. ButtonPost_Click loops on the UI thread and
 * starts the BackgroundWorker on the first list item whenever the worker is idle.
 * RunWorkerCompleted then removes that item, so the loop ends when the list is empty or cancel is
 * flagged. Form values are copied into fields before each RunWorkerAsync, and ImagePostMultiPart
 * reads them on the worker thread. The URL, ID and password are loaded through IniFileIO at
 * startup and saved again before each upload run.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace SpickyUploader
{
	public class Form1 : System.Windows.Forms.Form
	{
		/// <summary>
		/// Set by the cancel button; the upload loop checks it after each DoEvents and clears it
		/// before breaking out.
		/// </summary>
		private bool flgCancel;
		private System.Windows.Forms.ToolStripContainer toolStripContainer1;
		private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
		private System.Windows.Forms.ToolStripMenuItem FileNew;
		private System.Windows.Forms.MenuStrip menuStrip1;
		private System.Windows.Forms.ToolStripMenuItem ファイルFToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem MenuExitToolStripMenuItem;
		private System.Windows.Forms.ListBox listBox;
		private System.Windows.Forms.Button ButtonPost;
		private System.Windows.Forms.RichTextBox richTextBox;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox textBoxPassword;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox textBoxId;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox textBoxTarget;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Button ButtonCancel;
		private System.Windows.Forms.ProgressBar progressBar;
		private System.Windows.Forms.Label labelNumber;
		private System.Windows.Forms.Button ButtonLogClear;
		private System.Windows.Forms.Button ButtonListClear;
		/// <summary>
		/// Module URL copied from the text box on each loop pass; "index.php?page=ext_upload" is
		/// appended directly, so it must end with a slash.
		/// </summary>
		private string xoopsUrl;
		/// <summary>
		/// Path of the file currently uploading; the completion handler also uses it to remove that
		/// entry from the list.
		/// </summary>
		private string filePath;
		/// <summary>
		/// Count of finished uploads, failed ones included; it drives the progress bar and the
		/// "n/total" label.
		/// </summary>
		private int currItem;
		private System.Windows.Forms.ToolStripMenuItem ヘルプHToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem HelpMenuItem;
		private System.Windows.Forms.ToolStripMenuItem VersionToolStripMenuItem;
		private System.ComponentModel.BackgroundWorker backgroundWorker;
		/// <summary>
		/// One container shared by every request, so the session cookie set by login is sent with
		/// the check, upload and logout requests.
		/// </summary>
		private System.Net.CookieContainer cookie;
		private System.Windows.Forms.Button buttonLogin;
		private System.Windows.Forms.Button buttonLogout;
		private System.Windows.Forms.Label labelInfo;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.TextBox textBoxTag;
		private System.Windows.Forms.TextBox textBoxTitle;
		private System.Windows.Forms.RichTextBox richTextBoxDesc;
		private System.Windows.Forms.Label label9;
		/// <summary>
		/// Part of the target URL before "modules/", set by checkUrl or login; "user.php" is
		/// appended to it for login and logout.
		/// </summary>
		private string baseUrl;
		private System.Windows.Forms.RadioButton radioButton60Min;
		private System.Windows.Forms.RadioButton radioButton30Min;
		private System.Windows.Forms.RadioButton radioButton5Min;
		private System.Windows.Forms.RadioButton radioButton12Hour;
		/// <summary>
		/// title, tag and desc hold form values copied on the UI thread, so the worker thread never
		/// touches controls.
		/// </summary>
		private string title;
		private string tag;
		private string desc;
		/// <summary>
		/// Auto-delete time in minutes sent as time_limit; it is 0 when "none" is selected.
		/// </summary>
		private int deleteTimeLimit;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.RadioButton radioButtonNone;
		private System.Windows.Forms.RadioButton radioButton2Day;
		private System.Windows.Forms.RadioButton radioButton24Hour;
		private System.ComponentModel.IContainer components;

		public Form1()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Loads the stored settings first, so the three IniFileIO fields below hold saved
			// values when they prefill the text boxes.
			IniFileIO.read();
			textBoxTarget.Text = IniFileIO.url;
			textBoxId.Text = IniFileIO.id;
			textBoxPassword.Text = IniFileIO.password;
			cookie = new CookieContainer();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.toolStripContainer1 = new System.Windows.Forms.ToolStripContainer();
			this.label10 = new System.Windows.Forms.Label();
			this.radioButtonNone = new System.Windows.Forms.RadioButton();
			this.radioButton2Day = new System.Windows.Forms.RadioButton();
			this.radioButton24Hour = new System.Windows.Forms.RadioButton();
			this.radioButton12Hour = new System.Windows.Forms.RadioButton();
			this.radioButton60Min = new System.Windows.Forms.RadioButton();
			this.radioButton30Min = new System.Windows.Forms.RadioButton();
			this.radioButton5Min = new System.Windows.Forms.RadioButton();
			this.label9 = new System.Windows.Forms.Label();
			this.richTextBoxDesc = new System.Windows.Forms.RichTextBox();
			this.label8 = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.textBoxTag = new System.Windows.Forms.TextBox();
			this.textBoxTitle = new System.Windows.Forms.TextBox();
			this.labelInfo = new System.Windows.Forms.Label();
			this.buttonLogout = new System.Windows.Forms.Button();
			this.buttonLogin = new System.Windows.Forms.Button();
			this.ButtonLogClear = new System.Windows.Forms.Button();
			this.ButtonListClear = new System.Windows.Forms.Button();
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.labelNumber = new System.Windows.Forms.Label();
			this.ButtonCancel = new System.Windows.Forms.Button();
			this.label5 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.textBoxPassword = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.textBoxId = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.textBoxTarget = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.richTextBox = new System.Windows.Forms.RichTextBox();
			this.ButtonPost = new System.Windows.Forms.Button();
			this.listBox = new System.Windows.Forms.ListBox();
			this.menuStrip1 = new System.Windows.Forms.MenuStrip();
			this.ファイルFToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.MenuExitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.ヘルプHToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.HelpMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.VersionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.FileNew = new System.Windows.Forms.ToolStripMenuItem();
			this.backgroundWorker = new System.ComponentModel.BackgroundWorker();
			this.toolStripContainer1.ContentPanel.SuspendLayout();
			this.toolStripContainer1.TopToolStripPanel.SuspendLayout();
			this.toolStripContainer1.SuspendLayout();
			this.menuStrip1.SuspendLayout();
			this.contextMenuStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// toolStripContainer1
			// 
			// 
			// toolStripContainer1.ContentPanel
			// 
			this.toolStripContainer1.ContentPanel.Controls.Add(this.label10);
			this.toolStripContainer1.ContentPanel.Controls.Add(this.radioButtonNone);
			this.toolStripContainer1.ContentPanel.Controls.Add(this.radioButton2Day);
			this.toolStripContainer1.ContentPanel.Controls.Add(this.radioButton24Hour);
			this.toolStripContainer1.ContentPanel.Controls.Add(this.radioButton12Hour);
			this.toolStripContainer1.ContentPanel.Controls.Add(this.radioButton60Min);
			this.toolStripContainer1.ContentPanel.Controls.Add(this.radioButton30Min);
			this.toolStripContainer1.ContentPanel.Controls.Add(this.radioButton5Min);
			this.toolStripContainer1.ContentPanel.Controls.Add(this.label9);
			this.toolStripContainer1.ContentPanel.Controls.Add(this.richTextBoxDesc);
			this.toolStripContainer1.ContentPanel.Controls.Add(this.label8);
			this.toolStripContainer1.ContentPanel.Controls.Add(this.label7);
			this.toolStripContainer1.ContentPanel.Controls.Add(this.label6);
			this.toolStripContainer1.ContentPanel.Controls.Add(this.textBoxTag);
			this.toolStripContainer1.ContentPanel.Controls.Add(this.textBoxTitle);
			this.toolStripContainer1.ContentPanel.Controls.Add(this.labelInfo);
			this.toolStripContainer1.ContentPanel.Controls.Add(this.buttonLogout);
			this.toolStripContainer1.ContentPanel.Controls.Add(this.buttonLogin);
			this.toolStripContainer1.ContentPanel.Controls.Add(this.ButtonLogClear);
			this.toolStripContainer1.ContentPanel.Controls.Add(this.ButtonListClear);
			this.toolStripContainer1.ContentPanel.Controls.Add(this.progressBar);
			this.toolStripContainer1.ContentPanel.Controls.Add(this.labelNumber);
			this.toolStripContainer1.ContentPanel.Controls.Add(this.ButtonCancel);
			this.toolStripContainer1.ContentPanel.Controls.Add(this.label5);
			this.toolStripContainer1.ContentPanel.Controls.Add(this.label4);
			this.toolStripContainer1.ContentPanel.Controls.Add(this.textBoxPassword);
			this.toolStripContainer1.ContentPanel.Controls.Add(this.label3);
			this.toolStripContainer1.ContentPanel.Controls.Add(this.textBoxId);
			this.toolStripContainer1.ContentPanel.Controls.Add(this.label2);
			this.toolStripContainer1.ContentPanel.Controls.Add(this.textBoxTarget);
			this.toolStripContainer1.ContentPanel.Controls.Add(this.label1);
			this.toolStripContainer1.ContentPanel.Controls.Add(this.richTextBox);
			this.toolStripContainer1.ContentPanel.Controls.Add(this.ButtonPost);
			this.toolStripContainer1.ContentPanel.Controls.Add(this.listBox);
			this.toolStripContainer1.ContentPanel.Size = new System.Drawing.Size(592, 402);
			this.toolStripContainer1.Dock = DockStyle.Fill;
			this.toolStripContainer1.Location = new System.Drawing.Point(0, 0);
			this.toolStripContainer1.Name = "toolStripContainer1";
			this.toolStripContainer1.Size = new System.Drawing.Size(592, 426);
			this.toolStripContainer1.TabIndex = 1;
			this.toolStripContainer1.Text = "toolStripContainer1";
			// 
			// toolStripContainer1.TopToolStripPanel
			// 
			this.toolStripContainer1.TopToolStripPanel.Controls.Add(this.menuStrip1);
			// 
			// label10
			// 
			this.label10.AutoSize = true;
			this.label10.Location = new System.Drawing.Point(52, 155);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(63, 12);
			this.label10.TabIndex = 33;
			this.label10.Text = "時間で削除";
			// 
			// radioButtonNone
			// 
			this.radioButtonNone.AutoSize = true;
			this.radioButtonNone.Checked = true;
			this.radioButtonNone.Location = new System.Drawing.Point(121, 153);
			this.radioButtonNone.Name = "radioButtonNone";
			this.radioButtonNone.Size = new System.Drawing.Size(42, 16);
			this.radioButtonNone.TabIndex = 32;
			this.radioButtonNone.TabStop = true;
			this.radioButtonNone.Text = "なし";
			this.radioButtonNone.UseVisualStyleBackColor = true;
			// 
			// radioButton2Day
			// 
			this.radioButton2Day.AutoSize = true;
			this.radioButton2Day.Location = new System.Drawing.Point(451, 153);
			this.radioButton2Day.Name = "radioButton2Day";
			this.radioButton2Day.Size = new System.Drawing.Size(53, 16);
			this.radioButton2Day.TabIndex = 31;
			this.radioButton2Day.Text = "2日間";
			this.radioButton2Day.UseVisualStyleBackColor = true;
			// 
			// radioButton24Hour
			// 
			this.radioButton24Hour.AutoSize = true;
			this.radioButton24Hour.Location = new System.Drawing.Point(386, 153);
			this.radioButton24Hour.Name = "radioButton24Hour";
			this.radioButton24Hour.Size = new System.Drawing.Size(59, 16);
			this.radioButton24Hour.TabIndex = 30;
			this.radioButton24Hour.Text = "24時間";
			this.radioButton24Hour.UseVisualStyleBackColor = true;
			// 
			// radioButton12Hour
			// 
			this.radioButton12Hour.AutoSize = true;
			this.radioButton12Hour.Location = new System.Drawing.Point(321, 153);
			this.radioButton12Hour.Name = "radioButton12Hour";
			this.radioButton12Hour.Size = new System.Drawing.Size(59, 16);
			this.radioButton12Hour.TabIndex = 29;
			this.radioButton12Hour.Text = "12時間";
			this.radioButton12Hour.UseVisualStyleBackColor = true;
			// 
			// radioButton60Min
			// 
			this.radioButton60Min.AutoSize = true;
			this.radioButton60Min.Location = new System.Drawing.Point(268, 153);
			this.radioButton60Min.Name = "radioButton60Min";
			this.radioButton60Min.Size = new System.Drawing.Size(47, 16);
			this.radioButton60Min.TabIndex = 28;
			this.radioButton60Min.Text = "60分";
			this.radioButton60Min.UseVisualStyleBackColor = true;
			// 
			// radioButton30Min
			// 
			this.radioButton30Min.AutoSize = true;
			this.radioButton30Min.Location = new System.Drawing.Point(215, 153);
			this.radioButton30Min.Name = "radioButton30Min";
			this.radioButton30Min.Size = new System.Drawing.Size(47, 16);
			this.radioButton30Min.TabIndex = 27;
			this.radioButton30Min.Text = "30分";
			this.radioButton30Min.UseVisualStyleBackColor = true;
			// 
			// radioButton5Min
			// 
			this.radioButton5Min.AutoSize = true;
			this.radioButton5Min.Location = new System.Drawing.Point(169, 153);
			this.radioButton5Min.Name = "radioButton5Min";
			this.radioButton5Min.Size = new System.Drawing.Size(41, 16);
			this.radioButton5Min.TabIndex = 26;
			this.radioButton5Min.Text = "5分";
			this.radioButton5Min.UseVisualStyleBackColor = true;
			// 
			// label9
			// 
			this.label9.AutoSize = true;
			this.label9.Location = new System.Drawing.Point(124, 108);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(205, 12);
			this.label9.TabIndex = 25;
			this.label9.Text = "IDを省略した場合は匿名の投稿になります";
			// 
			// richTextBoxDesc
			// 
			this.richTextBoxDesc.Location = new System.Drawing.Point(119, 175);
			this.richTextBoxDesc.Name = "richTextBoxDesc";
			this.richTextBoxDesc.Size = new System.Drawing.Size(467, 53);
			this.richTextBoxDesc.TabIndex = 24;
			this.richTextBoxDesc.Text = "";
			// 
			// label8
			// 
			this.label8.AutoSize = true;
			this.label8.Location = new System.Drawing.Point(72, 198);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(41, 12);
			this.label8.TabIndex = 23;
			this.label8.Text = "説明文";
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Location = new System.Drawing.Point(266, 130);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(22, 12);
			this.label7.TabIndex = 22;
			this.label7.Text = "タグ";
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(77, 130);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(40, 12);
			this.label6.TabIndex = 21;
			this.label6.Text = "タイトル";
			// 
			// textBoxTag
			// 
			this.textBoxTag.Location = new System.Drawing.Point(309, 127);
			this.textBoxTag.Name = "textBoxTag";
			this.textBoxTag.Size = new System.Drawing.Size(271, 19);
			this.textBoxTag.TabIndex = 20;
			// 
			// textBoxTitle
			// 
			this.textBoxTitle.Location = new System.Drawing.Point(121, 127);
			this.textBoxTitle.Name = "textBoxTitle";
			this.textBoxTitle.Size = new System.Drawing.Size(100, 19);
			this.textBoxTitle.TabIndex = 19;
			// 
			// labelInfo
			// 
			this.labelInfo.AutoSize = true;
			this.labelInfo.Location = new System.Drawing.Point(121, 34);
			this.labelInfo.Name = "labelInfo";
			this.labelInfo.Size = new System.Drawing.Size(337, 12);
			this.labelInfo.TabIndex = 18;
			this.labelInfo.Text = "http://www.example.com/modules/spicky/ のように入力してください";
			// 
			// buttonLogout
			// 
			this.buttonLogout.Location = new System.Drawing.Point(505, 81);
			this.buttonLogout.Name = "buttonLogout";
			this.buttonLogout.Size = new System.Drawing.Size(75, 23);
			this.buttonLogout.TabIndex = 17;
			this.buttonLogout.Text = "ログアウト";
			this.buttonLogout.UseVisualStyleBackColor = true;
			this.buttonLogout.Click += new System.EventHandler(this.buttonLogout_Click);
			// 
			// buttonLogin
			// 
			this.buttonLogin.Location = new System.Drawing.Point(420, 81);
			this.buttonLogin.Name = "buttonLogin";
			this.buttonLogin.Size = new System.Drawing.Size(75, 23);
			this.buttonLogin.TabIndex = 16;
			this.buttonLogin.Text = "ログイン";
			this.buttonLogin.UseVisualStyleBackColor = true;
			this.buttonLogin.Click += new System.EventHandler(this.buttonLogin_Click);
			// 
			// ButtonLogClear
			// 
			this.ButtonLogClear.Location = new System.Drawing.Point(268, 4);
			this.ButtonLogClear.Name = "ButtonLogClear";
			this.ButtonLogClear.Size = new System.Drawing.Size(88, 23);
			this.ButtonLogClear.TabIndex = 15;
			this.ButtonLogClear.Text = "ログクリア";
			this.ButtonLogClear.UseVisualStyleBackColor = true;
			this.ButtonLogClear.Click += new System.EventHandler(this.ButtonLogClear_Click);
			// 
			// ButtonListClear
			// 
			this.ButtonListClear.Location = new System.Drawing.Point(161, 4);
			this.ButtonListClear.Name = "ButtonListClear";
			this.ButtonListClear.Size = new System.Drawing.Size(101, 23);
			this.ButtonListClear.TabIndex = 14;
			this.ButtonListClear.Text = "ファイルリストクリア";
			this.ButtonListClear.UseVisualStyleBackColor = true;
			this.ButtonListClear.Click += new System.EventHandler(this.ButtonListClear_Click);
			// 
			// progressBar
			// 
			this.progressBar.Location = new System.Drawing.Point(74, 316);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(515, 23);
			this.progressBar.Step = 5;
			this.progressBar.TabIndex = 13;
			// 
			// labelNumber
			// 
			this.labelNumber.AutoSize = true;
			this.labelNumber.Location = new System.Drawing.Point(2, 316);
			this.labelNumber.Name = "labelNumber";
			this.labelNumber.Size = new System.Drawing.Size(23, 12);
			this.labelNumber.TabIndex = 12;
			this.labelNumber.Text = "0/0";
			// 
			// ButtonCancel
			// 
			this.ButtonCancel.Enabled = false;
			this.ButtonCancel.Location = new System.Drawing.Point(85, 4);
			this.ButtonCancel.Name = "ButtonCancel";
			this.ButtonCancel.Size = new System.Drawing.Size(70, 23);
			this.ButtonCancel.TabIndex = 11;
			this.ButtonCancel.Text = "キャンセル";
			this.ButtonCancel.UseVisualStyleBackColor = true;
			this.ButtonCancel.Click += new System.EventHandler(this.ButtonCancel_Click);
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(3, 342);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(23, 12);
			this.label5.TabIndex = 10;
			this.label5.Text = "ログ";
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(3, 231);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(241, 12);
			this.label4.TabIndex = 9;
			this.label4.Text = "この下に画像ファイルをドラッグ＆ドロップしてください";
			// 
			// textBoxPassword
			// 
			this.textBoxPassword.Location = new System.Drawing.Point(309, 83);
			this.textBoxPassword.Name = "textBoxPassword";
			this.textBoxPassword.Size = new System.Drawing.Size(94, 19);
			this.textBoxPassword.TabIndex = 8;
			this.textBoxPassword.PasswordChar = '*';
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(236, 86);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(67, 12);
			this.label3.TabIndex = 7;
			this.label3.Text = "PASSWORD";
			// 
			// textBoxId
			// 
			this.textBoxId.Location = new System.Drawing.Point(121, 83);
			this.textBoxId.Name = "textBoxId";
			this.textBoxId.Size = new System.Drawing.Size(100, 19);
			this.textBoxId.TabIndex = 6;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(99, 86);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(16, 12);
			this.label2.TabIndex = 5;
			this.label2.Text = "ID";
			// 
			// textBoxTarget
			// 
			this.textBoxTarget.Location = new System.Drawing.Point(121, 56);
			this.textBoxTarget.Name = "textBoxTarget";
			this.textBoxTarget.Size = new System.Drawing.Size(459, 19);
			this.textBoxTarget.TabIndex = 4;
			this.textBoxTarget.Text = "http://www.example.com/modules/spicky/";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(4, 59);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(111, 12);
			this.label1.TabIndex = 3;
			this.label1.Text = "ターゲットXOOPS URL";
			// 
			// richTextBox
			// 
			this.richTextBox.Location = new System.Drawing.Point(4, 357);
			this.richTextBox.Name = "richTextBox";
			this.richTextBox.Size = new System.Drawing.Size(585, 42);
			this.richTextBox.TabIndex = 2;
			this.richTextBox.Text = "";
			// 
			// ButtonPost
			// 
			this.ButtonPost.Location = new System.Drawing.Point(4, 4);
			this.ButtonPost.Name = "ButtonPost";
			this.ButtonPost.Size = new System.Drawing.Size(75, 23);
			this.ButtonPost.TabIndex = 1;
			this.ButtonPost.Text = "アップロード";
			this.ButtonPost.UseVisualStyleBackColor = true;
			this.ButtonPost.Click += new System.EventHandler(this.ButtonPost_Click);
			// 
			// listBox
			// 
			this.listBox.AllowDrop = true;
			this.listBox.FormattingEnabled = true;
			this.listBox.ItemHeight = 12;
			this.listBox.Location = new System.Drawing.Point(3, 246);
			this.listBox.Name = "listBox";
			this.listBox.Size = new System.Drawing.Size(585, 64);
			this.listBox.TabIndex = 0;
			this.listBox.DragDrop += new System.Windows.Forms.DragEventHandler(this.listBox_DragDrop);
			this.listBox.DragEnter += new System.Windows.Forms.DragEventHandler(this.listBox_DragEnter);
			// 
			// menuStrip1
			// 
			this.menuStrip1.Dock = System.Windows.Forms.DockStyle.None;
			this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ファイルFToolStripMenuItem,
            this.ヘルプHToolStripMenuItem});
			this.menuStrip1.Location = new System.Drawing.Point(0, 0);
			this.menuStrip1.Name = "menuStrip1";
			this.menuStrip1.Size = new System.Drawing.Size(592, 24);
			this.menuStrip1.TabIndex = 1;
			this.menuStrip1.Text = "menuStrip1";
			// 
			// ファイルFToolStripMenuItem
			// 
			this.ファイルFToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.MenuExitToolStripMenuItem});
			this.ファイルFToolStripMenuItem.Name = "ファイルFToolStripMenuItem";
			this.ファイルFToolStripMenuItem.Size = new System.Drawing.Size(66, 20);
			this.ファイルFToolStripMenuItem.Text = "ファイル(&F)";
			// 
			// MenuExitToolStripMenuItem
			// 
			this.MenuExitToolStripMenuItem.Name = "MenuExitToolStripMenuItem";
			this.MenuExitToolStripMenuItem.Size = new System.Drawing.Size(109, 22);
			this.MenuExitToolStripMenuItem.Text = "終了(&X)";
			this.MenuExitToolStripMenuItem.Click += new System.EventHandler(this.MenuExitToolStripMenuItem_Click);
			// 
			// ヘルプHToolStripMenuItem
			// 
			this.ヘルプHToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.HelpMenuItem,
            this.VersionToolStripMenuItem});
			this.ヘルプHToolStripMenuItem.Name = "ヘルプHToolStripMenuItem";
			this.ヘルプHToolStripMenuItem.Size = new System.Drawing.Size(62, 20);
			this.ヘルプHToolStripMenuItem.Text = "ヘルプ(&H)";
			// 
			// HelpMenuItem
			// 
			this.HelpMenuItem.Name = "HelpMenuItem";
			this.HelpMenuItem.Size = new System.Drawing.Size(155, 22);
			this.HelpMenuItem.Text = "ヘルプ";
			this.HelpMenuItem.Click += new System.EventHandler(this.HelpMenuItem_Click);
			// 
			// VersionToolStripMenuItem
			// 
			this.VersionToolStripMenuItem.Name = "VersionToolStripMenuItem";
			this.VersionToolStripMenuItem.Size = new System.Drawing.Size(155, 22);
			this.VersionToolStripMenuItem.Text = "バージョン情報(&A)";
			this.VersionToolStripMenuItem.Click += new System.EventHandler(this.VersionToolStripMenuItem_Click);
			// 
			// contextMenuStrip1
			// 
			this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.FileNew});
			this.contextMenuStrip1.Name = "contextMenuStrip1";
			this.contextMenuStrip1.Size = new System.Drawing.Size(112, 26);
			// 
			// FileNew
			// 
			this.FileNew.Name = "FileNew";
			this.FileNew.Size = new System.Drawing.Size(111, 22);
			this.FileNew.Text = "FileNew";
			// 
			// backgroundWorker
			// 
			this.backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker_DoWork);
			this.backgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker_RunWorkerCompleted);
			// 
			// Form1
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(592, 426);
			this.Controls.Add(this.toolStripContainer1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MainMenuStrip = this.menuStrip1;
			this.Name = "Form1";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Text = "SpickyUploader";
			this.toolStripContainer1.ContentPanel.ResumeLayout(false);
			this.toolStripContainer1.ContentPanel.PerformLayout();
			this.toolStripContainer1.TopToolStripPanel.ResumeLayout(false);
			this.toolStripContainer1.TopToolStripPanel.PerformLayout();
			this.toolStripContainer1.ResumeLayout(false);
			this.toolStripContainer1.PerformLayout();
			this.menuStrip1.ResumeLayout(false);
			this.menuStrip1.PerformLayout();
			this.contextMenuStrip1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void MenuExitToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			System.Environment.Exit(0);
		}

		private void listBox_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{
			// DragEnter accepts only FileDrop data, so this is an array of dropped paths; dropping
			// the same file again adds a duplicate entry.
			string[] strFileName =
			(string[])e.Data.GetData(DataFormats.FileDrop, false);

			for (int i=0; i<strFileName.Length; i++)
			{
				listBox.Items.Add(strFileName[i]);
			}
		}

		private void listBox_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
		{
			// The Copy effect is offered only for file drops, which is what lets DragDrop fire
			// with a path list.
			if (e.Data.GetDataPresent(DataFormats.FileDrop))
				e.Effect = DragDropEffects.Copy;
			else
				e.Effect = DragDropEffects.None;
		}

		private void ButtonPost_Click(object sender, System.EventArgs e)
		{
			// The settings are written before logging in, so they are saved even when the login
			// fails.
			IniFileIO.url = textBoxTarget.Text;
			IniFileIO.id = textBoxId.Text;
			IniFileIO.password = textBoxPassword.Text;
			IniFileIO.write();

			// 対象サーバーにログインしてログインできたかチェック
			login();
			if(!loginCheck())
			{
				MessageBox.Show("ログインに失敗しました\r\nID、パスワードを確認してください。\r\nまた、spickyモジュールのアクセス権限、\r\nモジュール内の外部ツールアップロード権限\r\nがあるか確認してください。\r\n");
				return;
			}

			// DoEvents inside the loop lets clicks through, so every button except Cancel is
			// disabled while uploading.
			ButtonPost.Enabled = false;
			ButtonListClear.Enabled = false;
			ButtonLogClear.Enabled = false;
			ButtonCancel.Enabled = true;
			progressBar.Minimum = 0;
			// The maximum is the item count at the start. Setting Value above Maximum throws,
			// which is why the check below guards it; for 3 files the label reads 0/3, 1/3, 2/3.
			progressBar.Maximum = listBox.Items.Count;
			currItem = 0;
			// Polling loop: when the worker is idle, start the next item; otherwise sleep 100 ms
			// and pump messages.
			while (0 < listBox.Items.Count)
			{
				xoopsUrl = textBoxTarget.Text;
				if(currItem <= progressBar.Maximum)
				{
					progressBar.Value = currItem;
				}
				labelNumber.Text = currItem + "/" + progressBar.Maximum;
				if (backgroundWorker.IsBusy != true)
				{
					// サーバー側へファイルをアップロード
					filePath = (string)listBox.Items[0];
					title = textBoxTitle.Text;
					tag = textBoxTag.Text;
					desc = richTextBoxDesc.Text;
					appendLog("post start:" + filePath);
					// Maps the selected option to minutes: 12 hours is 720, 24 hours is 1440, 2
					// days is 2880.
					deleteTimeLimit = 0;
					if(this.radioButton5Min.Checked)
					{
						deleteTimeLimit = 5;
					}
					else if(this.radioButton30Min.Checked)
					{
						deleteTimeLimit = 30;
					}
					else if(this.radioButton60Min.Checked)
					{
						deleteTimeLimit = 60;
					}
					else if(this.radioButton12Hour.Checked)
					{
						deleteTimeLimit = 720;
					}
					else if(this.radioButton24Hour.Checked)
					{
						deleteTimeLimit = 1440;
					}
					else if(this.radioButton2Day.Checked)
					{
						deleteTimeLimit = 2880;
					}
					// バックグラウンドでファイルをアップロード
					backgroundWorker.RunWorkerAsync();
				}
				else
				{
					System.Threading.Thread.Sleep(100);
				}
				// Pumping messages here is what lets RunWorkerCompleted, the Cancel click and
				// repaints run while this handler is still looping.
				System.Windows.Forms.Application.DoEvents();
				// Cancel only stops new uploads from starting; a running worker finishes, and its
				// completion handler still runs later.
				if(this.flgCancel == true)
				{
					this.flgCancel = false;
					break;
				}
			}
			labelNumber.Text = "0/0";
			progressBar.Value = 0;
			ButtonPost.Enabled = true;
			ButtonListClear.Enabled = true;
			ButtonLogClear.Enabled = true;
			ButtonCancel.Enabled = false;
			appendLog("post complete");
		}

		// 画像データをアップロード(line形式)
		private void ImagePost()
		{
			// Reads the whole file into memory and posts it as a raw octet-stream body, sending
			// the session cookie; the response goes to the console.
			FileStream fs = new FileStream(filePath, FileMode.Open);
			byte[] buf = new byte[fs.Length];
			fs.Read(buf, 0, (int)fs.Length);

			HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(xoopsUrl + "index.php?page=ext_upload");
			req.Method = "POST";
			req.ContentType = "application/octet-stream";

			req.CookieContainer = cookie;
			req.ContentLength = buf.Length;
			Stream ostream = req.GetRequestStream();

			ostream.Write(buf, 0, buf.Length);
			ostream.Close();

			WebResponse resp = req.GetResponse();
			Stream responseBody = resp.GetResponseStream();
			StreamReader sr = new StreamReader(responseBody);
			Console.WriteLine(sr.ReadToEnd());
			sr.Close();
			fs.Close();

			buf = null;
		}

	// 画像データをアップロード(multipart形式)
		private void ImagePostMultiPart()
		{
			// 送信先スクリプト
			string postTo = xoopsUrl + "index.php?page=ext_upload";

			// The same UTF-8 encoding is used for the form text and for reading the response.
			System.Text.Encoding utf8 = System.Text.Encoding.GetEncoding("UTF-8");

			// バウンダリ
			string boundary = Environment.TickCount.ToString();

			// リクエストオブジェクトを作成
			HttpWebRequest req = (HttpWebRequest)WebRequest.Create(postTo);

			// メソッドの指定
			req.Method = "POST";

			// ContentTypeヘッダを作成
			req.ContentType = "multipart/form-data; boundary=" + boundary;

			req.CookieContainer = cookie;

			// 送信するformのヘッダを作成
			string s;
			// Each form part is a "--boundary" line, a Content-Disposition header, a blank line,
			// then the value and CRLF. The file part carries the full local path as its filename
			// and is followed by the raw bytes.
			s  = "--" + boundary + "\r\n";
			s += "Content-Disposition: form-data; name=\"page\"\r\n\r\n";
			s += "ext_upload\r\n";
			s += "--" + boundary + "\r\n";
			s += "Content-Disposition: form-data; name=\"title\"\r\n\r\n";
			s += title + "\r\n";
			s += "--" + boundary + "\r\n";
			s += "Content-Disposition: form-data; name=\"desc\"\r\n\r\n";
			s += desc + "\r\n";
			s += "--" + boundary + "\r\n";
			s += "Content-Disposition: form-data; name=\"tag\"\r\n\r\n";
			s += tag + "\r\n";
			s += "--" + boundary + "\r\n";
			s += "Content-Disposition: form-data; name=\"time_limit\"\r\n\r\n";
			s += deleteTimeLimit + "\r\n";
			s += "--" + boundary + "\r\n";
			s += "Content-Disposition: form-data; name=\"upfile\"; filename=\"";
			s += filePath;
			s += "\"\r\nContent-Type: application/octet-stream\r\n";
			s += "Content-Transfer-Encoding: binary\r\n\r\n";
			byte[] bHeaderA = utf8.GetBytes(s);

			// 送信するformのフッタを作成
			s  = "\r\n--" + boundary + "--\r\n";
			// The closing part: CRLF ending the file data, then "--boundary--".
			byte[] bHeaderB = utf8.GetBytes(s);

			// ファイルストリームを開く
			FileStream fileStream = new FileStream(
				filePath, FileMode.Open,
				FileAccess.Read
			);

			// 送信ファイルサイズを計算
			req.ContentLength =
				bHeaderA.Length +
				bHeaderB.Length +
				fileStream.Length;

			// ContentLength was set to header plus footer plus file size, and the bytes written
			// must total exactly that. For example, a 300-byte header, 44-byte footer and
			// 10000-byte file give 10344.
			Stream reqStream;
			try
			{
				// リクエストストリームを取得
				reqStream = req.GetRequestStream();

				// formのヘッダを送信
				reqStream.Write(bHeaderA, 0, bHeaderA.Length);

				// ファイルストリームからリクエストストリームにコピー
				byte[] buf = new byte[4096];
					//4096B(4KB)ずつ分割して送信する
				int readSize = 0;
				// Copies the file in 4096-byte chunks until Read returns 0 at end of file.
				while(true){
					readSize = fileStream.Read(buf, 0, buf.Length);
					if(readSize == 0){
						break;
					}
					reqStream.Write(buf, 0, readSize);
				}
			}
			finally
			{
				// The file is closed even if a write fails; the exception still propagates and
				// reaches RunWorkerCompleted as e.Error.
				fileStream.Close();
			}

			// formのフッタ送信
			reqStream.Write(bHeaderB, 0, bHeaderB.Length);

			// リクエストストリームを閉じる
			reqStream.Close();

			// レスポンスを受信
			WebResponse webRes = req.GetResponse();

			// レスポンスストリームを取得
			Stream resStream = webRes.GetResponseStream();

			// 文字コードを指定して
			StreamReader sr = new StreamReader(resStream, utf8);

			// 表示
			Console.WriteLine(sr.ReadToEnd());
			// The server reply is only echoed to the console and is not checked for success.
			sr.Close();
		}

		private void ButtonCancel_Click(object sender, System.EventArgs e)
		{
			flgCancel = true;
		}

		private void ButtonListClear_Click(object sender, System.EventArgs e)
		{
			listBox.Items.Clear();
		}

		private void ButtonLogClear_Click(object sender, System.EventArgs e)
		{
			richTextBox.Clear();
		}

		private void backgroundWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
		{
			// Runs on a worker thread; any exception thrown here is captured by BackgroundWorker
			// and passed to RunWorkerCompleted.
			ImagePostMultiPart();
		}


		private void backgroundWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
		{
			// Runs on the UI thread. The entry is removed whether or not the upload failed, so
			// failures are logged but never retried. Remove drops the first matching string.
			listBox.Items.Remove(filePath);
			currItem++;
			if(e.Error != null)
			{
				appendLog("post error:" + filePath + ":" + e.Error.Message);
			}
			else
			{
				appendLog("post end:" + filePath);
			}
		}

		private void VersionToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			// バージョン情報を取得
			string ver = System.Windows.Forms.Application.ProductVersion;
			System.Windows.Forms.MessageBox.Show("SpickyUploader " + ver + " (C) 2009 Example Author", "SpickyUploader");
		}

		// ログ文字列を出力
		private void appendLog(string s)
		{
			// Each log line is prefixed with a year/month/day 24-hour timestamp and a colon.
			richTextBox.AppendText(DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + ":" + s + "\r\n");
		}

		private void buttonLogin_Click(object sender, System.EventArgs e)
		{
			login();
			if(loginCheck())
			{
				appendLog("Login");
			}
			else
			{
				appendLog("Login failure");
				System.Windows.Forms.MessageBox.Show("ログインに失敗しました\r\nID、パスワードを確認してください。\r\nまた、spickyモジュールのアクセス権限、\r\nモジュール内の外部ツールアップロード権限\r\nがあるか確認してください。\r\n");
			}
		}

		// URLチェック(ベースURLも派生)
		private bool checkUrl()
		{
			// The greedy group 1 takes everything before the last "modules/" that is followed by a
			// name and a slash; for "<root>modules/spicky/" it yields "<root>". A length of 0
			// means no match.
			Regex regex = new Regex(
				"(.+)modules\\/(.+)\\/",
				 RegexOptions.Singleline | RegexOptions.IgnoreCase
				);
			Match match = regex.Match(textBoxTarget.Text);
			if(match.Length == 0)
			{
				return false;
			}
			baseUrl = match.Groups[1].Value;
			return true;
		}

		// ログイン処理
		private void login()
		{
			// ベースURLを派生
			Regex regex = new Regex(
				"(.+)modules\\/(.+)\\/",
				 RegexOptions.Singleline | RegexOptions.IgnoreCase
				);
			Match match = regex.Match(textBoxTarget.Text);
			if(match.Length == 0)
			{
				System.Windows.Forms.MessageBox.Show("URLが不正です");
				return;
			}
			baseUrl = match.Groups[1].Value;

			// Shift_JIS is used only to wrap the response stream, which is closed without being
			// read.
			System.Text.Encoding enc = System.Text.Encoding.GetEncoding("shift_jis");
			string loginurl = baseUrl + "user.php";

			// POST送信する文字列を作成
			string postData = "uname=" + Uri.EscapeDataString(textBoxId.Text) + "&pass=" + Uri.EscapeDataString(textBoxPassword.Text) + "&op=login";

			// 文字列をByte型配列に変換
			byte[] postDataBytes = System.Text.Encoding.ASCII.GetBytes(postData);

			// HttpWebRequestの作成
			HttpWebRequest req = (HttpWebRequest)WebRequest.Create(loginurl);

			// メソッドにPOSTを指定
			req.Method = "POST";

			// ContentTypeを"application/x-www-form-urlencoded"にする
			req.ContentType = "application/x-www-form-urlencoded";

			// POST送信するデータの長さを指定
			req.ContentLength = postDataBytes.Length;

			// The response's Set-Cookie headers are stored here, which establishes the session for
			// the later requests.
			req.CookieContainer = cookie;

			WebResponse res;
			try
			{
				// データをPOST送信するためのStreamを取得
				Stream reqStream = req.GetRequestStream();

				// 送信するデータを書き込む
				reqStream.Write(postDataBytes, 0, postDataBytes.Length);
				reqStream.Close();

				// サーバーからの応答を受信するためのHttpWebResponseを取得
				res = req.GetResponse();
			}
			catch(WebException ex)
			{
				// Network and HTTP errors are only logged; the caller learns of the failure
				// through loginCheck.
				appendLog(ex.Message);
				return;
			}

			// 応答データを受信するためのStreamを取得
			Stream resStream = res.GetResponseStream();

			// 文字コードを指定
			StreamReader reader = new StreamReader(resStream, enc);
			// "Login" is logged whenever the request completes; whether the credentials worked is
			// decided only by loginCheck.
			reader.Close();
			appendLog("Login");
		}

		// ログアウト処理
		private void logout()
		{
			// Uses checkUrl to derive baseUrl, then requests the logout page with the same session
			// cookie.
			if(!checkUrl())
			{
				System.Windows.Forms.MessageBox.Show("URLが不正です");
				return;
			}

			string logoutUrl = baseUrl + "user.php?op=logout";
			System.Text.Encoding enc = System.Text.Encoding.GetEncoding("shift_jis");

			// HttpWebRequestの作成
			HttpWebRequest req = (HttpWebRequest)WebRequest.Create(logoutUrl);

			// メソッドにGETを指定
			req.Method = "GET";

			// ContentTypeを"application/x-www-form-urlencoded"にする
			req.ContentType = "application/x-www-form-urlencoded";

			// クッキー情報をセット
			req.CookieContainer = cookie;

			// サーバーからの応答を受信するためのHttpWebResponseを取得
			WebResponse res;
			try
			{
				res = req.GetResponse();
			}
			catch(WebException ex)
			{
				appendLog(ex.Message);
				return;
			}

			// 応答データを受信するためのStreamを取得
			Stream resStream = res.GetResponseStream();

			// 文字コードを指定
			StreamReader reader = new StreamReader(resStream, enc);
			reader.Close();
			appendLog("Logout");
		}

		// ログインユーザのチェック
		private bool loginCheck()
		{
			if(!checkUrl())
			{
				appendLog("URL NG");
				return false;
			}

			System.Text.Encoding enc = System.Text.Encoding.GetEncoding("shift_jis");
			// Builds the URL from the text box as entered, not from baseUrl, so the text needs its
			// trailing slash.
			String url = textBoxTarget.Text + "index.php?page=ext_info";

			// HttpWebRequestの作成
			HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);

			// メソッドにGETを指定
			req.Method = "GET";

			// ContentTypeを"application/x-www-form-urlencoded"にする
			req.ContentType = "application/x-www-form-urlencoded";

			// クッキー情報をセット
			req.CookieContainer = cookie;

			// サーバーからの応答を受信するためのHttpWebResponseを取得
			WebResponse res;
			try
			{
				res = req.GetResponse();
			}
			catch(WebException ex)
			{
				appendLog(ex.Message);
				return false;
			}

			// 応答データを受信するためのStreamを取得
			Stream resStream = res.GetResponseStream();

			// 文字コードを指定
			StreamReader reader = new StreamReader(resStream, enc);
			string html = reader.ReadToEnd();
			reader.Close();

			// Login counts as good only when the ext_info page contains "upload_ok" in any letter
			// case; the result also decides whether ButtonPost_Click proceeds.
			System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex(
				"upload_ok",
				 RegexOptions.Singleline | RegexOptions.IgnoreCase
				);
			Match match = re.Match(html);
			if(match.Success)
			{
				appendLog("Login OK");
			}
			else
			{
				appendLog("Login NG");
			}
			return match.Success;
		}

		private void buttonLogout_Click(object sender, System.EventArgs e)
		{
			logout();
		}

		private void HelpMenuItem_Click(object sender, System.EventArgs e)
		{
			// Opens the help page with the shell, so the system's default browser shows it.
			System.Diagnostics.Process.Start("http://help.example/wiki/SpickyUploader%E3%81%AB%E3%81%A4%E3%81%84%E3%81%A6");
		}
	}
}
