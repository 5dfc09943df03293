/*
 * Stores one diagnosis run as a version string, a path, a timestamp and a list of per-logic
 * entries (id, evaluation text, appendix), and turns those entries into a score. GetScore groups
 * entries by the hundreds of their id and converts each evaluation's first letter into points,
 * while returning the maximum attainable points through its ref parameter.
 */
using System;
using System.Collections.Generic;

namespace ICTDiagTool
{
    //-----------------------------------------------------
    //　診断結果構造体
    //-----------------------------------------------------
    public class DiagnosisResult
    {
        //診断結果の構造体の定義
        public struct DiagnosisData
        {
            //ロジックID
            private uint Id;
            public uint id
            {
                readonly get { return Id; }
                set
                {
                    Id = value;
                }
            }

            //判定結果
            private string Evaluation;
            public string evaluation
            {
                readonly get { return Evaluation; }
                set
                {
                    this.Evaluation = value;
                }
            }

            //備考
            private string Appendix;
            public string appendix
            {
                readonly get { return Appendix; }
                set
                {
                    this.Appendix = value;
                }
            }
        }

        //診断結果の構造体の定義
        public string Version { get; set; }
        public string dlpath { get; set; }
        public DateTime Date { get; set; }

        private List<DiagnosisData> Results;
        public List<DiagnosisData> results { get { return Results; } set { Results = value; } }


        //コンストラクタ
        public DiagnosisResult()
        {
            Version = "";
            dlpath = "";
            // Date defaults to the local time at construction.
            Date = DateTime.Now;
            Results = new List<DiagnosisData>();
        }


        //-----------------------------------------------------
        //　診断結果から、スコアを取得する
        //	全体／診断カテゴリ単位のスコアを取得する
        //	戻り値：スコア
        //-----------------------------------------------------
        public uint GetScore(uint Category, ref uint Unit)
        {
            uint unScore = 0;
            string strEva = "";
            uint category = 0;
            // Unit is reset, so the caller's incoming value is overwritten rather than added to.
            Unit = 0;

            //カテゴリでループ
            foreach (var Eval in Results)
            {

                // Integer division drops the remainder, e.g. id 237 gives (237/100)*100 = 200.
                category = (Eval.id / 100) * 100;

                // Category 0 selects every entry regardless of its group.
                if (Category == 0 || Category == category)
                {
                    // Only the first character is graded, so "B+" counts as B, and an empty
                    // evaluation scores nothing.
                    if (Eval.evaluation.Length > 1)
                    {
                        strEva = Eval.evaluation.Substring(0, 1);
                    }
                    else
                    {
                        strEva = Eval.evaluation;
                    }
                    // A, B and C earn 3, 2 and 1 points, and each adds 3 to Unit; other letters
                    // add to neither, e.g. A plus C gives a score of 4 out of 6.
                    if (strEva == "A")
                    {
                        unScore = unScore + 3;
                        Unit = Unit + 3;
                    }
                    else if (strEva == "B")
                    {
                        unScore = unScore + 2;
                        Unit = Unit + 3;
                    }
                    else if (strEva == "C")
                    {
                        unScore = unScore + 1;
                        Unit = Unit + 3;
                    }
                }
            }

            return unScore;
        }
    }
}
