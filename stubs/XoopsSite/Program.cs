// Stand-in for the XOOPS site and its spicky upload module, which can't be had here.
// It serves only what SpickyUploader calls: login and logout (user.php), the upload-rights page
// (ext_info) and the multipart upload (ext_upload), on 127.0.0.1.
// Usage: XoopsSite.exe PORT DIR NAME:PASSWORD... [--guest]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace XoopsSite
{
	public class Program
	{
		static Dictionary<string, string> users = new Dictionary<string, string>();
		static Dictionary<string, string> sessions = new Dictionary<string, string>();
		static bool guest;
		static string dir;

		public static void Main(string[] args)
		{
			dir = args[1];
			for(int i = 2; i < args.Length; i++)
			{
				int c = args[i].IndexOf(':');
				if(args[i] == "--guest")
				{
					guest = true;
				}
				else if(c > 0)
				{
					users[args[i].Substring(0, c)] = args[i].Substring(c + 1);
				}
			}
			Directory.CreateDirectory(dir);
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
			listener.Start();
			Console.WriteLine("listening on http://127.0.0.1:" + args[0] + "/");
			while(true)
			{
				HttpListenerContext ctx = listener.GetContext();
				try
				{
					handle(ctx.Request, ctx.Response);
				}
				catch(Exception ex)
				{
					Console.Error.WriteLine(ex);
					ctx.Response.StatusCode = 500;
				}
				ctx.Response.Close();
			}
		}

		static void handle(HttpListenerRequest req, HttpListenerResponse res)
		{
			Cookie cookie = req.Cookies["PHPSESSID"];
			string user = null;
			if(cookie != null)
			{
				sessions.TryGetValue(cookie.Value, out user);
			}
			string path = req.Url.AbsolutePath;
			string op = req.QueryString["op"];
			string page = req.QueryString["page"];
			if(path == "/user.php" && req.HttpMethod == "POST")
			{
				string body = new StreamReader(req.InputStream, Encoding.ASCII).ReadToEnd();
				Dictionary<string, string> form = new Dictionary<string, string>();
				foreach(string pair in body.Split('&'))
				{
					string[] kv = pair.Split(new char[] { '=' }, 2);
					form[Uri.UnescapeDataString(kv[0])] = kv.Length > 1 ? Uri.UnescapeDataString(kv[1].Replace('+', ' ')) : "";
				}
				string name, pass, expected;
				form.TryGetValue("op", out op);
				form.TryGetValue("uname", out name);
				form.TryGetValue("pass", out pass);
				if(op == "login" && name != null && users.TryGetValue(name, out expected) && expected == pass)
				{
					string sid = Guid.NewGuid().ToString("N");
					sessions[sid] = name;
					res.AppendHeader("Set-Cookie", "PHPSESSID=" + sid + "; path=/");
					write(res, "ようこそ " + name);
				}
				else
				{
					write(res, "ユーザー名またはパスワードが正しくありません");
				}
			}
			else if(path == "/user.php" && op == "logout")
			{
				if(cookie != null)
				{
					sessions.Remove(cookie.Value);
				}
				write(res, "ログアウトしました");
			}
			else if(path == "/modules/spicky/index.php" && page == "ext_info")
			{
				write(res, user != null || guest ? "upload_ok" : "upload_ng");
			}
			else if(path == "/modules/spicky/index.php" && page == "ext_upload" && req.HttpMethod == "POST")
			{
				if(user == null && !guest)
				{
					res.StatusCode = 403;
					write(res, "upload_ng");
					return;
				}
				upload(req, user ?? "guest");
				write(res, "upload_ok");
			}
			else
			{
				res.StatusCode = 404;
				write(res, "not found");
			}
		}

		// multipart/form-data を分解して upfile を保存し、各フィールドを1行で出力する
		static void upload(HttpListenerRequest req, string user)
		{
			Encoding latin1 = Encoding.GetEncoding("iso-8859-1");
			string boundary = "--" + req.ContentType.Substring(req.ContentType.IndexOf("boundary=") + 9);
			MemoryStream ms = new MemoryStream();
			req.InputStream.CopyTo(ms);
			string body = latin1.GetString(ms.ToArray());
			Dictionary<string, string> fields = new Dictionary<string, string>();
			string fileName = null;
			byte[] data = null;
			foreach(string part in body.Split(new string[] { boundary }, StringSplitOptions.None))
			{
				int head = part.IndexOf("\r\n\r\n");
				if(head < 0)
				{
					continue;
				}
				string headers = part.Substring(0, head);
				string content = part.Substring(head + 4);
				if(content.EndsWith("\r\n"))
				{
					content = content.Substring(0, content.Length - 2);
				}
				string name = attribute(headers, "name");
				if(name == "upfile")
				{
					fileName = attribute(headers, "filename");
					fileName = fileName.Substring(fileName.LastIndexOfAny(new char[] { '/', '\\' }) + 1);
					data = latin1.GetBytes(content);
				}
				else if(name != null)
				{
					fields[name] = Encoding.UTF8.GetString(latin1.GetBytes(content));
				}
			}
			File.WriteAllBytes(Path.Combine(dir, fileName), data);
			Console.WriteLine("upload user=" + user + " file=" + fileName + " size=" + data.Length
				+ " title=" + field(fields, "title") + " tag=" + field(fields, "tag")
				+ " desc=" + field(fields, "desc").Replace("\n", " ") + " time_limit=" + field(fields, "time_limit"));
		}

		static string attribute(string headers, string name)
		{
			string key = " " + name + "=\"";
			int start = headers.IndexOf(key);
			if(start < 0)
			{
				return null;
			}
			start += key.Length;
			return headers.Substring(start, headers.IndexOf('"', start) - start);
		}

		static string field(Dictionary<string, string> fields, string name)
		{
			string value;
			return fields.TryGetValue(name, out value) ? value : "";
		}

		static void write(HttpListenerResponse res, string text)
		{
			byte[] buf = Encoding.UTF8.GetBytes("<html><body>" + text + "</body></html>");
			res.ContentType = "text/html; charset=UTF-8";
			res.OutputStream.Write(buf, 0, buf.Length);
		}
	}
}
