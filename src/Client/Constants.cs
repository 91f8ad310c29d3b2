namespace TelraDex.Client
{
	/// <summary>
	/// 画面表示の定数
	/// </summary>
	public static class Constants
	{
		/// <summary>選択中フレームの枠の太さ(画面上のピクセル)</summary>
		public const int FRAME_SIZE = 4;

		/// <summary>ツールバーメニューの幅</summary>
		public const int TOOLBAR_MENU_SIZE = 160;
	}
}
