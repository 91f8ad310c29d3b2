/*
 * Base for a file log that writes UTF-8 text to a file created fresh by Open. The subclass
 * supplies the path and decides after each write whether to roll over. Write writes and flushes,
 * then asks IsReOpen; a true answer makes ReOpen close and reopen, which calls CreatePath again.
 * File and IO exceptions from opening and writing are caught and reported as false.
 */
using System;
using System.IO;
using System.Text;

using VideoOS.Platform.Client;

namespace TelraDex.Client.Log
{
	public abstract class BaseLog
	{
		/// <summary>出力するファイルストリーム</summary>
		protected FileStream _fileStream;

		/// <summary>
		/// Called on every Open, so it may return a different path each time.
		/// </summary>
		protected abstract string CreatePath();

		/// <summary>
		/// Asked after each write; _fileStream is still open when it is called.
		/// </summary>
		protected abstract bool IsReOpen();

		public bool IsOpened { get; private set; }

		public virtual bool Open()
		{
			bool isSuccess = false;

			// A stream that is already open is not replaced.
			if (_fileStream != null)
			{
				return false;
			}

			try
			{
				//出力するパス
				string path = CreatePath();

				//すでに同名のファイルが存在するなら例外を投げるが、何もしないようにする
				if (File.Exists(path))
				{
					// An existing file is never overwritten or appended to; Open fails instead.
					return false;
				}

				//出力するパスの親が存在していないなら新規に作る
				string dirPath = Path.GetDirectoryName(path);
				if (!Directory.Exists(dirPath))
				{
					Directory.CreateDirectory(dirPath);
				}

				//出力先ファイルを開く
				_fileStream = File.Create(path);

				// IsOpened is set only after File.Create succeeds, so any caught exception leaves
				// it false.
				IsOpened = true;

				isSuccess = true;
			}
			catch (UnauthorizedAccessException)
			{
			}
			catch (ArgumentNullException)
			{
			}
			catch (ArgumentException)
			{
			}
			catch (PathTooLongException)
			{
			}
			catch (DirectoryNotFoundException)
			{
			}
			catch (IOException)
			{
			}
			catch (NotSupportedException)
			{
			}

			return isSuccess;
		}

		/// <summary>
		/// ストリームを閉じる
		/// </summary>
		public virtual void Close()
		{
			//ファイルストリームを開放する
			if (_fileStream != null)
			{
				_fileStream.Close();
				_fileStream.Dispose();
				_fileStream = null;
			}

			IsOpened = false;
		}

		/// <summary>
		/// ファイルストリームを開き直す
		/// </summary>
		/// <returns></returns>
		protected virtual bool ReOpen()
		{
			// Close sets IsOpened to false, so a failed Open afterwards leaves the log closed.
			Close();

			return Open();
		}

		protected bool Write(string message)
		{
			if (_fileStream == null)
			{
				return false;
			}

			//出力する文字列がないなら何もしない
			if (string.IsNullOrEmpty(message))
			{
				// An empty message counts as success and skips the rollover check.
				return true;
			}

			//出力文字列を出力する(出力予定のバイナリのサイズが取得可能の場合はここの返り値はtrue)
			bool result = WriteCore(message);

			if (IsReOpen())
			{
				// The rollover result replaces the write result, so a successful write followed by
				// a failed reopen returns false.
				result = ReOpen();
			}

			return result;
		}

		private bool WriteCore(string message)
		{
			bool result = false;

			if (_fileStream == null)
			{
				return result;
			}

			//バイナリに変換
			byte[] buf = new UTF8Encoding().GetBytes(message);
			// A failed write or flush is reported as false; the stream itself is left open here.
			try
			{
				//出力
				_fileStream.Write(buf, 0, buf.Length);
				//バッファをフラッシュ
				_fileStream.Flush();

				result = true;
			}
			catch (ArgumentNullException)
			{
			}
			catch (ArgumentOutOfRangeException)
			{
			}
			catch (ArgumentException)
			{
			}
			catch (IOException)
			{
			}
			catch (ObjectDisposedException)
			{
			}
			catch (NotSupportedException)
			{
			}

			return result;
		}
	}
}
