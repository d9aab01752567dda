namespace JaldeLia.Update.Model
{
    public enum UpdateStep
    {
        GetUpdateInfo,//获得更新信息
        ShowUpdateHint,//有更新信息，需要提示更新
        DownloadFile,//开始下载文件
        UnZipFile,//解压文件
        Error,//有错误信息
        NoRefresh,//没有更新
    }
}
