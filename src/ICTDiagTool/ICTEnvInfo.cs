namespace ICTDiagTool
{
    /// <summary>
    /// ICT環境情報(抽象クラス)
    /// </summary>
    abstract public class ICTEnvInfo
    {
        /// <summary>
        /// ICT環境情報を取得する
        /// </summary>
        /// <param name="IPAddress">IPアドレス</param>
        /// <param name="Username">ユーザ名</param>
        /// <param name="Password">パスワード</param>
        /// <returns>取得結果(成功:true, 失敗:false)</returns>
        public abstract bool GetInfo(string IPAddress, string Username, string Password);
    }
}
