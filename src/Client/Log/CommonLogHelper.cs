/*
 * Writes to the shared plugin log on behalf of one item, using the item's Name parsed as an
 * integer as the view number.
 */
using TelraDex.Client.Log;

using VideoOS.Platform;

namespace TelraDex.Client.Log
{
	public class CommonLogHelper
	{
		/// <summary>プラグインのビュー番号(ログファイルに出力する際に使用)</summary>
		Item _ownerItem;

		//[メソッド]--------------------------------
		public CommonLogHelper(Item ownerItem)
		{
			_ownerItem = ownerItem;
		}

		/// <summary>
		/// ログにメッセージを書き込む
		/// </summary>
		/// <param name="type"></param>
		/// <param name="str"></param>
		public void WriteLog(CommonLog.OutputType type, string str)
		{
			//ビュー番号の数値化
			if (_ownerItem != null)
			{
				// A Name that is not an integer leaves the view number at 0; a null item writes
				// nothing.
				int viewNumber = 0;
				int.TryParse(_ownerItem.Name, out viewNumber);

				//ログ出力
				DewarpPluginDefinition.CommonLogInstance.WriteLog(viewNumber, type, str);
			}
		}
	}
}
