using System.Drawing.Drawing2D;
using System.Drawing;

namespace PrinterCalibration
{
	/// <summary>
	/// カラーパッチの表示処理を行うクラス
	/// </summary>
	/// 
	public class CPatch
	{
		//---------------------------------------------------------------------
		// 定数定義
		//---------------------------------------------------------------------
		public const int PATCH_WIDTH = 25;
		/// <summary>
		/// Patch size in pixels; drawing code places patches by these values.
		/// </summary>
		public const int PATCH_HEIGHT = 30;

        //---------------------------------------------------------------------
        // 定数定義
        //---------------------------------------------------------------------
        #region 定数定義

		/// <summary>	カラーパッチ種別	</summary>
		public enum PatchType
		{
			/// <summary>
			/// Failure must stay last; DrawPatch maps it to no brush, which draws the red cross.
			/// </summary>
			Light,		/// <summary>	Light  薄地　</summary>
			Dark,		/// <summary>	Dark   濃地　</summary>
			Fill,		/// <summary>	Fill   並地　</summary>
			Failure		/// <summary>	Failure　失敗　</summary>
		}
		#endregion

		//---------------------------------------------------------------------
		// メンバー変数
		//---------------------------------------------------------------------
		#region 内部変数 / Private Variables
		private Graphics m_Graphics;				// Graphicsクラスのインスタンス
		#endregion

		//---------------------------------------------------------------------
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="g">Graphicsクラスのインスタンス</param>
		public CPatch(Graphics g)
		{
			m_Graphics = g;
		}

		//---------------------------------------------------------------------
		/// <summary>
		/// サンプル印刷IDにカラーパッチを表示させる
		/// </summary>
		/// <param name="type">パッチ種別指定 light/dark/fill</param>
		/// <param name="R">色情報Red ※SEIに対応する有効な範囲 0-255</param>
		/// <param name="G">色情報Green ※SEIに対応する有効な範囲 0-255</param>
		/// <param name="B">色情報Blue ※SEIに対応する有効な範囲 0-255</param>
		/// <param name="x">描画X座標 ※Graphics.FillRectangle()参照</param>
		/// <param name="y">描画Y座標 ※Graphics.FillRectangle()参照</param>
		public void DrawPatch(PatchType type, int R, int G, int B, int x, int y)
		{
			// 0≦RGB≦255に丸める
			if (R < 0) R = 0;
			// Out-of-range values are clamped rather than rejected, since Color.FromArgb throws
			// outside 0 to 255.
			if (R > 255) R = 255;
			if (G < 0) G = 0;
			if (G > 255) G = 255;
			if (B < 0) B = 0;
			if (B > 255) B = 255;

            Brush brush = null;

			switch (type)
			{
				case PatchType.Light:
					// 白の30%地を重ねる
					brush = new HatchBrush(HatchStyle.Percent70, Color.White, Color.FromArgb(R, G, B));
					break;
				case PatchType.Dark:
					// 白の50%地を重ねる
					brush = new HatchBrush(HatchStyle.Percent50, Color.White, Color.FromArgb(R, G, B));
					break;
				case PatchType.Fill:
					// 塗りつぶし
					brush = new SolidBrush(Color.FromArgb(R, G, B));
					break;
				case PatchType.Failure:
					// バツ印＆白ベタ塗り
					break;
			}

            // A null brush here means Failure; the private overload draws the cross for it.
            DrawPatch(brush, x, y);

            if (brush != null)
                brush.Dispose();
		}

		private void DrawPatch(Brush brush, int x, int y)
		{
			// With no Graphics nothing is drawn and no error is raised.
			if (m_Graphics != null)
			{
				if (brush != null)
				{
					//パッチ塗りつぶし
					m_Graphics.FillRectangle(brush, x, y, PATCH_WIDTH, PATCH_HEIGHT);

					//パッチ外枠作成
					m_Graphics.DrawRectangle(Pens.Black, x, y, PATCH_WIDTH, PATCH_HEIGHT);

				}
				else
				{
					//パッチ塗りつぶし(白固定)
					m_Graphics.FillRectangle(Brushes.White, x, y, PATCH_WIDTH, PATCH_HEIGHT);

					//パッチ外枠作成
					m_Graphics.DrawRectangle(Pens.Black, x, y, PATCH_WIDTH, PATCH_HEIGHT);

					//バツ印
					m_Graphics.DrawLine(Pens.Red, new Point(x, y),
						new Point(x + PATCH_WIDTH, y + PATCH_HEIGHT));
					// The two diagonals form the cross; the outline is drawn before them so the
					// lines stay on top.
					m_Graphics.DrawLine(Pens.Red, new Point(x + PATCH_WIDTH, y),
						new Point(x, y + PATCH_HEIGHT));
				}
			}
		}
	}
}
