/*
 * Writes log lines into rotating files named after the construction time plus a counter, filtered
 * by a binary bit mask of message types. Each line carries the milliseconds since construction, a
 * view number, the type and the message. When a file reaches 95% of MaxFileLength it rolls over to
 * the next counter, and logging stops once the counter reaches MaxFileCount. The public entry
 * points lock on the instance.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;

namespace TelraDex.Client.Log
{
	/// <summary>
	/// ログ出力を行うクラス
	/// </summary>
	public class CommonLog : BaseLog
	{
		private Stopwatch _sw;

		private int _fileCounter;
		/// <summary>
		/// The mask of enabled OutputType bits; zero makes Open refuse.
		/// </summary>
		private int _outputLevel;

		/// <summary>
		/// The rollover threshold is MaxFileLength times this value.
		/// </summary>
		private decimal MAX_FILE_SIZE_COEF = 0.95m;
		private String _baseFileName = String.Empty;

		//[プロパティ]----------------------------

		/// <summary>ログを出力するディレクトリ　必須</summary>
		public String OutputDirectory { get; set; }

		/// <summary>１つのファイルの最大サイズ 作成するファイルの大きさ</summary>
		public long MaxFileLength { get; set; }

		/// <summary>作成するファイルの数</summary>
		public int MaxFileCount { get; set; }

		/// <summary>2進数　1桁ごとに表す区分が異なる</summary>
		public String OutputLevel
		{
			get
			{
				// The value is written in binary without leading zeros, so a mask of 5 gives
				// "101".
				return Convert.ToString(_outputLevel, 2);
			}
			set
			{
				try
				{
					// "101" parses to 5, which enables Error and Information; text that is not
					// valid binary resets the mask to 0.
					_outputLevel = Convert.ToInt32(value, 2);
				}
				catch (Exception e)
				{
					if (e is ArgumentOutOfRangeException
					|| e is ArgumentException
					|| e is FormatException
					|| e is OverflowException)
					{
						_outputLevel = 0;
					}
					else
					{
						throw;
					}
				}
			}
		}

		//[メソッド]------------------------------

		public CommonLog()
			: base()
		{
			// The name is fixed here, so all rolled-over files share it and differ only by
			// counter.
			_baseFileName = System.DateTime.Now.ToString("yyyyMMdd_HHmmss");

			_sw = Stopwatch.StartNew();
		}


		/// <summary>
		/// デストラクタ
		/// </summary>
		~CommonLog()
		{
			if (IsOpened)
			{
				Close();
			}
		}


		/// <summary>
		/// viewNumberとoutputLevelを受け取り、対象のViewにLevelが出力対象に入っているかで出力文字列を変える
		/// </summary>
		/// <param name="viewNumber"></param>
		/// <param name="type"></param>
		/// <param name="message"></param>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public bool WriteLog(int viewNumber, OutputType type, String message)
		{
			if (!IsOpened)
			{
				return false;
			}

			// Filtered-out types count as success without writing anything.
			if (!IsOutput(type, _outputLevel))
			{
				return true;
			}

			//改行コードで終わっていないなら
			if (!message.EndsWith("\n"))
			{
				message += "\n";
			}

			// A message such as "x" from view 3 at 1500 ms becomes "1500, 3, <type text>, x"
			// followed by a newline.
			String str = String.Format("{0}, {1}, {2}, {3}", _sw.ElapsedMilliseconds.ToString(), viewNumber, type.ToStringFromEnum(), message);

			bool isSuccess = Write(str);

			//ログの出力に失敗したなら
			if (!isSuccess)
			{
				// After a failure the log stays closed, and later calls return false.
				Close();
			}

			return isSuccess;
		}

		/// <summary>
		/// 出力するモジュールに出力しようとしているレベルが適合しているか
		/// </summary>
		/// <param name="type"></param>
		/// <param name="outputLevel"></param>
		/// <returns></returns>
		private bool IsOutput(OutputType type, int outputLevel)
		{
			//1Byteの箇所はすべて0にしかなり得ないのでキャストしても大丈夫
			return ((int)type & outputLevel) != 0;	
		}

		/// <summary>
		/// Counter 2 gives &lt;base&gt;_2.log in OutputDirectory; a null directory makes
		/// Path.Combine throw, and base.Open reports that as false.
		/// </summary>
		protected override string CreatePath()
		{
			//出力ファイル名　yyyyMMdd_HHmmss_i.log
			string fileName = String.Format(@"{0}_{1}{2}", _baseFileName, _fileCounter, ".log");
			return Path.Combine(OutputDirectory, fileName);
		}

		/// <summary>
		/// With MaxFileLength 1000, the threshold is 950 bytes. The check runs after each write, so
		/// the last message can carry a file past it.
		/// </summary>
		protected override bool IsReOpen()
		{
			//ファイル分割設定が無効になっているなら分割しない
			if (MaxFileLength == 0)
			{
				return false;
			}

			//(分割を有効にしていて)設定の数値 * 係数(出力する文字列はバイナリに変換され大きくなるので少し小さめに設定する)がファイルのサイズ以上なら
			return (long)(MaxFileLength * MAX_FILE_SIZE_COEF) <= _fileStream.Length;
		}

		/// <summary>
		/// Requires OutputLevel to be set before opening.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public override bool Open()
		{
			//出力対象のレベルが何も設定されていないなら
			if (_outputLevel == 0)
			{
				return false;
			}

			return base.Open();
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		protected override bool ReOpen()
		{
			//ファイルの出力数を1加算する
			_fileCounter++;

			// With MaxFileCount 3, files _0 to _2 are written, and the rollover to counter 3
			// closes the log instead. With the default of 0, the first rollover closes it.
			if (MaxFileCount <= _fileCounter)
			{
				Close();
				return false;
			}

			return base.ReOpen();
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public override void Close()
		{
			base.Close();
		}

		/// <summary>
		/// Each value is a distinct bit, so the types combine in the OutputLevel mask.
		/// </summary>
		public enum OutputType
		{
			Error = 0x00000001,
			Warning = 0x00000002,
			Information = 0x00000004,
			Debug = 0x00000008
		}
	}
}
