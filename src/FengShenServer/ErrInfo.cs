/*
 * Carries the result of a DbAccess operation: an error code, a message, and an optional object
 * holding parameters from the failed call.
 */
namespace FengShenServer
{
    /// <summary>
    /// 这是用于保存DbAccess工作的信息的类，出错信息应该放在这个类的实例中返回
    /// </summary>
    public class ErrInfo
    {
        public int ErrCode = 0;
        public string ErrMsg = "";
        public object Param = null; //用于保存执行出错的时候的一些参数

        public ErrInfo(int errCode,string errMsg,object param)
        {
            ErrCode         = errCode;
            ErrMsg          = errMsg;
            Param           = param;
        }

        public ErrInfo(int errCode, string errMsg)
        {
            ErrCode         = errCode;
            ErrMsg          = errMsg;
            Param           = null;
        }

        /// <summary>
        /// Leaves the defaults the field initializers already give: code 0, empty message, no
        /// parameter.
        /// </summary>
        public ErrInfo()
        {
            ErrCode = 0;
            ErrMsg  = "";
            Param   = null;
        }
    }
}
