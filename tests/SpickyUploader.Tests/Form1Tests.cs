/*
 * Runs the XoopsSite program as a mono process on a free loopback port and drives Form1 against
 * it. xUnit builds one Site per test class and shares it across the tests here. Controls are found
 * by name, and non-public members (OnDragDrop, OnDragEnter, login, loginCheck, appendLog) are
 * invoked by reflection, so renaming any of them breaks these tests. Uploads are checked both by
 * the files saved in Site.Dir and by the lines the site printed, which Site collects from its
 * standard output.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using SpickyUploader;
using Xunit;

// The stand-in site (stubs/XoopsSite) run as the README runs it, with one user alice:secret.
public class Site : IDisposable
{
	public readonly string Dir = Path.Combine(Path.GetTempPath(), "xoopssite-" + Guid.NewGuid().ToString("N"));
	public readonly string Url;
	readonly Process process;
	readonly List<string> output = new List<string>();

	public Site()
	{
		// Port 0 makes the system pick a free port. The listener is stopped at once so that the
		// site process can bind that port.
		TcpListener free = new TcpListener(IPAddress.Loopback, 0);
		free.Start();
		int port = ((IPEndPoint)free.LocalEndpoint).Port;
		free.Stop();
		Url = "http://127.0.0.1:" + port + "/modules/spicky/";
		// The arguments are port, upload directory and one user. There is no --guest, so the site
		// refuses uploads without a login.
		ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "XoopsSite.exe") + "\" " + port + " \"" + Dir + "\" alice:secret");
		start.UseShellExecute = false;
		start.RedirectStandardOutput = true;
		process = Process.Start(start);
		// The output is read on another thread, hence the lock. e.Data is null when the stream
		// ends, and Line skips those entries.
		process.OutputDataReceived += (s, e) => { lock(output) output.Add(e.Data); };
		process.BeginOutputReadLine();
		// Blocks until the site reports it is listening, so that no test sends a request too
		// early.
		Line("listening");
	}

	// The line the site printed that holds the text, waited for a while.
	public string Line(string text)
	{
		// Polls 100 times at 100 ms, about 10 seconds. Lines are never consumed, so the first line
		// ever printed that contains the text is returned.
		for(int i = 0; i < 100; i++)
		{
			lock(output)
			{
				string line = output.FirstOrDefault(l => l != null && l.Contains(text));
				if(line != null) return line;
			}
			Thread.Sleep(100);
		}
		throw new TimeoutException("the site printed no line with " + text);
	}

	public void Dispose()
	{
		process.Kill();
		if(Directory.Exists(Dir)) Directory.Delete(Dir, true);
		// Removes the INI file that tests write at the same path IniFileIO uses.
		File.Delete(Path.Combine(Application.StartupPath, "SpickyUploader.ini"));
	}
}

public class Form1Tests : IClassFixture<Site>
{
	readonly Site site;

	public Form1Tests(Site site)
	{
		this.site = site;
	}

	/// <summary>
	/// Searches child controls recursively. The [0] throws if no control has that name.
	/// </summary>
	static T Find<T>(Form1 form, string name) where T : Control
	{
		return (T)form.Controls.Find(name, true)[0];
	}

	/// <summary>
	/// Finds only non-public instance methods declared on the given type. Any other name makes
	/// GetMethod return null, and the call then throws.
	/// </summary>
	static object Call(object target, Type type, string method, params object[] args)
	{
		return type.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
	}

	static string Log(Form1 form)
	{
		return Find<RichTextBox>(form, "richTextBox").Text;
	}

	/// <summary>
	/// Points the form at the local site, so each request goes to the XoopsSite process.
	/// </summary>
	Form1 Open(string id, string password)
	{
		Form1 form = new Form1();
		form.Show();
		Find<TextBox>(form, "textBoxTarget").Text = site.Url;
		Find<TextBox>(form, "textBoxId").Text = id;
		Find<TextBox>(form, "textBoxPassword").Text = password;
		return form;
	}

	static void Drop(Form1 form, params string[] files)
	{
		// Key state 0, position 0,0; only Copy is allowed. typeof(Control) is passed because
		// OnDragDrop is declared there.
		DragEventArgs e = new DragEventArgs(new DataObject(DataFormats.FileDrop, files), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.None);
		Call(Find<ListBox>(form, "listBox"), typeof(Control), "OnDragDrop", e);
	}

	string[] Pictures(params string[] names)
	{
		string dir = Path.Combine(site.Dir, Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		// Each file holds seven bytes, which the upload test checks as size=7.
		return names.Select(n => { string p = Path.Combine(dir, n); File.WriteAllBytes(p, new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 0, 1, 2 }); return p; }).ToArray();
	}

	[Fact]
	public void StartShowsTheSavedSettingsOrTheHintWithoutAFile()
	{
		string ini = Path.Combine(Application.StartupPath, "SpickyUploader.ini");
		File.Delete(ini);
		using(Form1 form = new Form1())
		{
			Assert.Equal("http://www.example.com/modules/spicky/", Find<TextBox>(form, "textBoxTarget").Text);
			Assert.Equal("", Find<TextBox>(form, "textBoxId").Text);
		}
		// The "p=w" value checks that only the first '=' separates key and value.
		File.WriteAllLines(ini, new[] { "[SpickyUploader]", "url=http://site.test/modules/spicky/", "id=bob", "password=p=w" });
		using(Form1 form = new Form1())
		{
			Assert.Equal("http://site.test/modules/spicky/", Find<TextBox>(form, "textBoxTarget").Text);
			Assert.Equal("bob", Find<TextBox>(form, "textBoxId").Text);
			Assert.Equal("p=w", Find<TextBox>(form, "textBoxPassword").Text);
		}
	}

	[Fact]
	public void DroppedFilesAreListedAndADragWithoutFilesIsRefused()
	{
		using(Form1 form = new Form1())
		{
			ListBox list = Find<ListBox>(form, "listBox");
			// These paths need not exist, because a drop only lists them.
			Drop(form, "/tmp/a.png", "/tmp/b.png");
			Assert.Equal(new object[] { "/tmp/a.png", "/tmp/b.png" }, list.Items.Cast<object>());

			// The data holds text but no FileDrop entry, and the test expects the effect to become
			// None.
			DragEventArgs text = new DragEventArgs(new DataObject(DataFormats.Text, "a.png"), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy);
			Call(list, typeof(Control), "OnDragEnter", text);
			Assert.Equal(DragDropEffects.None, text.Effect);
		}
	}

	[Fact]
	public void ClearButtonsEmptyTheListAndTheLog()
	{
		using(Form1 form = Open("", ""))
		{
			Drop(form, "/tmp/a.png");
			Call(form, typeof(Form1), "appendLog", "line");
			Find<Button>(form, "ButtonListClear").PerformClick();
			Assert.Empty(Find<ListBox>(form, "listBox").Items);
			Find<Button>(form, "ButtonLogClear").PerformClick();
			Assert.Equal("", Log(form));
		}
	}

	[Fact]
	public void LoginChecksThePasswordAndTheUrl()
	{
		using(Form1 form = Open("alice", "secret"))
		{
			Find<Button>(form, "buttonLogin").PerformClick();
			Assert.Contains("Login OK", Log(form));
		}
		using(Form1 form = Open("alice", "wrong"))
		{
			// With a wrong password the site sets no session cookie, and the test expects
			// loginCheck to be false.
			Call(form, typeof(Form1), "login");
			Assert.False((bool)Call(form, typeof(Form1), "loginCheck"));
			Assert.Contains("Login NG", Log(form));

			// Without the modules/spicky/ path the site answers 404, and the test expects "URL NG"
			// to be logged.
			Find<TextBox>(form, "textBoxTarget").Text = site.Url.Replace("modules/spicky/", "");
			Assert.False((bool)Call(form, typeof(Form1), "loginCheck"));
			Assert.Contains("URL NG", Log(form));

			// no server: the failure is logged and the program goes on
			Find<TextBox>(form, "textBoxTarget").Text = "http://127.0.0.1:1/modules/spicky/";
			Call(form, typeof(Form1), "login");
			Assert.False((bool)Call(form, typeof(Form1), "loginCheck"));
		}
	}

	[Fact]
	public void LogoutEndsTheUploadRights()
	{
		using(Form1 form = Open("alice", "secret"))
		{
			// A logout before any login is still expected to log "Logout".
			Find<Button>(form, "buttonLogout").PerformClick();
			Assert.Contains("Logout", Log(form));
			Find<Button>(form, "buttonLogin").PerformClick();
			Find<Button>(form, "buttonLogout").PerformClick();
			Assert.False((bool)Call(form, typeof(Form1), "loginCheck"));

			// Port 1 has no server, and the test only needs the click to return without an
			// exception.
			Find<TextBox>(form, "textBoxTarget").Text = "http://127.0.0.1:1/modules/spicky/";
			Find<Button>(form, "buttonLogout").PerformClick();
		}
	}

	[Fact]
	public void UploadSendsEachListedFileWithItsFields()
	{
		using(Form1 form = Open("alice", "secret"))
		{
			string[] files = Pictures("up1.png", "up2.png");
			string folder = Path.GetDirectoryName(files[0]);
			// A folder is dropped between the two files. The test expects an error line for it
			// while both files are still sent.
			Drop(form, files[0], folder, files[1]);
			Find<TextBox>(form, "textBoxTitle").Text = "夏の空";
			Find<TextBox>(form, "textBoxTag").Text = "sky";
			Find<RichTextBox>(form, "richTextBoxDesc").Text = "blue";
			// The site prints this choice as time_limit=30.
			Find<RadioButton>(form, "radioButton30Min").Checked = true;
			Find<Button>(form, "ButtonPost").PerformClick();

			Assert.Empty(Find<ListBox>(form, "listBox").Items);
			// Carriage returns are dropped, so the check holds for both kinds of line ending.
			Assert.EndsWith("post complete\n", Log(form).Replace("\r", ""));
			Assert.Contains("post error:" + folder + ":", Log(form));
			foreach(string name in new[] { "up1.png", "up2.png" })
			{
				Assert.Equal(7, new FileInfo(Path.Combine(site.Dir, name)).Length);
				// The user name shows that the session cookie from login was sent. The title shows
				// that the UTF-8 text reached the site unchanged.
				Assert.EndsWith("user=alice file=" + name + " size=7 title=夏の空 tag=sky desc=blue time_limit=30", site.Line("file=" + name));
			}
		}
	}

	[Fact]
	public void CancelLeavesTheFilesNotYetSentListed()
	{
		using(Form1 form = Open("alice", "secret"))
		{
			string[] files = Pictures("c1.png", "c2.png", "c3.png");
			Drop(form, files);
			RichTextBox log = Find<RichTextBox>(form, "richTextBox");
			// TextChanged fires on every log change. Cancel is clicked once "post end:" appears,
			// which is after the first file, so c1 is saved, c2 is not, and c2 and c3 stay listed.
			log.TextChanged += (s, e) => { if(log.Text.Contains("post end:")) Find<Button>(form, "ButtonCancel").PerformClick(); };
			Find<Button>(form, "ButtonPost").PerformClick();

			Assert.Equal(new object[] { files[1], files[2] }, Find<ListBox>(form, "listBox").Items.Cast<object>());
			Assert.True(File.Exists(Path.Combine(site.Dir, "c1.png")));
			Assert.False(File.Exists(Path.Combine(site.Dir, "c2.png")));
		}
		// cancelled while a file is on its way, the list cleared and a new file dropped: the new file stays listed
		using(Form1 form = Open("alice", "secret"))
		{
			string[] files = Pictures("d1.png", "d2.png");
			Drop(form, files[0]);
			RichTextBox log = Find<RichTextBox>(form, "richTextBox");
			// Here Cancel is clicked at "post start:", while d1 is still being sent. The list is
			// then cleared and d2 dropped before that upload ends.
			log.TextChanged += (s, e) => { if(log.Text.Contains("post start:")) Find<Button>(form, "ButtonCancel").PerformClick(); };
			Find<Button>(form, "ButtonPost").PerformClick();
			Find<Button>(form, "ButtonListClear").PerformClick();
			Drop(form, files[1]);
			// Waits up to about 10 seconds and pumps messages with DoEvents, so the end of the
			// upload can reach the form.
			for(int i = 0; i < 100 && !log.Text.Contains("post end:"); i++)
			{
				Application.DoEvents();
				Thread.Sleep(100);
			}
			Assert.Contains("post end:" + files[0], log.Text);
			// The upload that ends after the cancel must not remove d2, which was dropped
			// afterwards.
			Assert.Equal(new object[] { files[1] }, Find<ListBox>(form, "listBox").Items.Cast<object>());
		}
	}
}
