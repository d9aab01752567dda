namespace SolreVia
{
    public class NetCameras
    {
        /// <summary>
        /// Id
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// 地址说明
        /// </summary>
        public string AdressName { get; set; }

        /// <summary>
        /// 地址Ip
        /// </summary>
        public string IpAdress { get; set; }

        /// <summary>
        /// 端口
        /// </summary>
        public string Port { get; set; }

        /// <summary>
        /// 摄像头登陆名
        /// </summary>
        public string LoginName { get; set; }

        /// <summary>
        /// 摄像头密码
        /// </summary>
        public string LoginPw { get; set; }

    }



}
