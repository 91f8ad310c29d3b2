namespace TelraDex.Client.Dewarp
{
	/// <summary>
	/// 内部エラー
	/// </summary>
	public enum InternalError
	{
		/// <summary>成功</summary>
		Success = 0,
		/// <summary>一般的な処理エラー</summary>
		ProcessErr = -1,
		/// <summary>不正なパラメータ</summary>
		ParamErr = -2,
		/// <summary>不正なパラメータポインタ</summary>
		ParamPointerErr = -3,
		/// <summary>不正なパラメータサイズ</summary>
		ParamSizeErr = -4,
		/// <summary>不正なパラメータ内部値</summary>
		ParamInnervalueErr = -5,
		/// <summary>不正なパラメータメタデータ</summary>
		ParamMetadataErr = -6,
		/// <summary>イメージデータがセットされていない状態</summary>
		NoImageErr = -7,
		/// <summary>非サポート設定</summary>
		ConditionErr = -8,

		/// <summary>初期化エラー</summary>
		InitErr = -50,

		/// <summary>その他のエラー</summary>
		OthersErr = -99,

		/// <summary>フレームメモリ不足</summary>
		OutOfMemoryErr = 9999,

		/// <summary>イメージデータエラー以外の原因のエラー</summary>
		ErrorOtherThanImage = 10000,
	}
}
