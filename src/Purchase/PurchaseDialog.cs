namespace Purchase {
	/// <summary>
	/// Purchase error dialog settings. The type is passed to the network error dialog as its
	/// information level, in the same int as CDialog.EInformationType, where 0 means no dialog.
	/// </summary>
	public class PurchaseDialog {
		public enum EType {
			Normal = 1,         // 閉じるだけ
			ReturnTitle,        // タイトルへ戻る
			GooglePlayStore,    // ストアページを開く
			AppStore,           // ストアページを開く
		}
	}
}
