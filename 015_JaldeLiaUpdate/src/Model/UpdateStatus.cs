namespace JaldeLia.Update.Model
{
    public enum UpdateStatus
    {
        Success=0,//成功
        Error=1,//一般性错误
        NoRefresh=2,//已经是最新版本了
        ServerError=3,//后台服务异常，请稍后重试
    }
}
