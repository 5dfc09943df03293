/*
 * Grades a set of diagnostic rules against reference data. Load reads a JSON rule file, checks it
 * and adopts it, and diagDataRef must then hold the reference values, keyed by numeric ID.
 * Diagnose runs each enabled logic through ExecLogic, which tries the logic's named conditions in
 * turn and returns the name of the first one that holds. A condition is a list of blocks, a block
 * is a list of items, and each item compares the reference values for its ID with its own
 * comparison values through CompareValue, using a rule chosen by the item's type. "and"/"or"
 * operators at the item, block and condition levels decide when evaluation stops early, and errors
 * during evaluation are logged and turn the grade into "X".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ICTDiagTool
{
    /// <summary>
    /// Holds the loaded rule set and evaluates each logic's named conditions against the reference
    /// data in diagDataRef, producing one grade string per logic.
    /// </summary>
    public class DiagnosisProc
    {

        /// <summary>
        /// Selects the comparison branch in CompareValue. type_element_count compares how many
        /// reference values exist for an ID, not the values themselves.
        /// </summary>
        public enum ValueType
        {
            type_string,
            type_number,
            type_bool,
            type_date,
            type_element_count
        };

        /// <summary>
        /// Version and dlpath are copied into every DiagnosisResult by Diagnose(TransferData) and
        /// are replaced only by a successful Load.
        /// </summary>
        public string Version { get; set; }
        public string dlpath { get; set; }
        /// <summary>
        /// Order matters: Diagnose(TransferData) emits results in this order, and Diagnose(uint)
        /// uses the first logic with a matching Id, because Load does not reject duplicate Ids.
        /// </summary>
        public List<DiagnosisLogic> Logics { get; set; }

        /// <summary>
        /// Excluded from JSON, so a loaded rule file never fills it; callers must fill it before
        /// diagnosing. Each entry maps a DiagProc.ID to the list of values compared by ExecLogic.
        /// </summary>
        [JsonIgnoreAttribute]

        public CDiagRefData diagDataRef { get; set; }

        /// <summary>
        /// Receives the error messages and exception text written by ExecLogic when a comparison
        /// throws.
        /// </summary>
        Logger logger { get; set; }
        /// <summary>
        /// Starts with an empty rule list, so diagnosing before a successful Load evaluates no
        /// logics and adds no result entries.
        /// </summary>
        public DiagnosisProc()
        {
            Version = "";
            dlpath = "";
            Logics = new List<DiagnosisLogic>();
            diagDataRef = new CDiagRefData();
            logger = new Logger();
        }

        /// <summary>
        /// Evaluates every enabled logic in Logics order; disabled logics add nothing to the
        /// result, so the result list can be shorter than Logics.
        /// </summary>
        public DiagnosisResult Diagnose(TransferData transferData)
        {

            DiagnosisResult diagnResult = new DiagnosisResult();
            // A single struct is reused across iterations; since DiagnosisData is a struct, each
            // Add stores a copy, so later iterations do not overwrite earlier entries.
            DiagnosisResult.DiagnosisData diagnData = new DiagnosisResult.DiagnosisData();
            //関連備考
            List<string> suppls = new List<string>();

            //現在日時取得
            DateTime Today = DateTime.Now;

            //診断結果を作る
            diagnResult.Version = Version;
            diagnResult.dlpath = dlpath;
            // Stamped with the time of this run, independent of any value in diagDataRef.
            diagnResult.Date = DateTime.Now;

            //診断結果を作る
            foreach (DiagnosisLogic Logic in Logics)
            {

                //診断結果に保存するデータを整理する
                diagnData.id = Logic.Id;
                // The reused struct still holds the previous logic's values, so both text fields
                // are cleared before each logic is handled.
                diagnData.evaluation = "";
                diagnData.appendix = "";

                //ロジックが有効であるなら
                if (Logic.Enable)
                {
                    //エラーだったらエラーの内容を保存する
                    diagnData.evaluation = "X";

                    //診断する
                    diagnData.evaluation = ExecLogic(Logic.Id, Logic.Conditions);
                    // An empty grade from ExecLogic is turned into "X", so every enabled logic
                    // appears in results with a non-empty evaluation and the following check
                    // always passes.
                    if (diagnData.evaluation == "") diagnData.evaluation = "X";

                    //判定結果を保存する
                    if (diagnData.evaluation != "")
                    {
                        diagnResult.results.Add(diagnData);
                    }
                }
            }


            return diagnResult;
        }

        //-----------------------------------------------------
        //　診断メイン
        //-----------------------------------------------------
        public string Diagnose( uint LogicID )
        {
            // "-" is returned only when no logic has this ID. It is distinct from "X" (error or no
            // data) and "" (data found but no condition matched), which come from ExecLogic.
            string strResult = "-";
            int Index = -1;
            // Enable is not checked on this path, so a disabled logic can still be evaluated by
            // its ID.
            Index = Logics.FindIndex(logic => logic.Id == LogicID);
            if (Index >= 0)
            {
                strResult = ExecLogic(LogicID, Logics[Index].Conditions);
            }
            return strResult;
        }

        //-----------------------------------------------------
        //　Applyの診断ロジック実行
        //-----------------------------------------------------
        public string ExecLogic(uint LogicId, Dictionary<string, Conditions> conditions)
        {

            //このロジックの診断結果
            string evaluation = "X";

            //エラー情報
            string err = "";

            //　ロジック成立フラグ
            bool bResult = false;

            //　判定情報が見つかったかを示すフラグ
            bool b_Find = true;

            //診断条件情報を順に取得する
            foreach (KeyValuePair<string, Conditions> pair in conditions)
            {

                // Reset for each condition so a missing data ID in an earlier condition does not
                // affect a later one.
                b_Find = true;
                //診断ブロックが複数ある場合にはブロック間の論理演算処理を行う
                foreach (var diagProcBlock in pair.Value.diagProcBlocks)
                {

                    //診断処理を行う
                    foreach (var diagProc in diagProcBlock.diagProcs)
                    {

                        // Any exception thrown by a comparison, such as a bad cast, unparsable
                        // number, date or bool, is caught below. It stops the whole logic,
                        // including any conditions not yet tried.
                        try
                        {
                            // For types other than element count, every reference value is
                            // compared with every comparison value. With item boolOperator "and",
                            // the item holds only if all pairs match. With "or", it holds if any
                            // pair matches. With any other text, no early exit happens, and
                            // bResult is the result of the last target against the last value.
                            List<object> proc_val = new List<object>();

                            //診断対象となるデータがあるかチェックして診断対象データを取得する。（入力の前提条件がなければ実行しない）
                            //ない場合には次の診断を行う
                            if (diagDataRef.DiagRefData.ContainsKey(diagProc.ID))
                            {
                                // Clearing "X" marks that at least one data ID was present; if no
                                // condition then matches, the method returns "" rather than "X".
                                evaluation = "";
                                // The list is used as stored in diagDataRef. Its element types
                                // decide which branch of CompareValue applies, for example uint
                                // versus other numbers.
                                proc_val = diagDataRef.DiagRefData[diagProc.ID];
                            }
                            else
                            {
                                // A missing ID leaves an empty list, which makes this item false
                                // through the zero-count check below.
                                b_Find = false;
                                proc_val = new List<object>();
                            }

                            //比較対象値と判定値を比較する

                            //診断対象データが0件か判定値が0件であるなら
                            if (proc_val.Count == 0 || diagProc.CompValue.Count == 0)
                            {
                                // Both an absent ID and an ID with an empty list land here. For
                                // example, an element-count rule "== 0" therefore never holds,
                                // because no comparison is made.
                                bResult = false;

                                //単なる要素数の比較であるなら
                            }
                            else if (diagProc.Type == ValueType.type_element_count)
                            {
                                // Count comparison uses only the first comparison value; any
                                // further values in CompValue are ignored for this type.
                                bResult = CompareValue(proc_val.Count, diagProc.CompValue[0], diagProc.CompOperator, diagProc.Type);
                            }
                            else
                            {

                                //診断対象の中に判定結果が１つでも見つかったら条件を満たしたとする場合
                                /////（診断対象をORで結びつける場合）
                                //診断対象のデータを１項目づつ取得して
                                foreach (object var_target in proc_val)
                                {
                                    //判定条件を１項目づつ取得して
                                    foreach (object var_value in diagProc.CompValue)
                                    {
                                        //判定項目と判定条件を比較する
                                        bResult = CompareValue(var_target, var_value, diagProc.CompOperator, diagProc.Type);

                                        //診断項目間論理演算がANDでfalseであるならまたはORでtrueであるなら
                                        if ((diagProc.boolOperator == "and" && !bResult) || (diagProc.boolOperator == "or" && bResult != false))
                                        {
                                            //診断対象ループを抜けて
                                            break;
                                        }
                                    }

                                    //診断項目間論理演算がANDでfalseであるならまたはORでtrueであるなら
                                    if ((diagProc.boolOperator == "and" && !bResult) || (diagProc.boolOperator == "or" && bResult != false))
                                    {
                                        //診断対象ループを抜けて
                                        break;
                                    }
                                }
                            }

                            //診断ブロック間論理演算がANDでfalseならループを抜けて
                            if (diagProcBlock.boolOperator == "and" && !bResult)
                            {
                                // With block operator "and", items stop at the first false one,
                                // and the block ends false. With an operator that is neither "and"
                                // nor "or", every item runs, and the last item's result stands.
                                break;
                                //ブロック間論理演算がORでtrueならループを抜けて
                            }else if (diagProcBlock.boolOperator == "or")
                            {

                                //診断結果が見つかったのでループから抜ける
                                if (bResult)
                                {
                                    // With block operator "or", the first true item ends the block
                                    // as true. A false item lets the next one run, so the block
                                    // ends false only when its last item is false.
                                    break;
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // The message carries the logic ID so the log can be traced back to
                            // the rule that failed.
                            err = string.Format("ID = {0} : エラーが発生したため診断できませんでした。", LogicId);
                            logger.WriteLog(err, Logger.LogLevel.Error);
                            logger.WriteLog(e.ToString(), Logger.LogLevel.Error);
                            // Returning here skips every remaining item, block and condition, so a
                            // single failing comparison makes the whole logic "X".
                            evaluation = "X";
                            return evaluation;
                        }
                    }

                    //評価条件間論理演算がANDでfalseならループを抜けて
                    if (pair.Value.boolOperator == "and" && !bResult)
                    {
                        // Blocks are combined like items. "and" stops at the first false block and
                        // "or" stops at the first true one. Otherwise the last block's result is
                        // kept. A block with no items leaves bResult as it was before that block.
                        break;
                        //評価グループ間論理演算がORでtrueならループを抜けて
                    }else if (pair.Value.boolOperator == "or")
                    {
                        if (bResult){
                            break;
                        }
                    }
                }

                //データ探したけど見つからなかったなら、または結果falseなら次へ
                if ((!b_Find || pair.Value.diagProcBlocks.Count != 0) && bResult == false)
                {
                    // A condition with at least one block is skipped when its final bResult is
                    // false. A condition with no blocks never reaches the skip, so it always
                    // matches and serves as a catch-all grade when placed after the others.
                    continue;
                }

                //判定名を付与する
                evaluation = pair.Key;
                // The first matching condition wins, in the dictionary's enumeration order, and
                // its key becomes the grade. Later conditions are not evaluated.
                break;
            }
            // Outcomes: the key of the matching condition; "" when some referenced ID was present
            // but nothing matched; or "X" when no referenced ID was present, including when there
            // are no conditions or items at all. For example, two conditions whose IDs are both
            // absent and neither matches give "X".
            return evaluation;
        }


        //-----------------------------------------------------
        //　条件比較
        //-----------------------------------------------------
        bool CompareValue(object TargetValue, object CompValue, string Ope, ValueType type)
        {
            // Stays false for any operator not listed in a branch, and for a type outside the
            // handled values, so such rules never match.
            bool bResult = false;


            //文字列である場合
            if (type == ValueType.type_string)
            {

                //診断対象値と判定値を文字に変換
                string strTarget = (string)TargetValue;
                // The target is cast directly, so it must be a string or null; any other type
                // throws, and ExecLogic turns that into "X". The comparison value only needs
                // ToString, so numbers from the rule file are accepted here.
                string strValue = CompValue.ToString();

                //比較対象が空なら空文字に変換する
                if (strTarget == null) strTarget = "";

                //condition操作文字で分岐
                if (Ope == "==")
                {

                    //範囲指定の場合（英数数範囲文字の場合）
                    if (strTarget.Length > 0 && strValue.Length > 0)
                    {
                        //比較対象文字と判定値を比較する。短針結果を判定結果とする
                        if (strTarget.CompareTo(strValue) == 0)
                            return true;
                        else
                            return false;

                    }
                    else
                    {
                        // When either side is empty, equality reduces to equal length. So ""
                        // against "" is true and "" against "abc" is false.
                        if (strTarget.Length == strValue.Length)
                        {
                            bResult = true;
                        }
                        else
                        {
                            bResult = false;
                        }
                    }
                }
                else if (Ope == "!=")
                {

                    //範囲指定の場合（英数数範囲文字の場合）
                    if (strTarget.Length > 0 && strValue.Length > 0)
                    {
                        //比較対象文字と判定値を比較する。短針結果を判定結果とする
                        if (strTarget.CompareTo(strValue) != 0)
                            return true;
                        else
                            return false;

                    }
                    else
                    {
                        // Mirrors the "==" case: with an empty side, "!=" is true exactly when
                        // only one side is empty.
                        if (strTarget.Length != strValue.Length)
                        {
                            bResult = true;
                        }
                        else
                        {
                            bResult = false;
                        }
                    }
                }
                else if (Ope == "<")
                {

                    //比較対象文字と判定値を比較する。短針結果を判定結果とする
                    if (strTarget.CompareTo(strValue) < 0)
                    {
                        // Ordering uses String.CompareTo, which is culture-sensitive rather than
                        // ordinal. An empty or null target sorts before any non-empty value.
                        bResult = true;
                    }
                    else
                    {
                        bResult = false;
                    }

                }
                else if (Ope == "<=")
                {

                    //比較対象文字と判定値を比較する。短針結果を判定結果とする
                    if (strTarget.CompareTo(strValue) <= 0)
                    {
                        bResult = true;
                    }
                    else
                    {
                        bResult = false;
                    }

                }
                else if (Ope == ">")
                {

                    //比較対象文字と判定値を比較する。短針結果を判定結果とする
                    if (strTarget.CompareTo(strValue) > 0)
                    {
                        bResult = true;
                    }
                    else
                    {
                        bResult = false;
                    }

                }
                else if (Ope == ">=")
                {

                    //比較対象文字と判定値を比較する。短針結果を判定結果とする
                    if (strTarget.CompareTo(strValue) >= 0)
                    {
                        bResult = true;
                    }
                    else
                    {
                        bResult = false;
                    }

                }

            }
            //数値である場合
            else if (type == ValueType.type_number)
            {

                ulong unValue;
                ulong unTarget;

                //UIntの場合
                if ((TargetValue is uint) || (TargetValue is ulong))
                {

                    // Unsigned targets take this branch because Convert.ToInt64 throws for a ulong
                    // above long.MaxValue. The comparison text must then be a non-negative
                    // integer; "-1" throws.
                    unTarget = System.Convert.ToUInt64(TargetValue);
                    // The comparison value goes through its text form, so it can be a string or a
                    // number, but text such as "1.5" throws a FormatException.
                    unValue = System.Convert.ToUInt64(CompValue.ToString());

                    if (Ope == "==")
                    {
                        if (unTarget == unValue)
                        {
                            bResult = true;
                        }
                        else
                        {
                            bResult = false;
                        }
                    }
                    else if (Ope == "!=")
                    {
                        if (unTarget != unValue)
                        {
                            bResult = true;
                        }
                        else
                        {
                            bResult = false;
                        }
                    }
                    else if (Ope == "<")
                    {
                        if (unTarget < unValue)
                        {
                            bResult = true;
                        }
                        else
                        {
                            bResult = false;
                        }
                    }
                    else if (Ope == "<=")
                    {
                        if (unTarget <= unValue)
                        {
                            bResult = true;
                        }
                        else
                        {
                            bResult = false;
                        }
                    }
                    else if (Ope == ">")
                    {
                        if (unTarget > unValue)
                        {
                            bResult = true;
                        }
                        else
                        {
                            bResult = false;
                        }
                    }
                    else if (Ope == ">=")
                    {
                        if (unTarget >= unValue)
                        {
                            bResult = true;
                        }
                        else
                        {
                            bResult = false;
                        }
                    }
                }
                else
                {
                    // Other target types, including boxed numbers from JSON, are converted to
                    // long; fractional or non-numeric text throws.
                    long nTarget = System.Convert.ToInt64(TargetValue);
                    long nValue = System.Convert.ToInt64(CompValue.ToString());

                    // For example, a target of 5 with operator "<" and value "10" gives true,
                    // because both sides are compared as long.
                    if (Ope == "==")
                    {
                        if (nTarget == nValue)
                        {
                            bResult = true;
                        }
                        else
                        {
                            bResult = false;
                        }
                    }
                    else if (Ope == "!=")
                    {
                        if (nTarget != nValue)
                        {
                            bResult = true;
                        }
                        else
                        {
                            bResult = false;
                        }
                    }
                    else if (Ope == "<")
                    {
                        if (nTarget < nValue)
                        {
                            bResult = true;
                        }
                        else
                        {
                            bResult = false;
                        }
                    }
                    else if (Ope == "<=")
                    {
                        if (nTarget <= nValue)
                        {
                            bResult = true;
                        }
                        else
                        {
                            bResult = false;
                        }
                    }
                    else if (Ope == ">")
                    {
                        if (nTarget > nValue)
                        {
                            bResult = true;
                        }
                        else
                        {
                            bResult = false;
                        }
                    }
                    else if (Ope == ">=")
                    {
                        if (nTarget >= nValue)
                        {
                            bResult = true;
                        }
                        else
                        {
                            bResult = false;
                        }
                    }
                }
            }
            //bool値である場合
            else if (type == ValueType.type_bool)
            {

                bool bTarget = false;
                // Comparison text must parse as "True" or "False" in any letter case; anything
                // else throws.
                bool bValue = Convert.ToBoolean(CompValue.ToString());

                // A stored bool is used directly. Any other target is parsed from its text, so the
                // string "true" works, but a number such as 1 throws.
                if ((TargetValue is bool))
                {
                    bTarget = (bool)TargetValue;
                }
                else
                {
                    bTarget = Convert.ToBoolean(TargetValue.ToString());
                }

                if (Ope == "==")
                {
                    if (bTarget == bValue)
                    {
                        bResult = true;
                    }
                    else
                    {
                        bResult = false;
                    }
                }
                else if (Ope == "!=")
                {
                    if (bTarget != bValue)
                    {
                        bResult = true;
                    }
                    else
                    {
                        bResult = false;
                    }
                }
                else
                {
                    // Ordering operators have no meaning for bools and always give false here.
                    bResult = false;
                }
            }
            //日時データである場合
            else if (type == ValueType.type_date)
            {

                // The target must be a string; another type throws at this cast and becomes "X" in
                // ExecLogic.
                string strTarget = (string)TargetValue;
                string strValue = CompValue.ToString();

                DateTime dateTarget = DateTime.Now;
                DateTime dateValue;
                // Read once, so every "today" value built in this call uses the same instant.
                DateTime dnow = DateTime.Now;

                // "なし" matches only a comparison value that is also "なし", and returns before the
                // operator is considered.
                if (strTarget.Equals("なし"))
                {
                    if (strValue.Equals("なし"))
                    {
                        return true;
                    }
                    return false;
                }

                //対象判定値を日時型に変換
                if (strTarget.Length >= 10)
                {
                    // Text of ten or more characters is treated as a full date, and the next line
                    // drops its time of day.
                    dateTarget = DateTime.Parse(strTarget);
                    dateTarget = new DateTime(dateTarget.Year, dateTarget.Month, dateTarget.Day);
                }else if (strTarget.Length > 0)
                {
                    // Shorter non-empty text is treated as a year and month, and its day is forced
                    // to 1, so all comparisons for it run at month precision.
                    dateTarget = DateTime.Parse(strTarget);
                    dateTarget = new DateTime(dateTarget.Year, dateTarget.Month, 1);
                }
                else
                {
                    // An empty target can only continue when the comparison value is "未記載", and
                    // that value then returns true further down before any operator is used.
                    if (!strValue.Equals("未記載"))
                    {
                        return false;
                    }
                        
                }

                //比較判定値を日時型に変換
                //判定値が空白なら現在の日付に変換
                if (strValue.Length == 0)
                {
                    // An empty comparison value means "now", at the same precision as the target.
                    // A month-precision target compares against the first day of the current
                    // month.
                    if (strTarget.Length >= 10)
                    {
                        dateValue = new DateTime(dnow.Year, dnow.Month, dnow.Day);
                    }
                    else
                    {
                        dateValue = new DateTime(dnow.Year, dnow.Month, 1);
                    }

                    //数字を含むならその年月を加算した日付に変換
                }
                else if (strValue.StartsWith("+") || strValue.StartsWith("-"))
                {
                    // A signed month offset from now. "-3" gives three months before today, or
                    // before the first of this month for month-precision targets. "+1.5" throws.
                    int nInt = Convert.ToInt32(strValue);
                    if (strTarget.Length >= 10)
                    {
                        // AddMonths keeps the day where possible and clamps it to the last day of
                        // a shorter month.
                        dateValue = new DateTime(dnow.Year, dnow.Month, dnow.Day).AddMonths(nInt);
                    }
                    else
                    {
                        dateValue = new DateTime(dnow.Year, dnow.Month, 1).AddMonths(nInt);
                    }

                    //各条件で分岐
                }
                else
                {
                    //未満了
                    if(strValue.Equals("未満了"))
                    {

                        // "未満了" holds only when the target is strictly later than now at the
                        // target's precision, and returns before the operator is read. A
                        // month-precision target in the current month gives a difference of zero,
                        // so it is false here.
                        if (strTarget.Length == 0)
                        {
                            return false;
                        }

                       if (strTarget.Length >= 10)
                        {
                            dateValue = new DateTime(dnow.Year, dnow.Month, dnow.Day);
                        }
                        else
                        {
                            dateValue = new DateTime(dnow.Year, dnow.Month, 1);
                        }

                        TimeSpan tsp = dateTarget.Subtract(dateValue);
                        if (tsp.TotalSeconds > 0)
                        {
                            return true;
                        }
                        return false;
                    }else if (strValue.Equals("満了"))
                    {
                        if (strTarget.Length == 0)
                        {
                            return false;
                        }

                        if (strTarget.Length >= 10)
                        {
                            dateValue = new DateTime(dnow.Year, dnow.Month, dnow.Day);
                        }
                        else
                        {
                            dateValue = new DateTime(dnow.Year, dnow.Month, 1);
                        }

                        // The complement of the case above: true when the target is on or before
                        // now, so a target in the current month counts here.
                        TimeSpan tsp = dateTarget.Subtract(dateValue);
                        if (tsp.TotalSeconds <= 0)
                        {
                            return true;
                        }
                        return false;
                    }
                    else if (strValue.Equals("未記載"))
                    {
                        // Reached only with a non-empty target, or with an empty target that
                        // passed the earlier check, so only the empty target gives true.
                        if (strTarget.Length == 0)
                        {
                            return true;
                        }
                        return false;
                    }

                    //判定値を日時型に変換
                    dateValue = DateTime.Parse(strValue);

                    //対象となったデータが年月ならその年月に変換して比較を行う
                    if (strTarget.Length < strValue.Length)
                    {
                        // When the target text is shorter than the value, the value keeps its year
                        // and month but takes the target's day. For a month-precision target that
                        // day is 1, so a full-date value is compared by month.
                        dateValue = new DateTime(dateValue.Year, dateValue.Month, dateTarget.Day);

                    }
                    else if (strValue.Length >= 10)
                    {
                        // Otherwise the value's precision follows its own text length, with the
                        // same ten-character boundary used for the target.
                        dateValue = new DateTime(dateValue.Year, dateValue.Month, dateValue.Day);
                    }else if (strValue.Length > 0)
                    {
                        dateValue = new DateTime(dateValue.Year, dateValue.Month, 1);
                    }
                }

                //condition操作文字で分岐
                if (Ope == "==")
                {
                    // Both sides have been truncated to a day or to the first of a month, so these
                    // are whole-date comparisons with no time component left.
                    if (dateTarget == dateValue)
                    {
                        bResult = true;
                    }
                    else
                    {
                        bResult = false;
                    }
                }
                else if (Ope == "!=")
                {
                    if (dateTarget != dateValue)
                    {
                        bResult = true;
                    }
                    else
                    {
                        bResult = false;
                    }
                }
                else if (Ope == "<")
                {
                    if (dateTarget < dateValue)
                    {
                        bResult = true;
                    }
                    else
                    {
                        bResult = false;
                    }
                }
                else if (Ope == "<=")
                {
                    if (dateTarget <= dateValue)
                    {
                        bResult = true;
                    }
                    else
                    {
                        bResult = false;
                    }
                }
                else if (Ope == ">")
                {
                    if (dateTarget > dateValue)
                    {
                        bResult = true;
                    }
                    else
                    {
                        bResult = false;
                    }
                }
                else if (Ope == ">=")
                {
                    if (dateTarget >= dateValue)
                    {
                        bResult = true;
                    }
                    else
                    {
                        bResult = false;
                    }
                }
            }
            else if (type == ValueType.type_element_count)
            {
                // The count arrives as an int from ExecLogic. The comparison text must be a
                // non-negative integer that fits in uint, or the conversion throws.
                uint ntarget = Convert.ToUInt32(TargetValue);
                uint nvalue = Convert.ToUInt32(CompValue.ToString());
                if (Ope == "==")
                {
                    if (ntarget == nvalue)
                    {
                        bResult = true;
                    }
                    else
                    {
                        bResult = false;
                    }
                }
                else if (Ope == "!=")
                {
                    if (ntarget != nvalue)
                    {
                        bResult = true;
                    }
                    else
                    {
                        bResult = false;
                    }
                }
                else if (Ope == "<")
                {
                    if (ntarget < nvalue)
                    {
                        bResult = true;
                    }
                    else
                    {
                        bResult = false;
                    }
                }
                else if (Ope == "<=")
                {
                    if (ntarget <= nvalue)
                    {
                        bResult = true;
                    }
                    else
                    {
                        bResult = false;
                    }
                }
                else if (Ope == ">")
                {
                    if (ntarget > nvalue)
                    {
                        bResult = true;
                    }
                    else
                    {
                        bResult = false;
                    }
                }
                else if (Ope == ">=")
                {
                    if (ntarget >= nvalue)
                    {
                        bResult = true;
                    }
                    else
                    {
                        bResult = false;
                    }
                }
            }
            // Branches that set bResult fall through to here. The string "==" and "!=" cases with
            // both sides non-empty, and the special date values, return earlier.
            return bResult;
        }

        /// <summary>
        /// Loads and validates a rule file into a separate instance and copies it over only if
        /// every check passes, so on failure the current rules stay unchanged.
        /// </summary>
        public bool Load(string Path)
        {
            // Reading into a separate instance lets every check below fail without touching the
            // active rules. JsonParser.Load receives it by ref.
            DiagnosisProc diagnosis = new DiagnosisProc();

            //既定のファイルパスを指定する（削除不可）
            if (Path == "")
            {
                // An empty path selects this built-in name; it is passed to JsonParser.Load as it
                // stands.
                Path = "ICTDiagTool.Properties.Config.Diagnosis.json";
            }

            //ファイルをロードする
            if (JsonParser.Load(ref diagnosis, Path) == false)
            {
                // Parse failures are reported only as false; no log entry is written here.
                return false;
            }


            //構文チェック項目
            //ロジック（必須）このメソッドでは内部データを書き換えない
            if (diagnosis.Logics.Count == 0) return false;
            // Each logic needs a non-zero Id and a Classification equal to "survey" or "diag",
            // ignoring case, so "Diag" passes but "" does not. Duplicate Ids and the contents of
            // the conditions are not checked here; bad condition values only show up as "X" at
            // evaluation.
            foreach (var Item in diagnosis.Logics)
            {
                //ID, 分類がない場合はエラー
                if (Item.Id == 0 || Item.Classification.Length == 0) return false;

                //survey, diag 分類でないならエラー
                if ((string.Compare(Item.Classification, "survey", true) != 0 && string.Compare(Item.Classification, "diag", true) != 0)) return false;
            }

            //共通項目
            Version = diagnosis.Version;
            // diagDataRef is not copied, so reference data set before the load is kept.
            dlpath = diagnosis.dlpath;
            // The loaded list is taken over as a whole, replacing the previous rules rather than
            // merging with them.
            Logics = diagnosis.Logics;

            // Only after this point do the Version, dlpath and Logics of this instance reflect the
            // new file.
            return true;
        }



        /// <summary>
        /// The parameterless constructor sets empty strings. default(GuideURL) and array elements
        /// skip it and hold nulls instead.
        /// </summary>
        public struct GuideURL
        {
            public string Text { get; set; }
            public string URL { get; set; }
            public string thumbnailURL { get; set; }

            public GuideURL()
            {
                this.Text = "";
                this.URL = "";
                this.thumbnailURL = "";
            }
        }

        /// <summary>
        /// Builds a new DiagnosisData with default values and returns it. Neither parameter is
        /// read.
        /// </summary>
        private DiagnosisResult.DiagnosisData SetData(DiagnosisLogic Logic, DiagnosisResult.DiagnosisData Data)
        {
            DiagnosisResult.DiagnosisData diagData = new DiagnosisResult.DiagnosisData();


            return diagData;
        }

        //-----------------------------------------------------
        //　対象日時が年月の場合には指定日付に達しているかどうかを
        //　調べて判定結果を戻す
        //　引数：
        //　Pram1=DateTime　：現在日時
        //　Pram2=string　　：判定する日付
        //　戻り値：判定結果
        //-----------------------------------------------------
        string CheckIsExpired(DateTime Today, string Date)
        {
            // Empty text gives "未記載" and "なし" gives "未満了". Other text is parsed, moved forward one
            // month and back one second, then compared with Today. A year-month text parsing to
            // the first of a month thus stays "未満了" until the last second of that month.
            string strResult = "未記載";
            bool notExpired = false;


            //判定する日付文字列がなければそのままのこと
            if(Date.Length == 0)
            {
                return strResult;
            }else if(Date == "なし")
            {
                notExpired = true;
                //それ以外は、日付に達しているかを調べて判定する
            }
            else
            {
                DateTime date2 = DateTime.Parse(Date);
                date2 = date2.AddMonths(1);
                DateTime date = date2.AddSeconds(-1);
                TimeSpan tsp = date.Subtract(Today);
                if (tsp.TotalSeconds > 0)
                {
                    notExpired = true;
                }
            }

            if(notExpired)
            {
                strResult = "未満了";
            }else
            {
                strResult = "満了";
            }

            return strResult;
        }

        //-----------------------------------------------------
        //　診断結果から、評価を取得する
        //-----------------------------------------------------
        public string GetEvaluation( Conditions condition)
        {
            // Always returns an empty string; the condition argument is not read.
            string Evaluate = "";

            return Evaluate;
        }

        //-----------------------------------------------------
        //　診断条件構造体
        //-----------------------------------------------------
        public struct Conditions
        {
            /// <summary>
            /// Combines this condition's blocks as described in ExecLogic. A null value matches
            /// neither "and" nor "or", so every block runs and the last one decides.
            /// </summary>
            public string? boolOperator { get; set; }
            public List<DiagProcBlock> diagProcBlocks { get; set; }

            public Conditions()
            {
                boolOperator = "and";
                diagProcBlocks = new List<DiagProcBlock>();
            }
        }

        /// <summary>
        /// Sets a group of DiagProc items; boolOperator decides when item evaluation stops early.
        /// </summary>
        public struct DiagProcBlock
        {
            /// <summary>
            /// A null or other value matches neither "and" nor "or", so every item in the block
            /// runs and the last item decides.
            /// </summary>
            public string? boolOperator { get; set; }
            public List<DiagProc> diagProcs { get; set; }

            public DiagProcBlock()
            {
                boolOperator = "and";
                diagProcs = new List<DiagProc>();
            }
        }

        //-----------------------------------------------------
        //　診断条件構造体
        //-----------------------------------------------------
        public struct DiagProc
        {

            //診断条件式で判定する項目の論理リスト
            private string _boolOperator;
            /// <summary>
            /// Combines the target-value pairs of this item, as traced in ExecLogic, not separate
            /// items.
            /// </summary>
            public string boolOperator
            {
                readonly get { return _boolOperator; }
                set
                {
                    _boolOperator = value;
                }
            }

            //分析対象データのID
            private uint _ID;
            /// <summary>
            /// Key looked up in diagDataRef. An ID with no entry makes this item false without
            /// raising an error.
            /// </summary>
            public uint ID
            {
                readonly get { return _ID; }
                set
                {
                    _ID = value;
                }
            }

            //判定条件
            private string _CompOperator;
            /// <summary>
            /// CompareValue recognises "==", "!=", "&lt;", "&lt;=", "&gt;" and "&gt;="; bool and
            /// special date values use fewer of them.
            /// </summary>
            public string CompOperator
            {
                readonly get { return _CompOperator; }
                set
                {
                    _CompOperator = value;
                }

            }

            //判定材料が配列である場合、いずれかの値に一致した場合に条件成立とする。
            private List<Object> _CompValue;
            /// <summary>
            /// For element-count items only the first value is used. For other types every value is
            /// tried against every reference value.
            /// </summary>
            public List<Object> CompValue
            {
                readonly get { return _CompValue; }
                set
                {
                    _CompValue = value;
                }

            }
            private ValueType _Type;
            /// <summary>
            /// Chooses the CompareValue branch and so decides which cast or parse can throw for
            /// this item's data.
            /// </summary>
            public ValueType Type
            {
                readonly get { return _Type; }
                set
                {
                    _Type = value;
                }
            }


            /// <summary>
            /// Defaults give a string-type item with no comparison values, which ExecLogic treats
            /// as false before any comparison runs.
            /// </summary>
            public DiagProc()
            {
                _ID = 0;
                _Type = ValueType.type_string;
                boolOperator = "and";
                // The default is "and", which matches no operator in CompareValue, so a rule
                // without an explicit operator always compares false.
                CompOperator = "and";
                CompValue = new List<Object>();
            }
        }

        //-----------------------------------------------------
        //　診断ロジック用構造体
        //-----------------------------------------------------
        public struct DiagnosisLogic
        {

            //ロジック作成番号
            private uint _Id;
            /// <summary>
            /// Load rejects 0, so every loaded logic has a non-zero Id, used both in result entries
            /// and by Diagnose(uint).
            /// </summary>
            public uint Id
            {
                readonly get { return _Id; }
                set
                {
                    _Id = value;
                }
            }

            //分類（survey,diag）
            private string _Classification;
            /// <summary>
            /// Load accepts only "survey" or "diag", in any letter case.
            /// </summary>
            public string Classification
            {
                readonly get { return _Classification; }
                set
                {
                    _Classification = value;
                }
            }

            //ロジックの有効・無効 Trueなら有効、Falseなら無効
            private bool _Enable;
            /// <summary>
            /// Defaults to false, so a logic whose file entry leaves this unset is skipped by
            /// Diagnose(TransferData).
            /// </summary>
            public bool Enable
            {
                readonly get { return _Enable; }
                set
                {
                    _Enable = value;
                }
            }

            //設問タイトル
            private string _Title;
            public string Title
            {
                readonly get { return _Title; }
                set
                {
                    _Title = value;
                }
            }

            //診断条件
            private Dictionary<string, Conditions> _Conditions;
            /// <summary>
            /// Each key is the grade name returned by ExecLogic when its condition holds.
            /// </summary>
            public Dictionary<string, Conditions> Conditions { readonly get { return _Conditions; }set { this._Conditions = value ; } }

            /// <summary>
            /// An empty Conditions dictionary makes ExecLogic return "X" for this logic.
            /// </summary>
            public DiagnosisLogic()
            {
                _Enable = false;
                _Id = 0;
                _Classification = "";
                Title = "";
                Conditions = new Dictionary<string, Conditions>();
            }
        }
    }
}
