/*
 * Computes colour differences between CIELAB samples, either as the Euclidean ΔEab or as
 * CIEDE2000. It works on single pairs or as the mean over two tab-separated Lab files, and it also
 * converts Lab values to 8-bit RGB. ReadLabFile and CreateLabFile share one NumberFormatInfo with
 * a '.' decimal point, no group separator and ten decimals, so written files read back the same
 * under any culture. Methods report through the Error enum rather than throwing, and the
 * file-averaging methods pair samples by line order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Globalization;

namespace PrinterCalibration
{
    /// <summary>
    /// Lab初期化仕様書Ver1.2
    /// Lab色空間の加工を行うクラス
    /// </summary>
    public class CLab
    {
        /// <summary>
        /// エラーコード
        /// </summary>
        public enum Error
        {
            /// <summary>
            /// エラーなし
            /// </summary>
            OK = 0,
            /// <summary>
            /// Lab値の読取り失敗
            /// </summary>
            LabReadFailure = 1,
            /// <summary>
            /// Lab値の書出し失敗
            /// </summary>
            LabWriteFailure = 2,
            /// <summary>
            /// 変換失敗
            /// </summary>
            ConvertFailure = 3,
        }

        /// <summary>
        /// Lab値クラス
        /// </summary>
        public class Lab
        {
            /// <summary>
            /// L
            /// </summary>
            public double L;
            /// <summary>
            /// a
            /// </summary>
            public double a;
            /// <summary>
            /// b
            /// </summary>
            public double b;

            /// <summary>
            /// デフォルトコンストラクタ
            /// </summary>
            public Lab()
            {
            }
        }

        /// <summary>
        /// RGB値クラス
        /// </summary>
        public class RGB
        {
            /// <summary>
            /// R
            /// </summary>
            public int R;
            /// <summary>
            /// G
            /// </summary>
            public int G;
            /// <summary>
            /// B
            /// </summary>
            public int B;

            /// <summary>
            /// デフォルトコンストラクタ
            /// </summary>
            public RGB()
            {
            }
        }

        /// <summary>
        /// 数値書式情報
        /// </summary>
        private NumberFormatInfo m_nfi;
        /// <summary>
        /// 数値書式情報プロパティ
        /// </summary>
        public NumberFormatInfo NumberFormatInfo
        {
            get { return m_nfi; }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CLab()
        {
            // Clone gives a writable copy, so the changes below leave the current culture's own
            // format, which can be read-only, untouched.
            m_nfi = (NumberFormatInfo)CultureInfo.CurrentCulture.NumberFormat.Clone();

            m_nfi.CurrencyDecimalDigits = 10;
            m_nfi.CurrencyDecimalSeparator = ".";
            m_nfi.CurrencyGroupSeparator = "";
            // With NumberDecimalDigits at 10, the "F" format in CreateLabFile writes ten decimals;
            // 50.5 becomes "50.5000000000".
            m_nfi.NumberDecimalDigits = 10;
            m_nfi.NumberDecimalSeparator = ".";
            m_nfi.NumberGroupSeparator = "";
            m_nfi.PercentDecimalDigits = 10;
            m_nfi.PercentDecimalSeparator = ".";
            m_nfi.PercentGroupSeparator = "";
        }

        #region "Lab法色差ΔEab"

        /// <summary>
        /// Lab法色差ΔEab取得
        /// </summary>
        /// <param name="lab1">ΔE取得元Lab値1</param>
        /// <param name="lab2">ΔE取得元Lab値2</param>
        /// <param name="deltaE">ΔE値</param>
        /// <returns>関数終了時のエラー値</returns>
        public Error DeltaE(Lab lab1, Lab lab2, out double deltaE)
        {
            // Plain Euclidean distance in L, a and b; (50,0,0) and (53,4,0) give sqrt(9+16+0) = 5.
            // It always returns OK.
            deltaE = Math.Sqrt(Math.Pow((lab1.L - lab2.L), 2) + Math.Pow((lab1.a - lab2.a), 2) + Math.Pow((lab1.b - lab2.b), 2));

            return Error.OK;
        }

        #endregion

        #region "Lab法色差(CIEDE2000加重項)ΔE00"

        /// <summary>
        /// (CIEDE2000加重項)Lab法色差ΔE00取得
        /// </summary>
        /// <param name="lab1">ΔE取得元Lab値1</param>
        /// <param name="lab2">ΔE取得元Lab値2</param>
        /// <param name="deltaE2000">ΔE00値</param>
        /// <returns>関数終了時のエラー値</returns>
        public Error DeltaE2000(Lab lab1, Lab lab2, out double deltaE2000)
        {
            // In the CIEDE2000 steps below, PI180 is degrees per radian (180/π) and PI360 is
            // radians per degree. Hues are kept in degrees, while Math trigonometry works in
            // radians.
            deltaE2000 = 0.0;

            //測色で得られたL、a、bを基に計算する

            //角度から方向への逆数
            double PI180 = 360.0 / (Math.PI * 2.0);
            //方向から角度の逆数
            double PI360 = 1.0 / PI180;

            //L平均
            double avgL = (lab1.L + lab2.L) / 2.0;

            //C
            double C1 = Math.Sqrt(lab1.a * lab1.a + lab1.b * lab1.b);
            double C2 = Math.Sqrt(lab2.a * lab2.a + lab2.b * lab2.b);

            //Cの平均
            double avgC = (C1 + C2) / 2.0;

            //Cの平均の7乗
            double avgCpow7 = Math.Pow(avgC,7.0);

            //25の7乗
            double pow7_25 = Math.Pow(25.0, 7.0);

            //a*’補正値
            double Gdash = avgCpow7 / (avgCpow7 + pow7_25);
            // a* is scaled by (1+Gval). With both chromas 0, Gval is 0.5; as the mean chroma grows
            // far above 25, the ratio nears 1 and Gval nears 0.
            double Gval = (1.0 - Math.Sqrt(Gdash)) / 2.0;
            double a1dash = (1.0 + Gval) * lab1.a;
            double a2dash = (1.0 + Gval) * lab2.a;

            //補正後のa*の色度
            double C1dash = Math.Sqrt(a1dash * a1dash + lab1.b * lab1.b);
            double C2dash = Math.Sqrt(a2dash * a2dash + lab2.b * lab2.b);

            //補正後の色度の平均
            double avgCdash = (C1dash + C2dash) / 2.0;

            //b*から角度算出
            double s = 0.0;
            // Atan2 gives radians in (−π, π], and a negative result is shifted by 360° so the hue
            // lies in [0, 360). a' = −1, b = −1 gives −135°, stored as 225°; a' and b both 0 give
            // 0.
            s = Math.Atan2(lab1.b, a1dash);
            double h1dash = s * PI180;
            double hval = h1dash;
            if (s < 0)
            {
                hval = h1dash + 360.0;
            }
            double h1val = hval;

            //b*から角度算出
            double s2 = 0.0;
            s2 = Math.Atan2(lab2.b, a2dash);
            double h2dash = s2 * PI180;
            double hval2 = h2dash;
            if (s2 < 0)
            {
                hval2 = h2dash + 360.0;
            }
            double h2val = hval2;

            //角度の平均
            double avgHdash = (h1val + h2val) / 2.0;
            // When the hues are more than 180° apart, the mean is taken the other way round the
            // circle: h1 = 350 and h2 = 10 give (350+10+360)/2 = 360 instead of 180.
            if ((180.0 < (h1val - h2val) ) || (-180.0 > (h1val - h2val)))
            {
                avgHdash = (h1val + h2val + 360.0) / 2.0;
            }

            //Tの計算
            double thVal1 = 0.17 * Math.Cos(PI360 * (avgHdash - 30.0));
            double thVal2 = 0.24 * Math.Cos(PI360 * (2.0 * avgHdash));
            double thVal3 = 0.32 * Math.Cos(PI360 * (3.0 * avgHdash + 6.0));
            double thVal4 = 0.2 * Math.Cos(PI360 * (4.0 * avgHdash - 63.0));
            // T weights the hue term through four cosines of the mean hue, each angle converted to
            // radians with PI360.
            double T = 1.0 - thVal1 + thVal2 + thVal3 - thVal4;

            //方向の差
            double deltaHval = h2val - h1val;
            // Despite its name, deltaCval holds the absolute hue difference in degrees; it only
            // chooses the branch below.
            double deltaCval = h2val - h1val;
            if (0.0 > deltaCval)
            {
                deltaCval = -1.0 * deltaCval;
            }
            //デルタh'を求める
            double deltaHdash = 0.0;
            // The signed hue difference is wrapped into [−180, 180]: h1 = 350 and h2 = 10 give
            // |−340| > 180 with h2 < h1, so (10−350)+360 = 20.
            if (180.0 >= deltaCval)
            {
                deltaHdash = deltaHval;
            }
            else if (h2val > h1val)
            {
                deltaHdash = (h2val - h1val) - 360.0;
            }
            else
            {
                deltaHdash = (h2val - h1val) + 360.0;
            }

            //L*1とL*2の差
            double deltaLdash = lab2.L - lab1.L;
            //C*1とC*2の差
            double deltaCdash = C2dash - C1dash;
            //デルタH*計算
            double s3 = Math.Sin(deltaHdash / 2.0 * PI360);
            // ΔH' = 2·sqrt(C1'·C2')·sin(Δh'/2) turns the angle difference into a chroma-weighted
            // hue difference, which is 0 when either chroma is 0.
            double sKouka = Math.Sqrt(C1dash * C2dash);
            double deltaHdash2 = 2.0 * s3 * sKouka;

            //加重項SL
            double avgLm1 = (avgL - 50.0) * (avgL - 50.0);
            // SL grows with the distance of the mean lightness from 50 and is exactly 1 at avgL =
            // 50.
            double sLval = Math.Sqrt(20.0 + avgLm1);
            double SL = 1.0 + 0.015 * avgLm1 / sLval;
            //加重項SC
            double SC = 1.0 + 0.045 * avgCdash;
            //加重項SH
            double SH = 1.0 + 0.015 * avgCdash * T;

            //カイ計算
            double knum1 = (avgHdash - 275.0) / 25.0;
            // konst is the rotation angle in degrees, 30·exp(−((h̄'−275)/25)²), which peaks at 30
            // when the mean hue is 275.
            double knum2 = knum1 * knum1 * (-1.0);
            double exknum = Math.Exp(knum2);
            double konst = 30.0 * exknum;

            //RC
            double sqrPow7 = Math.Pow(avgCdash, 7.0);
            double sqrPow7_25 = pow7_25;
            double rcKouka = sqrPow7 / (sqrPow7 + sqrPow7_25);
            double rcKoumok = Math.Sqrt(rcKouka);
            double sinn = Math.Sin(2.0 * konst * PI360);
            // varRc, the rotation term, enters only through the cross term t4; konst is doubled
            // and converted to radians for the sine.
            double varRc = -2.0 * rcKoumok * sinn;

            //RT
            double FactorT = 1.0;
            // All three parametric factors are fixed at 1, so each term is divided only by its S
            // weight.
            double FactorL = 1.0;
            double FactorC = 1.0;

            //色差ΔE00
            double t1 = deltaLdash / (SL * FactorL);
            double t2 = deltaCdash / (SC * FactorC);
            double t3 = deltaHdash2 / (SH * FactorT);
            double t12 = t1 * t1;
            double t22 = t2 * t2;
            double t32 = t3 * t3;
            // t4 is the only cross term. ΔC' and ΔH' both change sign when lab1 and lab2 are
            // swapped, so their product and the final ΔE00 stay the same.
            double t4 = varRc * t2 * t3;

            deltaE2000 = Math.Sqrt(t12 + t22 + t32 + t4);

            return Error.OK;
        }

        #endregion

        #region "Lab法色差ΔEab平均値"

        /// <summary>
        /// 平均のLab法色差ΔEab取得
        /// </summary>
        /// <param name="file1">ΔE取得元Labファイル1</param>
        /// <param name="file2">ΔE取得ファイル2</param>
        /// <param name="deltaE">平均ΔE値</param>
        /// <returns>関数終了時のエラー値</returns>
        public Error DeltaE(string file1, string file2, out double deltaE)
        {
            //ファイルからLab値を読み出す
            Lab[] lab1list = null;
            Lab[] lab2list = null;
            int result = (int)Error.OK;

            // Error codes are summed, so result is OK only when both reads succeed. A failed read
            // leaves its array null, and the || below stops at the first test before any Length is
            // read.
            result += (int)ReadLabFile(out lab1list, file1);
            result += (int)ReadLabFile(out lab2list, file2);

            //読み出し失敗していたらエラー
            // An empty first file, or a second file with fewer samples than the first, fails too.
            if (result != (int)Error.OK || lab1list.Length == 0 || lab2list.Length < lab1list.Length)
            {
                deltaE = Double.MaxValue;
                return Error.LabReadFailure;
            }

            deltaE = 0.0;

            // The pairs are matched by line index, so both files must list samples in the same
            // order.
            for (int i = 0; i < lab1list.Length; i++)
            {
                double thisDeltaE = 0.0;

                // The returned Error is not checked; this pair overload always returns OK.
                DeltaE(lab1list[i], lab2list[i], out thisDeltaE);
                deltaE += thisDeltaE;
            }

            // The mean is taken over file1's count, so extra samples at the end of file2 are
            // ignored; three pairs with ΔE 1, 2 and 3 give 2.
            deltaE = deltaE / lab1list.Length;

            return Error.OK;
        }

        #endregion

        #region "Lab法色差(CIEDE2000加重項)ΔE00平均値"

        /// <summary>
        /// 平均のCIEDE2000加重項色差ΔE00
        /// </summary>
        /// <param name="file1">ΔE取得元Labファイル1</param>
        /// <param name="file2">ΔE取得ファイル2</param>
        /// <param name="deltaE2000">平均ΔE値</param>
        /// <returns>関数終了時のエラー値</returns>
        public Error DeltaE2000(string file1, string file2, out double deltaE2000)
        {
            //ファイルからLab値を読み出す
            Lab[] lab1list = null;
            Lab[] lab2list = null;
            int result = (int)Error.OK;

            result += (int)ReadLabFile(out lab1list, file1);
            result += (int)ReadLabFile(out lab2list, file2);

            //読み出し失敗していたらエラー
            if (result != (int)Error.OK || lab1list.Length == 0 || lab2list.Length < lab1list.Length)
            {
                deltaE2000 = Double.MaxValue;
                return Error.LabReadFailure;
            }

            deltaE2000 = 0.0;

            // The same pairing and file-length rules apply as in the ΔEab average above.
            for (int i = 0; i < lab1list.Length; i++)
            {
                double thisDeltaE = 0.0;

                DeltaE2000(lab1list[i], lab2list[i], out thisDeltaE);

                deltaE2000 += thisDeltaE;
            }

            // lab1list.Length is at least 1 here, as the check above ensures.
            deltaE2000 = deltaE2000 / lab1list.Length;

            return Error.OK;
        }

        #endregion

        #region "Lab→RGB変換"

        /// <summary>
        /// LabからRGB変換
        /// </summary>
        /// <param name="labArray">変換する値</param>
        /// <param name="rgbArray">変換先の値</param>
        /// <returns>関数終了時のエラー値</returns>
        public Error LabToRGB(Lab[] labArray, out RGB[] rgbArray)
        {
            Error ret = Error.OK;
            // The output is sized up front. If a conversion fails the loop stops, later slots stay
            // null, and ret carries the failure.
            rgbArray = new RGB[labArray.Length];

            for (int i = 0; i < labArray.Length; i++)
            {
                RGB rgb = new RGB();
                ret = LabToRGB(labArray[i], out rgb);
                if (ret != Error.OK) { break; }

                rgbArray[i] = rgb;
            }
            return ret;
        }

        /// <summary>
        /// LabからRGB変換
        /// </summary>
        /// <param name="lab">変換する値</param>
        /// <param name="rgb">変換先の値</param>
        /// <returns>関数終了時のエラー値</returns>
        public Error LabToRGB(Lab lab, out RGB rgb)
        {
            rgb = new RGB();

            try
            {
                // e and k are the CIE ε and κ constants; e·k = 216/27 = 8, the lightness where the
                // cube law starts.
                double e = 216.0 / 24389.0;
                double k = 24389.0 / 27.0;

                //YYr
                double A1 = 0.0;

                if (lab.L > (e * k))
                {
                    // L = 50 gives A1 = (66/116)³ ≈ 0.184; for L ≤ 8 the linear form L/k is used
                    // instead.
                    A1 = Math.Pow(((lab.L + 16.0) / 116.0), 3);
                }
                else
                {
                    A1 = lab.L / k;
                }

                //fy
                double F = 0.0;
                double fy = 0.0;

                // Both branches give fy = (L+16)/116: A1 > e holds exactly when L > 8, and
                // otherwise F = k·A1 equals L.
                if (A1 > e)
                {
                    fy = (lab.L + 16.0) / 116.0;
                }
                else
                {
                    F = k * A1;
                    fy = (F + 16.0) / 116.0;
                }

                //X1
                double X1 = 0.0;
                //Xr
                double Xr = 0.0;

                // X1 starts from a (a/500 + fy) and Xr from b (fy − b/200). Each is then cubed, or
                // mapped linearly when its cube is at or below e.
                X1 = lab.a / 500.0 + fy;
                Xr = fy - lab.b / 200.0;


                if (Math.Pow(X1, 3) > e)
                {
                    X1 = Math.Pow(X1, 3);
                }
                else
                {
                    X1 = (116.0 * X1 - 16.0) / k;
                }

                if (Math.Pow(Xr, 3) > e)
                {
                    Xr = Math.Pow(Xr, 3);
                }
                else
                {
                    Xr = (116.0 * Xr - 16.0) / k;
                }

                // The three values are scaled by 0.9642, 1.0 and 0.82491, then two 3×3 matrices
                // give linear R (RSrgb2), G (RSrgb1) and B (RSrgb).
                double Yr2 = X1 * 0.9642;
                double Yg2 = A1 * 1.0;
                double Yb2 = Xr * 0.82491;


                double Yr3 = Yr2 * 0.9555560 + Yg2 * (-0.0230500) + Yb2 * 0.0631970;
                double Yg3 = Yr2 * (-0.0283000) + Yg2 * 1.0099440 + Yb2 * 0.0210180;
                double Yb3 = Yr2 * 0.0123050 + Yg2 * (-0.0204900) + Yb2 * 1.3300840;

                double RSrgb2 = Yr3 * 3.24071 + Yg3 * (-1.53726) + Yb3 * (-0.49857);
                double RSrgb1 = Yr3 * (-0.969260) + Yg3 * 1.875990 + Yb3 * 0.0415560;
                double RSrgb = Yr3 * 0.0556350 + Yg3 * (-0.2040000) + Yb3 * 1.0570700;

                double RGB2 = 0.0;
                double RGB1 = 0.0;
                double RGB = 0.0;

                // Each linear channel goes through the sRGB transfer curve: a 1/2.4 power above
                // 0.0031308, and a 12.92 slope at or below it, which keeps negative values
                // negative.
                if (RSrgb2 > 0.0031308)
                {
                    RGB2 = 1.055 * Math.Pow(RSrgb2, 1.0 / 2.4) - 0.055;
                }
                else
                {
                    RGB2 = 12.92 * RSrgb2;
                }
                if (RSrgb1 > 0.0031308)
                {
                    RGB1 = 1.055 * Math.Pow(RSrgb1, 1.0 / 2.4) - 0.055;
                }
                else
                {
                    RGB1 = 12.92 * RSrgb1;
                }
                if (RSrgb > 0.0031308)
                {
                    RGB = 1.055 * Math.Pow(RSrgb, 1.0 / 2.4) - 0.055;
                }
                else
                {
                    RGB = 12.92 * RSrgb;
                }

                //0～255でリミットをかける
                rgb.R = (int)Math.Min(255.0, Math.Max(0.0, RGB2 * 255.0) + 0.5);
                // As for R above, each channel is clamped at 0, gets 0.5 added for rounding, is
                // capped at 255 and then truncated. 0.5 gives 127.5+0.5 = 128, a negative value
                // gives 0, and 1.2 gives 306.5, which is capped to 255.
                rgb.G = (int)Math.Min(255.0, Math.Max(0.0, RGB1 * 255.0) + 0.5);
                rgb.B = (int)Math.Min(255.0, Math.Max(0.0, RGB * 255.0) + 0.5);
            }
            catch
            {
                return Error.ConvertFailure;
            }

            return Error.OK;
        }

        #endregion

        #region ファイル入出力処理

        /// <summary>
        /// Labファイル読み込み
        /// </summary>
        /// <param name="labArray">取得したLab値を格納する配列</param>
        /// <param name="src">読み込みファイル</param>
        /// <returns>関数終了時のエラー値</returns>
        public Error ReadLabFile(out Lab[] labArray, string src)
        {
            labArray = null;
            List<Lab> labList = new List<Lab>();

            StreamReader labReader = null;
            try
            {
                labReader = new StreamReader(src, Encoding.Default);

                string readStr = string.Empty;

                char[] tab = new char[] { '\t' };
                while ((readStr = labReader.ReadLine()) != null)
                {
                    // Each line needs at least three tab-separated fields. A shorter line,
                    // including an empty one, makes strArray[1] or [2] throw, and the catch turns
                    // that into LabReadFailure with labArray left null.
                    string[] strArray = readStr.Split(tab);
                    Lab labP = new Lab();

                    // TryParse results are ignored, so a field that fails to parse with the '.'
                    // decimal format becomes 0 and the line is still added.
                    Double.TryParse(strArray[0], System.Globalization.NumberStyles.Float, m_nfi, out labP.L);
                    Double.TryParse(strArray[1], System.Globalization.NumberStyles.Float, m_nfi, out labP.a);
                    Double.TryParse(strArray[2], System.Globalization.NumberStyles.Float, m_nfi, out labP.b);

                    labList.Add(labP);
                }

                // An empty file yields an empty array and OK; the averaging methods reject that
                // case themselves.
                labArray = labList.ToArray();
            }
            catch
            {
                return Error.LabReadFailure;
            }
            finally
            {
                // The reader is closed on success and failure alike; labReader is still null if
                // the constructor threw, as for a missing file.
                if (labReader != null)
                {
                    labReader.Close();
                }
            }

            return Error.OK;
        }

        /// <summary>
        /// Labファイル作成
        /// </summary>
        /// <param name="labArray">作成するLabファイルの元になるLab値</param>
        /// <param name="dst">作成するLabファイル</param>
        /// <returns>関数終了時のエラー値</returns>
        public Error CreateLabFile(Lab[] labArray, string dst)
        {
            StreamWriter sw = null;
            try
            {
                // false overwrites any existing file. Each line is L, a and b separated by tabs,
                // the layout ReadLabFile expects.
                sw = new StreamWriter(dst, false);

                for (int i = 0; i < labArray.Length; i++)
                {
                    sw.WriteLine(labArray[i].L.ToString("F", m_nfi) + '\t'
                        + labArray[i].a.ToString("F", m_nfi) + '\t'
                        + labArray[i].b.ToString("F", m_nfi));
                }
            }
            catch
            {
                // A null array or a write error ends here; lines written before the failure can
                // remain in the file once Close runs.
                return Error.LabWriteFailure;
            }
            finally
            {
                if (sw != null)
                {
                    sw.Close();
                }
            }

            return Error.OK;
        }

        #endregion

    }
}
