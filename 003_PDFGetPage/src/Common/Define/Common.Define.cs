namespace Common.Define
{
    //压缩类型 
    public enum CompressType
    {
        COMPRESS_TYPE_CLARITY,//高清
        COMPRESS_TYPE_NORMAL,//普通
        COMPRESS_TYPE_CONDENSE//精简
    }
    //图片方向
    public enum EnumImgRotate
    {
        ROTATE_0,
        ROTATE_90,
        ROTATE_180,
        ROTATE_270,
        ROTATE_HORI,//水平
        ROTATE_VERT//垂直
    }

    //水印位置
    public enum EnumWatermarkPos
    {
        WATERMAEK_POS_0,//正中
        WATERMAEK_POS_1,//右正
        WATERMAEK_POS_2,//右上
        WATERMAEK_POS_3,//左上
        WATERMAEK_POS_4,//左正
        WATERMAEK_POS_5,//左下
        WATERMAEK_POS_6,//右下
        WATERMAEK_POS_7,//中上
        WATERMAEK_POS_8,//中下
        WATERMAEK_POS_9//自定义（锚点）
    }

    //水印类型
    public enum EnumWatermarkType
    {
        /// <summary>
        /// Numbering starts at 1, so default(EnumWatermarkType), which is 0, matches no named
        /// member.
        /// </summary>
        WATERMAEK_TYPE_TEXT = 1,//文字
        WATERMAEK_TYPE_IMAGE = 2//图片
    }

    public enum IMAGEDPI
    {
        /// <summary>
        /// Each value equals its DPI, so casting to int gives the resolution directly, e.g.
        /// IMAGE_DPI_150 gives 150.
        /// </summary>
        IMAGE_DPI_72 = 72,
        IMAGE_DPI_96 = 96,
        IMAGE_DPI_100 = 100,
        IMAGE_DPI_150 = 150
    }
}
