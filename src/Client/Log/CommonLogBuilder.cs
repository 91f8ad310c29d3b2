/*
 * Collects optional settings and builds a CommonLog from them. Only the settings that were given
 * are applied; the rest keep CommonLog's defaults. GetInstance builds once and then keeps that log
 * in a static field shared by all builders.
 */
using System;
using System.Runtime.CompilerServices;

namespace TelraDex.Client.Log
{
	public class CommonLogBuilder
	{
		/// <summary>CommonLogのinstance</summary>
		static CommonLog _instance;

		//[プロパティ]--------------------------------------------
		/// <summary>作成するファイルの数</summary>
		public int? MaxFileCount { private get; set; }

		/// <summary>作成するファイルの大きさ</summary>
		public long? MaxFileLength { private get; set; }

		/// <summary>どのログを出力するか</summary>
		public String OutputLevel { private get; set; }

		/// <summary>ログ出力を行うディレクトリパス</summary>
		public String OutputDirectory { private get; set; }

		/// <summary>
		/// When true, Build also opens the log, which needs a nonzero OutputLevel.
		/// </summary>
		public bool WillOpen { private get; set; }

		//[メソッド]--------------------------------------------

		[MethodImpl(MethodImplOptions.Synchronized)]
		public CommonLog Build()
		{
			CommonLog cLog = new CommonLog();

			if (MaxFileCount.HasValue)
			{
				cLog.MaxFileCount = MaxFileCount.Value;
			}

			if (MaxFileLength.HasValue)
			{
				cLog.MaxFileLength = MaxFileLength.Value;
			}

			if (!string.IsNullOrEmpty(OutputLevel))
			{
				cLog.OutputLevel = OutputLevel;
			}

			if (!string.IsNullOrEmpty(OutputDirectory))
			{
				cLog.OutputDirectory = OutputDirectory;
			}

			// Open's result is not checked; callers can read IsOpened.
			if (WillOpen)
			{
				cLog.Open();
			}

			return cLog;
		}

		/// <summary>
		/// 獲得したCommonLogInstance
		/// </summary>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public CommonLog GetInstance()
		{
			// Only the first call builds; later calls return the same log even if this builder's
			// settings changed.
			if (_instance == null)
			{
				_instance = Build();
			}

			return _instance;
		}
	}
}
